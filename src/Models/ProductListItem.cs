/*
 * Bindable list rows for scanned products, plus a group type that holds an ID, a display name and
 * an ObservableCollection of those rows. Each ProductListItem has plus and minus commands that
 * step OrderQty by one. The OrderQty setter stamps a change time, marks QtyStatus once a quantity
 * has already been set, and raises change notification. Only OrderQty and ScanDate notify
 * bindings, so a bound view does not refresh when the other properties change.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace BarcodeScanner.Models
{
    public class MainListItem
    {
        /// <summary>
        /// Keeps the passed collection itself, so items added through ProductsList show up for
        /// every holder of that same collection.
        /// </summary>
        public MainListItem(int id,string displayName, System.Collections.ObjectModel.ObservableCollection<ProductListItem> productsList)
        {
            ID = id;
            DisplayName = displayName;
            ProductsList = productsList;
        }

        public int ID { get; set; }
        public string DisplayName { get; set; }

        public System.Collections.ObjectModel.ObservableCollection<ProductListItem> ProductsList { get; set; }

    }
    public class ProductListItem :BindableObject
    {
        public string _scanDate;
        public ICommand PlusButtonCommand { get; private set; }
        public ICommand MinusButtonCommand { get; private set; }
        /// <summary>
        /// Leaves the quantity unset, so OrderQty reads 0 and its first assignment is not flagged
        /// in QtyStatus.
        /// </summary>
        public ProductListItem()
        {
            PlusButtonCommand = new Command(PlusButton);
            MinusButtonCommand = new Command(MinusButton);
        }
        public ProductListItem(int id, string barcode, string barcodeName, double orderQty)
        {
            ID = id;
            Barcode = barcode;
            BarcodeName = barcodeName;
            OrderQty = orderQty;
            PlusButtonCommand = new Command(PlusButton);
            MinusButtonCommand = new Command(MinusButton);
        }

        public ProductListItem(int id, int headerId, string barcode, string barcodeName, double orderQty)
        {
            ID = id;
            HeaderID = headerId;
            Barcode = barcode;
            BarcodeName = barcodeName;
            OrderQty = orderQty;
            PlusButtonCommand = new Command(PlusButton);
            MinusButtonCommand = new Command(MinusButton);
        }

        /// <summary>
        /// Sets ButtonStatus first; the OrderQty setter then stamps ModifyDate with milliseconds,
        /// and the next line overwrites it with a seconds-only timestamp.
        /// </summary>
        private void MinusButton()
        {
            this.ButtonStatus = "UPDATE";
            this.OrderQty -= 1;
            this.ModifyDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        }

        private void PlusButton()
        {
            this.ButtonStatus = "UPDATE";
            this.OrderQty += 1;
            this.ModifyDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        }

        public int ID { get; set; }
        public int HeaderID { get; set; }
        public string Barcode { get; set; }
        public string BarcodeName { get; set; } = string.Empty;
        /// <summary>
        /// Null until first assigned; this null state is how the setter tells an initial value
        /// apart from an update.
        /// </summary>
        private double? _orderQty = null;
        public double OrderQty
        {
            get { return _orderQty ?? 0; }
            // Example: built with 3, the value goes from null to 3 and QtyStatus stays empty; a
            // plus command then moves it to 4 and sets QtyStatus to "UPDATE". Assigning the
            // current value again does nothing, so neither ModifyDate nor notification changes.
            set
            {
                if(_orderQty != value)
                {
                    if (_orderQty != null)
                        this.QtyStatus = "UPDATE";
                    _orderQty = value;
                    this.ModifyDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                    OnPropertyChanged(nameof(OrderQty));
                }
            }
        }
        public double InstructQty { get; set; }

        /// <summary>
        /// Reads the DecimalPoint setting on every get and picks one of two format strings; it
        /// raises no notification, so a view must read it again to reflect a changed setting.
        /// </summary>
        public string InstructQtyDisplay
        {
            get
            {
                //소수점 이하 자리를 Setting 옵션으로 나타낸다음 0이 배정되도록 처리 
                if (BarcodeScanner.Helpers.Settings.DecimalPoint == true)
                    return InstructQty.ToString("#,###.0,0");
                else
                    return InstructQty.ToString("#,###,0");
            }
        }
        public string Location { get; set; } = string.Empty;
        public string ExpiryDate { get; set; } = string.Empty;
        public string Comment { get; set; } = string.Empty;
        /// <summary>
        /// Uses the _scanDate field as backing and notifies on every set, even when the value is
        /// unchanged.
        /// </summary>
        public string ScanDate { get => _scanDate; set { _scanDate = value; OnPropertyChanged(nameof(ScanDate)); } }

        public string QtyStatus { get; set; } = string.Empty;

        public string ButtonStatus { get; set; } = string.Empty;

        public string ScanStatus { get; set; } = string.Empty;

        public string ModifyDate { get; set; } = string.Empty;

        public string AddInfo { get; set; } = "";

        public bool IsChecked { get; set; }
    }
}
