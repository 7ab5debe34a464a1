/*
 * Builds the visual tree for one line item of the page's scanned-barcode list in code: a
 * fixed-height row with a check box, edit icon, text details, a minus/quantity/plus stepper and a
 * thin separator. Each control binds to properties of the row's item, such as Barcode, OrderQty
 * and ID. Item-level commands resolve against the item itself, while list-wide commands go through
 * the BindingContext of the page's LineItemListView. Taps and quantity edits also raise handlers
 * on the owning page, reached through the root field. That field must be set before
 * LoadDataTemplate runs.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BarcodeScanner.Behaviors;
using BarcodeScanner.Controls;

namespace BarcodeScanner.Views
{
   public partial class BarcodeLineItemView2 : ContentPage
   {
      /// <summary>
      /// Nested helper that lets the template factory reach the enclosing page's list view and
      /// event handlers through root.
      /// </summary>
      private sealed class LineItemTemplate
      {
         /// <summary>
         /// Owning page; LoadDataTemplate dereferences it for LineItemListView and every handler,
         /// so a null root throws as soon as the first list binding or handler hookup is reached.
         /// </summary>
         internal BarcodeLineItemView2 root;

         /// <summary>
         /// Returns a fresh Grid on every call, so no two rows share control instances; the return
         /// type is object, and the result carries no BindingContext of its own.
         /// </summary>
         internal object LoadDataTemplate()
         {
            // Create Views with bindings for displaying each property.
            Grid grid = new Grid { ColumnSpacing = 0, RowSpacing = 0, Padding = new Thickness(0, 0, 0, 0), Margin = new Thickness(0, 0, 0, 0) };
            // Rows 0 and 1 are 30 units each, giving a 60-unit content band; row 2 is a 1-unit
            // strip that holds only the separator BoxView.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });

            // Six columns: check box and pencil (30), details (star, takes the width left over),
            // extra info (62), minus (30), quantity (65), plus (30); the fixed widths total 217,
            // and the details column gets whatever remains.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(62) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(65) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });

            //----------------------------------------------------
            // Controls
            //----------------------------------------------------

            // checkbox
            CheckBox checkBox = new CheckBox();
            // TwoWay writes a user's tick back to the item's IsChecked, not just displays it.
            checkBox.SetBinding(CheckBox.IsCheckedProperty, "IsChecked", BindingMode.TwoWay);
            checkBox.VerticalOptions = LayoutOptions.Center;
            // With no row or column set, the check box sits in row 0, column 0; End pushes it to
            // the right edge of that 30-unit cell.
            checkBox.HorizontalOptions = LayoutOptions.End;
            grid.Children.Add(checkBox);

            // pencil button
            Image pencilImage = new Image();
            Grid.SetRow(pencilImage, 1);
            Grid.SetColumn(pencilImage, 0);
            // FromResource loads an embedded resource by its manifest name, so this string must
            // match the assembly's resource name exactly or no image appears.
            pencilImage.Source = ImageSource.FromResource("BarcodeScanner.Images.pencil64.png"); // pencil64.png
            pencilImage.Aspect = Aspect.AspectFit;
            pencilImage.VerticalOptions = LayoutOptions.Center;

            // to transfer the pencil icon in Line Item List to the Upper Item Details View, so as to open the edit window, when user tap on it.
            TapGestureRecognizer pencilTapGestureRecognition = new TapGestureRecognizer();
            pencilTapGestureRecognition.NumberOfTapsRequired = 1;
            // The row's BindingContext is the item, so the edit command is looked up on the list
            // view's context instead; the item's ID travels as the parameter.
            pencilTapGestureRecognition.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.LineItemEditCommand", source: root.LineItemListView));
            pencilTapGestureRecognition.SetBinding(TapGestureRecognizer.CommandParameterProperty, "ID");
            pencilImage.GestureRecognizers.Add(pencilTapGestureRecognition);

            grid.Children.Add(pencilImage);

            //----------------------------------------------------

            // clickable area

            Grid ItemDetailsContainerColumn1Grid = new Grid { Padding = new Thickness(0, 0, 0, 0), Margin = new Thickness(0, 0, 0, 0) };
            Grid.SetColumn(ItemDetailsContainerColumn1Grid, 1);
            // Spanning rows 0 and 1 lets the three labels use the full 60-unit height next to the
            // check box and pencil.
            Grid.SetRowSpan(ItemDetailsContainerColumn1Grid, 2);

            StackLayout ItemDetailsContainerColumn1Stack = new StackLayout { Orientation = StackOrientation.Vertical, Spacing = 0 };

            TapGestureRecognizer detailsTap = new TapGestureRecognizer();
            // No Command is bound here, so a tap only reaches BarcodeItem_Tapped; the
            // CommandParameter binding makes the item's ID available as the Parameter of the
            // TappedEventArgs the handler receives.
            detailsTap.Tapped += root.BarcodeItem_Tapped;
            detailsTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "ID");
            detailsTap.NumberOfTapsRequired = 1;
            ItemDetailsContainerColumn1Stack.GestureRecognizers.Add(detailsTap);

            //------------------------------------------------------
            // Controls
            //------------------------------------------------------

            Label barcodeProductlabel = new Label() { LineBreakMode = LineBreakMode.NoWrap };
            barcodeProductlabel.SetBinding(Label.TextProperty, "Barcode");
            barcodeProductlabel.FontSize = 16;
            barcodeProductlabel.VerticalOptions = LayoutOptions.FillAndExpand;
            ItemDetailsContainerColumn1Stack.Children.Add(barcodeProductlabel);

            Label barcodeProductNamelabel = new Label() { LineBreakMode = LineBreakMode.NoWrap };
            barcodeProductNamelabel.SetBinding(Label.TextProperty, "BarcodeName");
            barcodeProductNamelabel.FontSize = 14;
            barcodeProductNamelabel.VerticalOptions = LayoutOptions.FillAndExpand;
            ItemDetailsContainerColumn1Stack.Children.Add(barcodeProductNamelabel);

            Label timestampTakenOnlabel = new Label();
            timestampTakenOnlabel.SetBinding(Label.TextProperty, "ScanDate");
            timestampTakenOnlabel.FontSize = 12;
            timestampTakenOnlabel.VerticalOptions = LayoutOptions.FillAndExpand;
            ItemDetailsContainerColumn1Stack.Children.Add(timestampTakenOnlabel);

            ItemDetailsContainerColumn1Grid.Children.Add(ItemDetailsContainerColumn1Stack);
            grid.Children.Add(ItemDetailsContainerColumn1Grid);

            //------------------------------------------------------

            StackLayout ItemDetailsExtraContainerColumn3Col2Stack = new StackLayout { Orientation = StackOrientation.Vertical, Spacing = 0 };
            Grid.SetColumn(ItemDetailsExtraContainerColumn3Col2Stack, 2);
            Grid.SetRowSpan(ItemDetailsExtraContainerColumn3Col2Stack, 2);
            ItemDetailsExtraContainerColumn3Col2Stack.Orientation = StackOrientation.Vertical;
            ItemDetailsExtraContainerColumn3Col2Stack.Padding = new Thickness(0, 0, 0, 0);
            ItemDetailsExtraContainerColumn3Col2Stack.Spacing = 0;

            TapGestureRecognizer infoTap = new TapGestureRecognizer();
            // Same handler and ID parameter as the details stack, so a tap anywhere in columns 1
            // or 2 is handled the same way.
            infoTap.Tapped += root.BarcodeItem_Tapped;
            infoTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "ID");
            infoTap.NumberOfTapsRequired = 1;
            ItemDetailsExtraContainerColumn3Col2Stack.GestureRecognizers.Add(infoTap);

            //------------------------------------------------------
            // Controls
            //------------------------------------------------------

            Label instructRequiredDisplaylabel = new Label();
            instructRequiredDisplaylabel.SetBinding(Label.TextProperty, "InstructQtyDisplay");
            instructRequiredDisplaylabel.FontSize = 12;
            instructRequiredDisplaylabel.HorizontalTextAlignment = TextAlignment.End;
            instructRequiredDisplaylabel.VerticalOptions = LayoutOptions.FillAndExpand;
            ItemDetailsExtraContainerColumn3Col2Stack.Children.Add(instructRequiredDisplaylabel);

            Label location = new Label();
            location.SetBinding(Label.TextProperty, "Location");
            location.FontSize = 12;
            location.HorizontalTextAlignment = TextAlignment.End;
            location.VerticalOptions = LayoutOptions.FillAndExpand;
            ItemDetailsExtraContainerColumn3Col2Stack.Children.Add(location);

            Label expiryDate = new Label();
            expiryDate.SetBinding(Label.TextProperty, "ExpiryDate");
            expiryDate.FontSize = 10;
            expiryDate.HorizontalTextAlignment = TextAlignment.End;
            expiryDate.VerticalOptions = LayoutOptions.FillAndExpand;
            ItemDetailsExtraContainerColumn3Col2Stack.Children.Add(expiryDate);

            grid.Children.Add(ItemDetailsExtraContainerColumn3Col2Stack);

            //----------------------------------------------------

            // minus button
            Image minusButtonImage = new Image();
            Grid.SetColumn(minusButtonImage, 3);
            Grid.SetRowSpan(minusButtonImage, 2);
            minusButtonImage.Source = ImageSource.FromResource("BarcodeScanner.Images.minus64.png"); //minus64.png
            minusButtonImage.Aspect = Aspect.AspectFit;
            minusButtonImage.VerticalOptions = LayoutOptions.Center;

            TapGestureRecognizer minusButtonTapGestureRecognizer = new TapGestureRecognizer();
            minusButtonTapGestureRecognizer.NumberOfTapsRequired = 1;
            // A tap both raises NumberButton_Tapped on the page and runs the item's own
            // MinusButtonCommand, resolved against the row's item rather than the list view; a
            // change to either must allow for the other.
            minusButtonTapGestureRecognizer.Tapped += root.NumberButton_Tapped;
            minusButtonTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, "MinusButtonCommand");
            minusButtonTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, "ID");
            minusButtonImage.GestureRecognizers.Add(minusButtonTapGestureRecognizer);

            grid.Children.Add(minusButtonImage);

            //----------------------------------------------------

            // quantity entry
            ExtendedEntryNumber qtyEntry = new ExtendedEntryNumber();
            Grid.SetColumn(qtyEntry, 4);
            Grid.SetRowSpan(qtyEntry, 2);
            // Entry.Text binds TwoWay by default, so typed text is written back to the item's
            // OrderQty.
            qtyEntry.SetBinding(Entry.TextProperty, new Binding("OrderQty"));
            qtyEntry.BackgroundColor = Color.White;
            qtyEntry.FontSize = 16;
            qtyEntry.Keyboard = Keyboard.Numeric;
            qtyEntry.IsTextPredictionEnabled = false;
            qtyEntry.Margin = new Thickness(0, 0, 0, 0);
            // Only the parameter is bound; no ReturnCommand is set on this entry.
            qtyEntry.SetBinding(Entry.ReturnCommandParameterProperty, "ID");
            // Caps input at six characters, so the largest whole number that can be typed is
            // 999999.
            qtyEntry.MaxLength = 6;
            qtyEntry.Focused += root.OrderQtyEntry_Focused;
            qtyEntry.Unfocused += root.OrderQtyEntry_UnFocused;
            // Each edit runs this page handler and also the behavior's command added below, so one
            // keystroke goes through two paths.
            qtyEntry.TextChanged += root.OrderQtyEntry_TextChanged;

            EventToCommandBehavior entryBehavior = new EventToCommandBehavior() { EventName = "TextChanged" };
            entryBehavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("BindingContext.OrderQtyEntryTextChangedCommand", source: root.LineItemListView));
            // "." binds the parameter to the whole item, unlike the other controls, which pass
            // only its ID.
            entryBehavior.SetBinding(EventToCommandBehavior.CommandParameterProperty, new Binding("."));

            qtyEntry.Behaviors.Add(entryBehavior);

            grid.Children.Add(qtyEntry);

            //----------------------------------------------------

            // plus button
            Image plusButtonImage = new Image();
            Grid.SetColumn(plusButtonImage, 5);
            Grid.SetRowSpan(plusButtonImage, 2);
            plusButtonImage.Source = ImageSource.FromResource("BarcodeScanner.Images.plus64.png"); // plus64.png
            plusButtonImage.Aspect = Aspect.AspectFit;
            plusButtonImage.VerticalOptions = LayoutOptions.Center;

            TapGestureRecognizer plusButtonTapGestureRecognizer = new TapGestureRecognizer();
            plusButtonTapGestureRecognizer.NumberOfTapsRequired = 1;
            plusButtonTapGestureRecognizer.Tapped += root.NumberButton_Tapped;
            // Mirrors the minus button: the page's NumberButton_Tapped plus the item's
            // PlusButtonCommand, both given the item's ID.
            plusButtonTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, "PlusButtonCommand");
            plusButtonTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, "ID");
            plusButtonImage.GestureRecognizers.Add(plusButtonTapGestureRecognizer);

            grid.Children.Add(plusButtonImage);

            BoxView boxView = new BoxView {
               Color = Color.DarkGray,
               CornerRadius = 5,
            };
            Grid.SetRow(boxView, 2);
            // Spanning all six columns across the 1-unit row 2 draws a full-width divider below
            // each row's content.
            Grid.SetColumnSpan(boxView, 6);
            grid.Children.Add(boxView);


            return grid;
         }
      }
   }
}
