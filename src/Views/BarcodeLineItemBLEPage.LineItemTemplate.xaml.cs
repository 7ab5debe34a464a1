/*
 * Builds, in code, the visual row that shows one scanned line item in the page's list and wires
 * each part of the row to the item's data and to handlers or commands. The row's own controls bind
 * to properties of the item they display, while the edit button and the text-changed behavior
 * reach the page-level commands through LineItemListView's BindingContext. Taps on the text areas,
 * the plus and minus buttons and the quantity entry also raise the page's event handlers. The
 * nested LineItemTemplate class holds a page reference and forwards to the row builder.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microsoft.AppCenter.Crashes;
using BarcodeScanner.ViewModels;
using BarcodeScanner.Models;
using BarcodeScanner.Behaviors;
using BarcodeScanner.Controls;

namespace BarcodeScanner.Views
{
    public partial class BarcodeLineItemBLEPage : ContentPage
    {
        /// <summary>
        /// InitializeComponent must run first so that named elements such as LineItemListView exist
        /// before any row is built, because the row's bindings use that list view as their source.
        /// </summary>
        public BarcodeLineItemBLEPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each call returns a new Grid, so every row gets its own controls, recognizers and
        /// behavior instead of sharing them.
        /// </summary>
        private object LoadLineItemTemplate()
        {
            var grid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                Padding = new Thickness(0),
                Margin = new Thickness(0)
            };
            // The first row is 60 units high and holds all the content. The second row is 1 unit
            // high and holds only the separator line.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
            // The five fixed columns add up to 30+62+30+65+30 = 217 units, and the star column
            // takes whatever is left. For example, a 360-wide row leaves 143 units for the barcode
            // text, which does not wrap.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(62) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(65) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });

            // Edit button
            var editImage = new Image
            {
                Source = LoadImage("BarcodeScanner.Images.pencil64.png"),
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(editImage, 0);
            var editTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            // The binding source is the list view, not the row, so the path reaches the page's
            // view model rather than the item. Without the explicit source, LineItemEditCommand
            // would be looked up on the item.
            editTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.LineItemEditCommand", source: LineItemListView));
            // A plain path resolves against the row's inherited BindingContext, so the command
            // receives this item's ID.
            editTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "ID");
            editImage.GestureRecognizers.Add(editTap);
            grid.Children.Add(editImage);

            // Barcode, name and scan date
            var barcodeGrid = new Grid
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0)
            };
            Grid.SetColumn(barcodeGrid, 1);
            var barcodeStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0
            };
            // Both the text column and the quantity column use the same BarcodeItem_Tapped handler
            // and bind ID as their parameter, so a tap anywhere on either area is treated the same
            // way.
            var barcodeTap = new TapGestureRecognizer();
            barcodeTap.Tapped += BarcodeItem_Tapped;
            barcodeTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "ID");
            barcodeTap.NumberOfTapsRequired = 1;
            barcodeStack.GestureRecognizers.Add(barcodeTap);

            var barcodeLabel = new Label
            {
                FontSize = 16,
                LineBreakMode = LineBreakMode.NoWrap,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            barcodeLabel.SetBinding(Label.TextProperty, "Barcode");
            barcodeStack.Children.Add(barcodeLabel);

            var barcodeNameLabel = new Label
            {
                FontSize = 14,
                LineBreakMode = LineBreakMode.NoWrap,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            barcodeNameLabel.SetBinding(Label.TextProperty, "BarcodeName");
            barcodeStack.Children.Add(barcodeNameLabel);

            var scanDateLabel = new Label
            {
                FontSize = 12,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            scanDateLabel.SetBinding(Label.TextProperty, "ScanDate");
            barcodeStack.Children.Add(scanDateLabel);

            barcodeGrid.Children.Add(barcodeStack);
            grid.Children.Add(barcodeGrid);

            // Instructed quantity, location and expiry date
            var quantityStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(0),
                Spacing = 0
            };
            Grid.SetColumn(quantityStack, 2);
            var quantityTap = new TapGestureRecognizer();
            quantityTap.Tapped += BarcodeItem_Tapped;
            quantityTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "ID");
            quantityTap.NumberOfTapsRequired = 1;
            quantityStack.GestureRecognizers.Add(quantityTap);

            var instructQtyLabel = new Label
            {
                FontSize = 12,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            instructQtyLabel.SetBinding(Label.TextProperty, "InstructQtyDisplay");
            quantityStack.Children.Add(instructQtyLabel);

            var locationLabel = new Label
            {
                FontSize = 12,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            locationLabel.SetBinding(Label.TextProperty, "Location");
            quantityStack.Children.Add(locationLabel);

            var expiryDateLabel = new Label
            {
                FontSize = 10,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            expiryDateLabel.SetBinding(Label.TextProperty, "ExpiryDate");
            quantityStack.Children.Add(expiryDateLabel);

            grid.Children.Add(quantityStack);

            // Minus button
            var minusImage = new Image
            {
                Source = LoadImage("BarcodeScanner.Images.minus64.png"),
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(minusImage, 3);
            // Each of these taps both raises NumberButton_Tapped and executes MinusButtonCommand.
            // Unlike the edit command, that command is bound with a plain path, so it is looked up
            // on the item itself.
            var minusTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            minusTap.Tapped += NumberButton_Tapped;
            minusTap.SetBinding(TapGestureRecognizer.CommandProperty, "MinusButtonCommand");
            minusTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "ID");
            minusImage.GestureRecognizers.Add(minusTap);
            grid.Children.Add(minusImage);

            // Order quantity
            var orderQtyEntry = new ExtendedEntryNumber
            {
                StyleId = "OrderQtyEntry",
                Margin = new Thickness(0)
            };
            Grid.SetColumn(orderQtyEntry, 4);
            // The entry shows and edits OrderQty on the item. The Focused, Unfocused and
            // TextChanged handlers added below all run on the page alongside this binding.
            orderQtyEntry.SetBinding(Entry.TextProperty, "OrderQty");
            orderQtyEntry.BackgroundColor = Color.White;
            orderQtyEntry.FontSize = 16;
            orderQtyEntry.Keyboard = Keyboard.Numeric;
            orderQtyEntry.IsTextPredictionEnabled = false;
            // A limit of six characters caps the typed text, so 999999 is the largest six-digit
            // value that fits.
            orderQtyEntry.MaxLength = 6;
            orderQtyEntry.Focused += OrderQtyEntry_Focused;
            orderQtyEntry.Unfocused += OrderQtyEntry_UnFocused;
            orderQtyEntry.TextChanged += OrderQtyEntry_TextChanged;
            // The return command parameter carries the item's ID, which matches the parameter used
            // by the tap recognizers in this row.
            orderQtyEntry.SetBinding(Entry.ReturnCommandParameterProperty, "ID");

            // This behavior turns each TextChanged event into a call to the page's
            // OrderQtyEntryTextChangedCommand. That command runs in addition to the
            // OrderQtyEntry_TextChanged handler attached above.
            var textChangedBehavior = new EventToCommandBehavior();
            textChangedBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "TextChanged");
            textChangedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("BindingContext.OrderQtyEntryTextChangedCommand", source: LineItemListView));
            // The path "." binds the whole source object rather than one of its properties, so the
            // command receives the object itself instead of only its ID.
            textChangedBehavior.SetBinding(EventToCommandBehavior.CommandParameterProperty, ".");
            orderQtyEntry.Behaviors.Add(textChangedBehavior);
            grid.Children.Add(orderQtyEntry);

            // Plus button
            var plusImage = new Image
            {
                Source = LoadImage("BarcodeScanner.Images.plus64.png"),
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(plusImage, 5);
            var plusTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            // The plus button mirrors the minus button. It shares the same NumberButton_Tapped
            // handler and uses PlusButtonCommand, which is also looked up on the item.
            plusTap.Tapped += NumberButton_Tapped;
            plusTap.SetBinding(TapGestureRecognizer.CommandProperty, "PlusButtonCommand");
            plusTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "ID");
            plusImage.GestureRecognizers.Add(plusTap);
            grid.Children.Add(plusImage);

            // Separator
            var separator = new BoxView
            {
                Color = Color.DarkGray,
                CornerRadius = new CornerRadius(5)
            };
            Grid.SetRow(separator, 1);
            // The separator starts in column 0 and spans all six columns, so it draws a full-width
            // line in the 1-unit row under the content.
            Grid.SetColumnSpan(separator, 6);
            grid.Children.Add(separator);

            return grid;
        }

        /// <summary>
        /// Holds a reference to the page so that the row builder can be called from outside an
        /// instance method. The root field must be set before LoadDataTemplate is called, or the
        /// call throws a NullReferenceException.
        /// </summary>
        private sealed class LineItemTemplate
        {
            internal BarcodeLineItemBLEPage root;

            /// <summary>
            /// Returns a freshly built row grid each time it is called, by delegating to the page's
            /// LoadLineItemTemplate.
            /// </summary>
            internal object LoadDataTemplate()
            {
                return root.LoadLineItemTemplate();
            }
        }
    }
}
