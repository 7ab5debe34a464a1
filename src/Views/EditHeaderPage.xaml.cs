/*
 * Edits a scan list header in a popup that runs in one of two modes, passed as the string "NEW" or
 * "EDIT". The one-argument constructor gives a blank form whose inspection switch starts from the
 * Settings default; the other constructor fills the form from an existing header. On Okay, NEW
 * inserts a row and passes it with its new ID to ClosedNewEvent, while EDIT reloads the stored row
 * by ID, updates it and passes a fresh copy to ClosedEditEvent. Inspection is kept as "Y" or "N"
 * both when reading and when writing.
 */
using System;
using Xamarin.Forms;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.CommunityToolkit.Extensions;
using BarcodeScanner.Data;
using BarcodeScanner.Helpers;
using BarcodeScanner.Models;
using BarcodeScanner.Resources;

namespace BarcodeScanner.Views
{
    /// <summary>
    /// Adds a scan list ("NEW") or changes one ("EDIT"): title, group name and inspection mode.
    /// </summary>
    public partial class EditHeaderPage : Popup
    {
        public Action<BarcodeHeaderModel> ClosedNewEvent;
        public Action<BarcodeHeaderModel> ClosedEditEvent;

        /// <summary>
        /// With a mode other than NEW or EDIT, Okay writes nothing but still dismisses the popup.
        /// </summary>
        readonly string _mode;
        /// <summary>
        /// Null when built with the NEW constructor; only the EDIT branch reads it.
        /// </summary>
        readonly BarcodeHeaderModel _header;

        public EditHeaderPage(string mode)
        {
            InitializeComponent();

            _mode = mode;
            lblTitle.Text = new TranslateExtension { Text = AppResources.NewList }.Text;
            swInspection.IsToggled = Settings.InspectionMode;
        }

        public EditHeaderPage(BarcodeHeaderModel header, string mode)
        {
            InitializeComponent();

            _mode = mode;
            _header = header;
            lblTitle.Text = new TranslateExtension { Text = AppResources.EditList }.Text;
            txtTitle.Text = header.Title;
            txtGroupName.Text = header.GroupName;
            swInspection.IsToggled = header.IsInspection == "Y";
        }

        private void Cancel_Clicked(object sender, EventArgs e)
        {
            Dismiss(false);
        }

        async private void Okay_Clicked(object sender, EventArgs e)
        {
            // An empty title saves nothing and keeps the popup open.
            if (string.IsNullOrEmpty(txtTitle.Text))
                return;

            var database = await BarcodeDatabase.Instance;
            var isInspection = swInspection.IsToggled ? "Y" : "N";

            if (_mode == "NEW")
            {
                // One reading of the clock feeds both fields, so the yyyy-MM-dd HeaderDate always
                // names the day of CreateDate.
                var newDate = DateTime.Now;
                var newItem = new BarcodeHeaderModel()
                {
                    Title = txtTitle.Text,
                    GroupName = txtGroupName.Text,
                    IsInspection = isInspection,
                    HeaderDate = newDate.ToString("yyyy-MM-dd"),
                    CreateDate = newDate
                };

                var id = await database.InsertHeaderAsync(newItem);
                // Only a positive ID counts as an insert; otherwise ClosedNewEvent is not raised.
                if (id > 0)
                {
                    newItem.ID = id;
                    ClosedNewEvent?.Invoke(newItem);
                }
            }
            else if (_mode == "EDIT")
            {
                // Edits the stored row rather than _header, so columns this form does not show
                // keep their saved values.
                var row = await database.GetDataAsync<BarcodeHeaderModel>(_header.ID);
                row.Title = txtTitle.Text;
                row.GroupName = txtGroupName.Text;
                row.IsInspection = isInspection;

                // A result of zero or less raises no ClosedEditEvent.
                if (await database.UpdateAsync(row) > 0)
                {
                    // A new instance, so the list's indexer set redraws the row.
                    ClosedEditEvent?.Invoke(new BarcodeHeaderModel()
                    {
                        ID = _header.ID,
                        Title = row.Title,
                        GroupName = row.GroupName,
                        IsInspection = row.IsInspection,
                        HeaderDate = _header.HeaderDate,
                        CreateDate = _header.CreateDate,
                        ItemCount = _header.ItemCount,
                        ScanCount = _header.ScanCount
                    });
                }
            }

            // Dismisses with true whenever the title was filled in, even if the insert or update
            // reported no row, so callers learn of a saved change only through the events.
            Dismiss(true);
        }
    }
}
