/*
 * A popup dialog that either adds a new column definition or edits an existing one, depending on
 * which constructor created it. Both constructors call Setup, which fills the type picker and, in
 * edit mode, prefills the fields and locks the type. The database field is assigned only once the
 * awaited shared instance completes. Okay_Clicked checks the name and type, then either looks up a
 * duplicate by name and inserts, or finds the record by ID and updates it. It passes the saved
 * model to ClosedEvent and dismisses with true, while Cancel dismisses with false. The row-number
 * handlers keep that entry digits-only and fill it with "0" when it is left empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.CommunityToolkit.Extensions;
using BarcodeScanner.Data;
using BarcodeScanner.ViewModels;
using BarcodeScanner.Models;
using BarcodeScanner.Resources;
using Xamarin.Essentials;

namespace BarcodeScanner.Views
{
    public partial class BarcodeAddColumnsPopup : Popup
    {
        BarcodeDatabase database;
        /// <summary>
        /// Receives the model that was inserted or updated; it is never raised on cancel or after a
        /// validation alert.
        /// </summary>
        public Action<BarcodeAddColumnModel> ClosedEvent;
        /// <summary>
        /// Null selects add mode; only the second constructor sets it, which selects edit mode.
        /// </summary>
        BarcodeAddColumnModel _barcodeAddColumnModel;

        public BarcodeAddColumnsPopup()
        {
            InitializeComponent();

            MainThread.BeginInvokeOnMainThread(async () =>
            {
                database = await BarcodeDatabase.Instance;
            });

            Setup();
        }

        public BarcodeAddColumnsPopup(BarcodeAddColumnModel barcodeAddColumnModel)
        {
            InitializeComponent();

            MainThread.BeginInvokeOnMainThread(async () =>
            {
                database = await BarcodeDatabase.Instance;
            });

            _barcodeAddColumnModel = barcodeAddColumnModel;

            Setup();
        }

        /// <summary>
        /// The list order TEXT, NUMERIC, DATE must match the switch below, which maps a stored code
        /// to a picker index; for example, "NUMERIC" selects index 1.
        /// </summary>
        void Setup()
        {
            var ColumnText = new TranslateExtension
            {
                Text = AppResources.Text
            };
            var ColumnNumeric = new TranslateExtension
            {
                Text = AppResources.Numeric
            };
            var ColumnDate = new TranslateExtension
            {
                Text = AppResources.Date
            };

            var items = new List<TypeModel>()
            {
                new TypeModel{ Code = "TEXT", Name = ColumnText.Text},
                new TypeModel{ Code = "NUMERIC", Name = ColumnNumeric.Text},
                new TypeModel{ Code = "DATE", Name = ColumnDate.Text}
            };

            pickerColumnType.ItemsSource = items;
            pickerColumnType.ItemDisplayBinding = new Binding("Name");

            if (_barcodeAddColumnModel != null)
            {
                txtColumnName.Text = _barcodeAddColumnModel.ColumnName;
                RowNumber.Text = _barcodeAddColumnModel.RowNumber.ToString();

                switch (_barcodeAddColumnModel.ColumnType)
                {
                    case "TEXT":
                        pickerColumnType.SelectedIndex = 0;
                        break;

                    case "NUMERIC":
                        pickerColumnType.SelectedIndex = 1;
                        break;

                    case "DATE":
                        pickerColumnType.SelectedIndex = 2;
                        break;

                    default:
                        // An unknown code leaves the picker with no selection. Because the picker
                        // is then disabled, Okay_Clicked can only show the type warning.
                        pickerColumnType.SelectedIndex = -1;
                        break;
                }

                // The type cannot be changed while editing, so the update below reuses the stored
                // ColumnType instead of the picker's value.
                pickerColumnType.IsEnabled = false;
            }
        }

        private void Cancel_Clicked(object sender, EventArgs e)
        {
            // Returns false as the popup result, and ClosedEvent is not invoked.
            Dismiss(false);
        }

        async private void Okay_Clicked(object sender, EventArgs e)
        {
            Console.WriteLine(pickerColumnType.SelectedItem);
            Console.WriteLine(txtColumnName.Text);

            int result = 0;

            var ColumnNameWarning = new TranslateExtension
            {
                Text = AppResources.ColumnNameInput
            };
            var ColumnTypeWarning = new TranslateExtension
            {
                Text = AppResources.ColumnTypeInput
            };

            var teDuplicateColumnName = new TranslateExtension
            {
                Text = AppResources.DuplicateColumnName
            };

            var teAddColumn = new TranslateExtension
            {
                Text = AppResources.AddColumn
            };

            if (string.IsNullOrEmpty(txtColumnName.Text))
            {
                // The alert is shown over the main page, and the early return keeps the popup open
                // for correction.
                await Application.Current.MainPage.DisplayAlert(teAddColumn.Text, ColumnNameWarning.Text, "OK");
                return;
            }

            if (pickerColumnType.SelectedItem == null)
            {
                await Application.Current.MainPage.DisplayAlert(teAddColumn.Text, ColumnTypeWarning.Text, "OK");
                return;
            }

            if (_barcodeAddColumnModel == null)
            {
                // The duplicate check and the insert both use the trimmed name.
                if ((await database.GetBarcodeColumnTypeAsync(txtColumnName.Text.Trim())) == null)
                {
                    // Convert.ToInt32 returns 0 for null text. The row-number handlers keep the
                    // entry to digits and set it to "0" when it is left empty.
                    BarcodeAddColumnModel barcodeAddColumnModel = new BarcodeAddColumnModel
                    {
                        ColumnName = txtColumnName.Text.Trim(),
                        ColumnType = ((pickerColumnType.SelectedItem) as TypeModel).Code,
                        RowNumber = Convert.ToInt32(RowNumber.Text)
                    };

                    result = await database.InsertAsync(barcodeAddColumnModel);
                    // The value returned by InsertAsync is stored as the model's ID before the
                    // model is handed to ClosedEvent.
                    barcodeAddColumnModel.ID = result;

                    ClosedEvent?.Invoke(barcodeAddColumnModel);
                }
                else
                {
                    // The popup stays open so the name can be corrected.
                    await Application.Current.MainPage.DisplayAlert(teAddColumn.Text, teDuplicateColumnName.Text, "OK");
                    return;
                }
            }
            else
            {
                // If no record with this ID is found, nothing is written and ClosedEvent is not
                // raised, yet the popup still dismisses with true.
                if ((await database.GetBarcodeColumnTypeAsync(_barcodeAddColumnModel.ID)) != null)
                {
                    // In edit mode the name is saved as typed, without trimming and without the
                    // duplicate lookup that add mode performs.
                    BarcodeAddColumnModel barcodeAddColumnModel = new BarcodeAddColumnModel
                    {
                        //Modify
                        ID = _barcodeAddColumnModel.ID,
                        RowNumber = Convert.ToInt32(RowNumber.Text),
                        ColumnName = txtColumnName.Text,
                        ColumnType = _barcodeAddColumnModel.ColumnType
                    };

                    result = await database.UpdateAsync(barcodeAddColumnModel);

                    ClosedEvent?.Invoke(barcodeAddColumnModel);
                }
            }

            // Reached in both modes, but not after the duplicate-name alert.
            Dismiss(true);
        }

        private void RowNumber_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Empty or whitespace-only text is left unchanged, so the unfocus handler can turn an
            // empty field into "0".
            if (!string.IsNullOrWhiteSpace(e.NewTextValue))
            {
                // Each character is tested, so "12a3" fails here and is rewritten below to "123".
                bool isNumber = e.NewTextValue.ToCharArray().All(x => Char.IsDigit(x));

                // A non-digit, typed or pasted, is dropped and the digits around it kept.
                ((Entry)sender).Text = isNumber ? e.NewTextValue : new string(e.NewTextValue.Where(Char.IsDigit).ToArray());
            }
        }

        private void RowNumber_UnFocused(object sender, FocusEventArgs e)
        {
            // Filling an empty field with "0" gives Okay_Clicked a number to convert once the
            // entry has lost focus.
            if (string.IsNullOrEmpty(((Controls.ExtendedEntryNumber)sender).Text))
            {
                ((Controls.ExtendedEntryNumber)sender).Text = "0";
            }
        }
    }
}
