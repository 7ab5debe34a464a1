/*
 * Builds the page's whole UI in code and makes a new view model its binding context, so every
 * binding path names a view model property. It registers named elements in a name scope and adds a
 * grid style with a highlighted Selected state. The layout holds four toolbar commands, a
 * collection view, and a footer with sort, scanner, auto-connect and Bluetooth search controls; a
 * busy indicator shares row 0 with the list.
 */
using BarcodeScanner.Models;
using BarcodeScanner.Services;
using BarcodeScanner.Utility;
using BarcodeScanner.ViewModels;
using BarcodeScanner.Views.Bases;
using System;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace BarcodeScanner.Views
{
    public partial class BarcodeLineItemBLEPage : ContentPage
    {
        private BarcodeLineItemBLEPage LineItemListView;
        private BarcodeLineItemBLEViewModel vm;
        private Grid mainGrid;
        private CollectionView collection;
        private CheckBox AutoConnect;

        /// <summary>
        /// The view model is created first because the name scope and the BindingContext assignment
        /// both use it.
        /// </summary>
        private void InitializeComponent()
        {
            vm = new BarcodeLineItemBLEViewModel();
            var footerGrid = new Grid();
            var busyIndicator = new ActivityIndicator();
            mainGrid = new Grid();
            collection = new CollectionView();
            AutoConnect = new CheckBox();

            INameScope nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("LineItemListView", this);
            if (StyleId == null)
                StyleId = "LineItemListView";
            nameScope.RegisterName("vm", vm);
            nameScope.RegisterName("mainGrid", mainGrid);
            if (mainGrid.StyleId == null)
                mainGrid.StyleId = "mainGrid";
            nameScope.RegisterName("collection", collection);
            if (collection.StyleId == null)
                collection.StyleId = "collection";
            nameScope.RegisterName("AutoConnect", AutoConnect);
            if (AutoConnect.StyleId == null)
                AutoConnect.StyleId = "AutoConnect";

            LineItemListView = this;

            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            this.SetBinding(TitleProperty, "PageTitle");
            BindingContext = vm;

            var selectedState = new VisualState { Name = "Selected" };
            selectedState.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.LightSkyBlue });
            var commonStates = new VisualStateGroup { Name = "CommonStates" };
            commonStates.States.Add(new VisualState { Name = "Normal" });
            commonStates.States.Add(selectedState);
            var gridStyle = new Style(typeof(Grid));
            gridStyle.Setters.Add(new Setter
            {
                Property = VisualStateManager.VisualStateGroupsProperty,
                Value = new VisualStateGroupList { commonStates }
            });
            Resources.Add(gridStyle);

            ToolbarItems.Add(CreateToolbarItem(0, "BarcodeScanner.Images.send64.png", "SendToPCCommand"));
            ToolbarItems.Add(CreateToolbarItem(1, "BarcodeScanner.Images.import64.png", "ImportToExcelCommand"));
            ToolbarItems.Add(CreateToolbarItem(2, "BarcodeScanner.Images.export64.png", "ExportToExcelCommand"));
            ToolbarItems.Add(CreateToolbarItem(3, "BarcodeScanner.Images.trash64.png", "LineItemDeleteCommand"));

            mainGrid.HorizontalOptions = LayoutOptions.FillAndExpand;
            mainGrid.VerticalOptions = LayoutOptions.FillAndExpand;
            mainGrid.RowSpacing = 0;
            mainGrid.ColumnSpacing = 0;
            mainGrid.Padding = new Thickness(0);
            mainGrid.Margin = new Thickness(0);
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            Grid.SetRow(collection, 0);
            collection.SelectionMode = SelectionMode.Single;
            collection.SetBinding(ItemsView.EmptyViewProperty, Translate("BodyEmptyView"));
            collection.SetBinding(SelectableItemsView.SelectedItemProperty, "SelectedItem", BindingMode.TwoWay);
            collection.SetBinding(ItemsView.ItemsSourceProperty, "SearchResult", BindingMode.TwoWay);
            var itemTemplateLoader = new LineItemTemplate();
            var itemTemplate = new DataTemplate(itemTemplateLoader.LoadDataTemplate);
            itemTemplateLoader.root = this;
            collection.ItemTemplate = itemTemplate;
            mainGrid.Children.Add(collection);

            Grid.SetRow(footerGrid, 1);
            footerGrid.HorizontalOptions = LayoutOptions.FillAndExpand;
            footerGrid.VerticalOptions = LayoutOptions.CenterAndExpand;
            footerGrid.RowSpacing = 0;
            footerGrid.ColumnSpacing = 10;
            footerGrid.Padding = new Thickness(0);
            footerGrid.Margin = new Thickness(0);
            footerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
            footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100) });
            footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });

            var sortButton = new Button
            {
                Text = "Sort",
                TextTransform = TextTransform.None,
                CornerRadius = 5
            };
            Grid.SetColumn(sortButton, 0);
            sortButton.SetBinding(Button.CommandProperty, "ScanListSortCommand");
            footerGrid.Children.Add(sortButton);

            var scannerGrid = new Grid();
            Grid.SetColumn(scannerGrid, 1);
            var scannerStack = new StackLayout { Orientation = StackOrientation.Vertical };
            var scannerNameLabel = new Label
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            scannerNameLabel.SetBinding(Label.TextProperty, "BleLastName");
            scannerNameLabel.SetBinding(VisualElement.IsEnabledProperty, "IsControlEnable");
            var scannerTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            scannerTap.SetBinding(TapGestureRecognizer.CommandProperty, "BleScannerTypeCommand");
            scannerNameLabel.GestureRecognizers.Add(scannerTap);
            scannerStack.Children.Add(scannerNameLabel);
            var bluetoothStateLabel = new Label
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            bluetoothStateLabel.SetBinding(Label.TextProperty, "BluetoothLeState");
            scannerStack.Children.Add(bluetoothStateLabel);
            scannerGrid.Children.Add(scannerStack);
            footerGrid.Children.Add(scannerGrid);

            var autoConnectGrid = new Grid();
            Grid.SetColumn(autoConnectGrid, 2);
            var autoConnectStack = new StackLayout { Orientation = StackOrientation.Horizontal };
            AutoConnect.HorizontalOptions = LayoutOptions.FillAndExpand;
            AutoConnect.VerticalOptions = LayoutOptions.FillAndExpand;
            AutoConnect.CheckedChanged += AutoConnect_CheckedChanged;
            autoConnectStack.Children.Add(AutoConnect);
            var autoConnectLabel = new Label
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center
            };
            autoConnectLabel.SetBinding(Label.TextProperty, Translate("AutoConnect"));
            autoConnectStack.Children.Add(autoConnectLabel);
            autoConnectGrid.Children.Add(autoConnectStack);
            footerGrid.Children.Add(autoConnectGrid);

            var searchButton = new ImageButton
            {
                BackgroundColor = Color.White,
                Source = LoadImage("BarcodeScanner.Images.bluetooth64.png"),
                Aspect = Aspect.AspectFit
            };
            Grid.SetColumn(searchButton, 3);
            searchButton.SetBinding(ImageButton.CommandProperty, "BluetothScannerSearchCommand");
            footerGrid.Children.Add(searchButton);
            mainGrid.Children.Add(footerGrid);

            Grid.SetRow(busyIndicator, 0);
            busyIndicator.Color = Color.Red;
            busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");
            busyIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsBusy");
            busyIndicator.VerticalOptions = LayoutOptions.Center;
            busyIndicator.HorizontalOptions = LayoutOptions.Center;
            mainGrid.Children.Add(busyIndicator);

            Content = mainGrid;
        }

        private static ToolbarItem CreateToolbarItem(int priority, string iconResource, string commandPath)
        {
            // Priority sets each item's order among the Primary toolbar items, using 0 to 3 from
            // the caller.
            var item = new ToolbarItem
            {
                Order = ToolbarItemOrder.Primary,
                Priority = priority,
                IconImageSource = LoadImage(iconResource)
            };
            item.SetBinding(MenuItem.CommandProperty, commandPath);
            return item;
        }

        private static ImageSource LoadImage(string resource)
        {
            // ProvideValue gets null because no XAML service provider exists when called from
            // code, so the resource must be embedded in this assembly.
            return (ImageSource)new ImageResourceExtension { Source = resource }.ProvideValue(null);
        }

        private static BindingBase Translate(string key)
        {
            // The translate extension returns a binding rather than a string, so callers pass it
            // to SetBinding.
            return new TranslateExtension { Text = key }.ProvideValue(null);
        }
    }
}
