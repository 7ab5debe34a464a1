/*
 * Builds the scanning page in code: a three-row grid of camera preview, scanned-item list and
 * button bar, with toolbar items and controls bound to a new view model.
 */
using System;
using BarcodeScanner.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;


namespace BarcodeScanner.Views
{
    public partial class BarcodeLineItemView2 : ContentPage
    {
        private BarcodeLineItemView2 LineItemListView;
        /// <summary>
        /// Set as the page's BindingContext, so every binding without its own source resolves
        /// against it.
        /// </summary>
        private BarcodeLineItemViewModel2 vm;
        private Grid mainGrid;
        private RowDefinition MainGridRowCamera;
        private Grid gridCamera;
        private CameraPreview scannerControl;
        private Label lblStatus;
        private Label ScanCount4EA;
        private CollectionView collection;
        private Button BarcodeScanButton;

        private void InitializeComponent()
        {
            vm = new BarcodeLineItemViewModel2();
            mainGrid = new Grid();
            MainGridRowCamera = new RowDefinition();
            gridCamera = new Grid();
            scannerControl = new CameraPreview();
            lblStatus = new Label();
            ScanCount4EA = new Label();
            collection = new CollectionView();
            BarcodeScanButton = new Button();

            INameScope nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("LineItemListView", this);
            if (StyleId == null)
                StyleId = "LineItemListView";
            nameScope.RegisterName("vm", vm);
            nameScope.RegisterName("mainGrid", mainGrid);
            if (mainGrid.StyleId == null)
                mainGrid.StyleId = "mainGrid";
            nameScope.RegisterName("MainGridRowCamera", MainGridRowCamera);
            nameScope.RegisterName("gridCamera", gridCamera);
            if (gridCamera.StyleId == null)
                gridCamera.StyleId = "gridCamera";
            nameScope.RegisterName("scannerControl", scannerControl);
            if (scannerControl.StyleId == null)
                scannerControl.StyleId = "scannerControl";
            nameScope.RegisterName("lblStatus", lblStatus);
            if (lblStatus.StyleId == null)
                lblStatus.StyleId = "lblStatus";
            nameScope.RegisterName("ScanCount4EA", ScanCount4EA);
            if (ScanCount4EA.StyleId == null)
                ScanCount4EA.StyleId = "ScanCount4EA";
            nameScope.RegisterName("collection", collection);
            if (collection.StyleId == null)
                collection.StyleId = "collection";
            nameScope.RegisterName("BarcodeScanButton", BarcodeScanButton);
            if (BarcodeScanButton.StyleId == null)
                BarcodeScanButton.StyleId = "BarcodeScanButton";

            LineItemListView = this;

            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            SetBinding(TitleProperty, new Binding("PageTitle"));
            BindingContext = vm;

            // Selected rows are highlighted through the grid's visual states
            var selectedState = new VisualState { Name = "Selected" };
            selectedState.Setters.Add(new Setter { Property = BackgroundColorProperty, Value = Color.LightSkyBlue });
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

            var sendItem = new ToolbarItem
            {
                Order = ToolbarItemOrder.Primary,
                Priority = 0,
                IconImageSource = (ImageSource)new ImageResourceExtension { Source = "BarcodeScanner.Images.send64.png" }.ProvideValue(null)
            };
            sendItem.SetBinding(MenuItem.CommandProperty, new Binding("SendToPCCommand"));
            ToolbarItems.Add(sendItem);

            var importItem = new ToolbarItem
            {
                Order = ToolbarItemOrder.Primary,
                Priority = 1,
                IconImageSource = (ImageSource)new ImageResourceExtension { Source = "BarcodeScanner.Images.import64.png" }.ProvideValue(null)
            };
            importItem.SetBinding(MenuItem.CommandProperty, new Binding("ImportToExcelCommand"));
            ToolbarItems.Add(importItem);

            var exportItem = new ToolbarItem
            {
                Order = ToolbarItemOrder.Primary,
                Priority = 2,
                IconImageSource = (ImageSource)new ImageResourceExtension { Source = "BarcodeScanner.Images.export64.png" }.ProvideValue(null)
            };
            exportItem.SetBinding(MenuItem.CommandProperty, new Binding("ExportToExcelCommand"));
            ToolbarItems.Add(exportItem);

            var deleteItem = new ToolbarItem
            {
                Order = ToolbarItemOrder.Primary,
                Priority = 3,
                IconImageSource = (ImageSource)new ImageResourceExtension { Source = "BarcodeScanner.Images.trash64.png" }.ProvideValue(null)
            };
            deleteItem.SetBinding(MenuItem.CommandProperty, new Binding("LineItemDeleteCommand"));
            ToolbarItems.Add(deleteItem);

            mainGrid.HorizontalOptions = LayoutOptions.FillAndExpand;
            mainGrid.VerticalOptions = LayoutOptions.FillAndExpand;
            mainGrid.RowSpacing = 0;
            mainGrid.ColumnSpacing = 0;
            mainGrid.Padding = new Thickness(0, 0, 0, 0);
            mainGrid.Margin = new Thickness(0, 0, 0, 0);
            MainGridRowCamera.SetBinding(RowDefinition.HeightProperty, new Binding("MainGridRowHeightForCamera"));
            mainGrid.RowDefinitions.Add(MainGridRowCamera);
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Camera area
            Grid.SetRow(gridCamera, 0);
            scannerControl.SetBinding(CameraPreview.BarcodeDetectedCommandProperty, new Binding("BarcodeDetectedCommand"));
            scannerControl.SetBinding(CameraPreview.ScannerStatusChangedCommandProperty, new Binding("ScannerStatusChangedCommand"));
            gridCamera.Children.Add(scannerControl);

            lblStatus.SetBinding(IsVisibleProperty, new Binding("IsAbleCamera"));
            lblStatus.SetBinding(Label.TextProperty, new Binding("ScannerStatus"));
            lblStatus.TextColor = Color.White;
            lblStatus.FontSize = 11;
            lblStatus.VerticalOptions = LayoutOptions.Start;
            lblStatus.HorizontalOptions = LayoutOptions.End;
            lblStatus.HorizontalTextAlignment = TextAlignment.Center;
            lblStatus.SetBinding(BackgroundColorProperty, new Binding("ScannerStatusColor"));
            lblStatus.Margin = new Thickness(0, 5, 5, 0);
            gridCamera.Children.Add(lblStatus);

            ScanCount4EA.SetBinding(Label.TextProperty, new Binding("ScanCount4EA"));
            ScanCount4EA.TextColor = Color.Yellow;
            ScanCount4EA.FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Label));
            ScanCount4EA.VerticalOptions = LayoutOptions.StartAndExpand;
            ScanCount4EA.HorizontalOptions = LayoutOptions.CenterAndExpand;
            ScanCount4EA.HorizontalTextAlignment = TextAlignment.Center;
            ScanCount4EA.VerticalTextAlignment = TextAlignment.Start;
            ScanCount4EA.Margin = new Thickness(0, 0, 0, 0);
            gridCamera.Children.Add(ScanCount4EA);
            mainGrid.Children.Add(gridCamera);

            // Scanned line items
            Grid.SetRow(collection, 1);
            collection.SelectionMode = SelectionMode.Single;
            collection.SetBinding(ItemsView.EmptyViewProperty,
                new Xamarin.CommunityToolkit.Extensions.TranslateExtension { Text = "BodyEmptyView" }.ProvideValue(null));
            collection.SetBinding(SelectableItemsView.SelectedItemProperty, new Binding("SelectedItem", BindingMode.TwoWay));
            collection.SetBinding(ItemsView.ItemsSourceProperty, new Binding("SearchResult", BindingMode.TwoWay));
            var itemTemplate = new DataTemplate();
            var templateLoader = new LineItemTemplate
            {
                root = this
            };
            ((IDataTemplate)itemTemplate).LoadTemplate = templateLoader.LoadDataTemplate;
            collection.ItemTemplate = itemTemplate;
            mainGrid.Children.Add(collection);

            // Button bar
            var buttonGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                RowSpacing = 0,
                ColumnSpacing = 10,
                Padding = new Thickness(5, 0, 10, 0),
                Margin = new Thickness(0, 0, 0, 0)
            };
            Grid.SetRow(buttonGrid, 2);
            var buttonRow = new RowDefinition();
            buttonRow.SetBinding(RowDefinition.HeightProperty, new Binding("BarcodeScanButtonHeight"));
            buttonGrid.RowDefinitions.Add(buttonRow);
            buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
            buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80) });

            var sortButton = new Button
            {
                Text = "Sort",
                TextTransform = TextTransform.None,
                CornerRadius = 5
            };
            Grid.SetColumn(sortButton, 0);
            sortButton.SetBinding(Button.CommandProperty, new Binding("ScanListSortCommand"));
            buttonGrid.Children.Add(sortButton);

            Grid.SetColumn(BarcodeScanButton, 1);
            BarcodeScanButton.SetBinding(Button.TextProperty, new Binding("ScanButtonName"));
            BarcodeScanButton.TextTransform = TextTransform.None;
            BarcodeScanButton.CornerRadius = 5;
            BarcodeScanButton.Clicked += BarcodeScanButton_Clicked;
            buttonGrid.Children.Add(BarcodeScanButton);

            var inputButton = new Button
            {
                CornerRadius = 5,
                Text = "Input",
                TextTransform = TextTransform.None,
                BorderWidth = 1
            };
            Grid.SetColumn(inputButton, 2);
            inputButton.SetBinding(Button.CommandProperty, new Binding("BarcodeManualInputCommand"));
            buttonGrid.Children.Add(inputButton);
            mainGrid.Children.Add(buttonGrid);

            var busyIndicator = new ActivityIndicator
            {
                Color = Color.Red,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetRow(busyIndicator, 1);
            busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsBusy"));
            busyIndicator.SetBinding(IsVisibleProperty, new Binding("IsBusy"));
            mainGrid.Children.Add(busyIndicator);

            Content = mainGrid;
        }
    }
}
