/*
 * Builds in code the visual row shown for each line item in the page's list. Each row is a two-row
 * grid: the top row holds an edit icon, barcode details, quantity, location and expiry text, minus
 * and plus icons and a numeric order-quantity entry, and a thin separator runs underneath.
 * Bindings without a source read from the row's own item, while the edit and text-changed commands
 * read from the binding context of the page element named "LineItemListView". Taps and entry
 * events go to handlers on the page held in root, so root must be set before LoadDataTemplate
 * runs.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using BarcodeScanner.ViewModels;
using Plugin.StoreReview;
using Acr.UserDialogs;
using BarcodeScanner.AdMob;
using Xamarin.Forms.Xaml;
using BarcodeScanner.Models;
using BarcodeScanner.Behaviors;
using BarcodeScanner.Controls;

namespace BarcodeScanner.Views
{
    public partial class BarcodeLineItemHIDPage : ContentPage {

        /// <summary>
        /// Produces row visuals for the owning page and keeps no state apart from the page
        /// reference.
        /// </summary>
        private sealed class LineItemTemplate
        {
            /// <summary>
            /// The page that supplies the named list and every event handler. It is dereferenced at
            /// once, so a null value throws NullReferenceException on the first line of
            /// LoadDataTemplate.
            /// </summary>
            internal BarcodeLineItemHIDPage root;

            /// <summary>
            /// Returns a newly built grid on each call, so no control is shared between rows.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // Looked up once per call and used only as a binding source. This lets the edit
                // and text-changed commands bind to the list's BindingContext instead of the row
                // item.
                var lineItemListView = root.FindByName("LineItemListView");

                var grid = new Grid
                {
                    RowSpacing = 0d,
                    ColumnSpacing = 0d,
                    Padding = new Thickness(0d),
                    Margin = new Thickness(0d)
                };
                // The 60-unit row holds all the content, and the 1-unit row below it holds the
                // separator.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
                // Five of the six columns have fixed widths totalling 30+62+30+65+30 = 217 units.
                // The star column takes what remains, so on a 360-unit-wide row the details column
                // gets 143.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(62) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(65) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });

                var orderQtyEntry = new ExtendedEntryNumber();
                // Each grid gets its own name scope, so every row can register "OrderQtyEntry"
                // without its name clashing with the other rows.
                var nameScope = new NameScope();
                NameScope.SetNameScope(grid, nameScope);
                ((INameScope)nameScope).RegisterName("OrderQtyEntry", orderQtyEntry);
                // Gives the entry a StyleId equal to its registered name only when none has been
                // set.
                if (orderQtyEntry.StyleId == null)
                {
                    orderQtyEntry.StyleId = "OrderQtyEntry";
                }

                // Edit button
                var editImage = new Image
                {
                    Source = (ImageSource)new ImageResourceExtension { Source = "BarcodeScanner.Images.pencil64.png" }.ProvideValue(null),
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(editImage, 0);
                var editTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                // The command comes from the list's context, but the parameter binding has no
                // source, so it passes the row item's ID.
                editTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.LineItemEditCommand", source: lineItemListView));
                editTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("ID"));
                editImage.GestureRecognizers.Add(editTap);
                grid.Children.Add(editImage);

                // Barcode details
                var detailsGrid = new Grid
                {
                    Padding = new Thickness(0d),
                    Margin = new Thickness(0d)
                };
                Grid.SetColumn(detailsGrid, 1);
                var detailsStack = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Spacing = 0d
                };
                var detailsTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                // No command is bound here. The page handler runs instead, and it receives the
                // bound ID through the tap event's arguments.
                detailsTap.Tapped += root.BarcodeItem_Tapped;
                detailsTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("ID"));
                detailsStack.GestureRecognizers.Add(detailsTap);

                var barcodeLabel = new Label
                {
                    FontSize = 16,
                    LineBreakMode = LineBreakMode.NoWrap,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                // Both barcode lines use NoWrap, which keeps each to a single line inside the
                // fixed 60-unit row height.
                barcodeLabel.SetBinding(Label.TextProperty, new Binding("Barcode"));
                detailsStack.Children.Add(barcodeLabel);

                var barcodeNameLabel = new Label
                {
                    FontSize = 14,
                    LineBreakMode = LineBreakMode.NoWrap,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                barcodeNameLabel.SetBinding(Label.TextProperty, new Binding("BarcodeName"));
                detailsStack.Children.Add(barcodeNameLabel);

                var scanDateLabel = new Label
                {
                    FontSize = 12,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                scanDateLabel.SetBinding(Label.TextProperty, new Binding("ScanDate"));
                detailsStack.Children.Add(scanDateLabel);

                detailsGrid.Children.Add(detailsStack);
                grid.Children.Add(detailsGrid);

                // Quantity, location and expiry
                var infoStack = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Padding = new Thickness(0d),
                    Spacing = 0d
                };
                // The fixed width is 62 units, and the text is right-aligned so it sits against
                // the minus button.
                Grid.SetColumn(infoStack, 2);
                var infoTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                // Uses the same handler as the details column, so a tap on either column is
                // handled the same way.
                infoTap.Tapped += root.BarcodeItem_Tapped;
                infoTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("ID"));
                infoStack.GestureRecognizers.Add(infoTap);

                var instructQtyLabel = new Label
                {
                    FontSize = 12,
                    HorizontalTextAlignment = TextAlignment.End,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                instructQtyLabel.SetBinding(Label.TextProperty, new Binding("InstructQtyDisplay"));
                infoStack.Children.Add(instructQtyLabel);

                var locationLabel = new Label
                {
                    FontSize = 12,
                    HorizontalTextAlignment = TextAlignment.End,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                locationLabel.SetBinding(Label.TextProperty, new Binding("Location"));
                infoStack.Children.Add(locationLabel);

                var expiryDateLabel = new Label
                {
                    FontSize = 10,
                    HorizontalTextAlignment = TextAlignment.End,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                expiryDateLabel.SetBinding(Label.TextProperty, new Binding("ExpiryDate"));
                infoStack.Children.Add(expiryDateLabel);

                grid.Children.Add(infoStack);

                // Minus button
                var minusImage = new Image
                {
                    Source = (ImageSource)new ImageResourceExtension { Source = "BarcodeScanner.Images.minus64.png" }.ProvideValue(null),
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(minusImage, 3);
                var minusTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                // A tap runs both the page handler and the row item's MinusButtonCommand, and both
                // get the item's ID.
                minusTap.Tapped += root.NumberButton_Tapped;
                minusTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("MinusButtonCommand"));
                minusTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("ID"));
                minusImage.GestureRecognizers.Add(minusTap);
                grid.Children.Add(minusImage);

                // Order quantity entry
                Grid.SetColumn(orderQtyEntry, 4);
                orderQtyEntry.Margin = new Thickness(0d);
                // Entry.Text binds two-way by default, so typed text is written back to the item's
                // OrderQty.
                orderQtyEntry.SetBinding(Entry.TextProperty, new Binding("OrderQty"));
                orderQtyEntry.BackgroundColor = Color.White;
                orderQtyEntry.FontSize = 16;
                orderQtyEntry.Keyboard = Keyboard.Numeric;
                orderQtyEntry.IsTextPredictionEnabled = false;
                // Six characters caps a typed quantity at 999999.
                orderQtyEntry.MaxLength = 6;
                // The focus, unfocus and text-changed events all go to handlers on the page.
                orderQtyEntry.Focused += root.OrderQtyEntry_Focused;
                orderQtyEntry.Unfocused += root.OrderQtyEntry_UnFocused;
                orderQtyEntry.TextChanged += root.OrderQtyEntry_TextChanged;
                orderQtyEntry.SetBinding(Entry.ReturnCommandParameterProperty, new Binding("ID"));

                // Every text change also raises OrderQtyEntryTextChangedCommand on the list's
                // context, in addition to the page's TextChanged handler.
                var textChangedBehavior = new EventToCommandBehavior();
                textChangedBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "TextChanged");
                textChangedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("BindingContext.OrderQtyEntryTextChangedCommand", source: lineItemListView));
                // The "." path passes the whole row item as the parameter, not only its ID.
                textChangedBehavior.SetBinding(EventToCommandBehavior.CommandParameterProperty, new Binding("."));
                orderQtyEntry.Behaviors.Add(textChangedBehavior);
                grid.Children.Add(orderQtyEntry);

                // Plus button
                var plusImage = new Image
                {
                    Source = (ImageSource)new ImageResourceExtension { Source = "BarcodeScanner.Images.plus64.png" }.ProvideValue(null),
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(plusImage, 5);
                var plusTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                // Mirrors the minus button: the page handler and the item's PlusButtonCommand both
                // run with the item's ID.
                plusTap.Tapped += root.NumberButton_Tapped;
                plusTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("PlusButtonCommand"));
                plusTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("ID"));
                plusImage.GestureRecognizers.Add(plusTap);
                grid.Children.Add(plusImage);

                // Separator line
                var separator = new BoxView
                {
                    Color = Color.DarkGray,
                    CornerRadius = new CornerRadius(5)
                };
                // Placed in the 1-unit row and spanning all six columns, so the rounded BoxView
                // appears as a full-width line.
                Grid.SetRow(separator, 1);
                Grid.SetColumnSpan(separator, 6);
                grid.Children.Add(separator);

                // The caller receives the grid as an object, with its name scope and handlers
                // already attached.
                return grid;
            }
        }
    }
}
