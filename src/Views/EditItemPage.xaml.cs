/*
 * Edits one scanned line of a list in a popup, then replaces that line in the on-screen
 * collection. The constructor only stores the caller's collection, IDs and CollectionView and
 * queues the loading. That queued work opens the database, reads the line by its ID, fills the
 * fixed fields and lets BarcodeMasterInput add the extra-column controls from grid row 7 on. Okay
 * reads those controls back through the same helper, with the same start row and column list, and
 * writes the line. It then swaps in a new list item, scrolls to it, selects it and raises
 * EditItemClosedEvent before closing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.CommunityToolkit.ObjectModel;

using Newtonsoft.Json;

using BarcodeScanner.Models;
using BarcodeScanner.Data;
using BarcodeScanner.Converts;
using BarcodeScanner.Helpers;

// スキャン行の編集画面
namespace BarcodeScanner.Views
{
    public partial class EditItemPage : Popup
    {
        /// <summary>
        /// Set by the queued load in the constructor; Okay depends on it and on _item being loaded.
        /// </summary>
        BarcodeDatabase database;

        public Action EditItemClosedEvent;

        private readonly ObservableRangeCollection<ProductListItem> _items;
        private readonly int _headerId;
        private readonly int _itemId;
        private readonly CollectionView _collectionView;
        /// <summary>
        /// The stored line; Okay takes Barcode and ScanDate from it, because the form shows but
        /// does not read back those values.
        /// </summary>
        private BarcodeItemsModel _item;

        /// <summary>
        /// Starts empty so Okay has a list to pass even before the columns load. The same list and
        /// start row must go to AddColumnControls and ColumnValues so the values match their
        /// columns.
        /// </summary>
        IList<BarcodeAddColumnModel> _lstBarcodeAddColumn = new List<BarcodeAddColumnModel>();

        public EditItemPage(ObservableRangeCollection<ProductListItem> items, int headerId, int itemId, CollectionView collectionView)
        {
            InitializeComponent();

            _items = items;
            _headerId = headerId;
            _itemId = itemId;
            _collectionView = collectionView;

            // The line and the extra fields load after the constructor returns, as in
            // BarcodeMasterInput.
            Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(async () => {

                // DB初期化
                database = await BarcodeDatabase.Instance;

                _item = await database.GetDataAsync<BarcodeItemsModel>(_itemId);
                barcode.Text = _item.Barcode;
                barcodeName.Text = _item.BarcodeName;
                // Quantities are shown in the default double format and read back through
                // StringToDouble in Okay.
                orderQty.Text = _item.OrderQty.ToString();
                instructQty.Text = _item.InstructQty.ToString();
                location.Text = _item.Location;
                expiryDate.Text = _item.ExpiryDate;
                comment.Text = _item.Comment;

                // 編集列のカラムを取得
                _lstBarcodeAddColumn = await database.GetBarcodeColumnAsync();

                // An empty AddInfo deserializes to null, hence the null checks on addInfo below.
                var addInfo = JsonConvert.DeserializeObject<Dictionary<int, string>>(_item.AddInfo ?? "");

                // 〇列目からコントロール描画 (固定項目の次の7行目から)
                BarcodeMasterInput.AddColumnControls(grid, 7, _lstBarcodeAddColumn, addInfo);
            });
        }

        /// <summary>
        /// Quantities take a whole number, or a decimal one with Settings.DecimalPoint on; a text
        /// that does not parse drops its last character, as the scan page's quantity entry does.
        /// </summary>
        void EntryQty_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Empty or blank text is left alone so the user can clear the field.
            if (string.IsNullOrWhiteSpace(e.NewTextValue))
                return;

            // Setting Text raises this handler again, so text that won't parse is trimmed one
            // character at a time until it parses or is empty. With decimals off, pasted 1x2
            // becomes 1x, then 1; with decimals on, 1.5 parses and stays as typed.
            bool isValid = Settings.DecimalPoint ? Double.TryParse(e.NewTextValue, out _) : Int32.TryParse(e.NewTextValue, out _);
            ((Entry)sender).Text = isValid ? e.NewTextValue : e.NewTextValue.Remove(e.NewTextValue.Length - 1);
        }

        void Cancel_Clicked(object sender, EventArgs e)
        {
            Dismiss(false);
        }

        async void Okay_Clicked(object sender, EventArgs e)
        {
            // 付加情報作成(カラムID、入力した値、付加情報自体の保存Format: {"123": "50"})
            var addValue = BarcodeMasterInput.ColumnValues(grid, 7, _lstBarcodeAddColumn);

            BarcodeItemsModel itemsModel = new BarcodeItemsModel
            {
                ID = _itemId,
                HeaderID = _headerId,
                Barcode = _item.Barcode,
                BarcodeName = barcodeName.Text,
                OrderQty = StringToDouble.Instance.ConvertToDouble(orderQty.Text),
                InstructQty = StringToDouble.Instance.ConvertToDouble(instructQty.Text),
                ScanDate = _item.ScanDate,
                Location = location.Text,
                ExpiryDate = expiryDate.Text,
                Comment = comment.Text,
                ModifyDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"),
                AddInfo = JsonConvert.SerializeObject(addValue)
            };
            await database.UpdateAsync(itemsModel);

            // The list's rows raise no change notice for these fields, so the line is replaced by
            // a new one and the list redraws it.
            ProductListItem listItem = new ProductListItem
            {
                ID = itemsModel.ID,
                HeaderID = itemsModel.HeaderID,
                Barcode = itemsModel.Barcode,
                BarcodeName = itemsModel.BarcodeName,
                OrderQty = itemsModel.OrderQty,
                InstructQty = itemsModel.InstructQty,
                ScanDate = itemsModel.ScanDate,
                Location = itemsModel.Location,
                ExpiryDate = itemsModel.ExpiryDate,
                Comment = itemsModel.Comment,
                ModifyDate = itemsModel.ModifyDate,
                AddInfo = itemsModel.AddInfo
            };
            // First throws if no line with this ID is in the collection. Assigning through the
            // indexer raises a Replace change, which makes the CollectionView redraw that row.
            _items[_items.IndexOf(_items.First(i => i.ID == _itemId))] = listItem;

            // Scrolls to and selects the new instance, because the old one is no longer in the
            // collection.
            _collectionView.ScrollTo(listItem, -1, ScrollToPosition.Center, false);
            _collectionView.SelectedItem = listItem;

            // Raised after the collection is updated, so a handler already sees the new line.
            EditItemClosedEvent?.Invoke();
            Dismiss(true);
        }
    }
}
