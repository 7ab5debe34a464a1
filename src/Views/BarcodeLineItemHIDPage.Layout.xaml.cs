/*
 * Builds the barcode line-item page in code. It binds the page to a new view model, adds toolbar
 * commands and a selectable item list, and provides per-platform product entry with a keyboard
 * toggle and busy indicator.
 */
namespace BarcodeScanner.Views
{
    using BarcodeScanner.Controls;
    using BarcodeScanner.ViewModels;
    using Syncfusion.XForms.TextInputLayout;
    using Xamarin.CommunityToolkit.Extensions;
    using Xamarin.Forms;
    using Xamarin.Forms.Internals;
    using Xamarin.Forms.Xaml;
    using Xamarin.KeyboardHelper;

    /// <summary>
    /// バーコードラインアイテムページ
    /// </summary>
    public partial class BarcodeLineItemHIDPage : ContentPage
    {
        private BarcodeLineItemHIDPage LineItemListView;
        private BarcodeLineItemHIDViewModel vm;
        private Grid mainGrid;
        private CollectionView collection;
        /// <summary>
        /// Only one of these two entries is visible, chosen by Device.RuntimePlatform. Both bind to
        /// NewProduct.
        /// </summary>
        private Entry txtNewProductIOS;
        private ExtendedEntryBarcodeScan txtNewProductAndroid;

        private void InitializeComponent()
        {
            INameScope nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("LineItemListView", this);
            if (StyleId == null)
                StyleId = "LineItemListView";

            LineItemListView = this;
            vm = new BarcodeLineItemHIDViewModel();

            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            this.SetBinding(TitleProperty, "PageTitle");
            BindingContext = vm;

            // 選択行の表示スタイル
            var normalState = new VisualState { Name = "Normal" };
            var selectedState = new VisualState { Name = "Selected" };
            selectedState.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.LightSkyBlue });
            var commonStates = new VisualStateGroup { Name = "CommonStates" };
            commonStates.States.Add(normalState);
            commonStates.States.Add(selectedState);
            var visualStateGroups = new VisualStateGroupList();
            visualStateGroups.Add(commonStates);
            var gridStyle = new Style(typeof(Grid));
            gridStyle.Setters.Add(new Setter { Property = VisualStateManager.VisualStateGroupsProperty, Value = visualStateGroups });
            Resources.Add(gridStyle);

            // ツールバー
            var sendItem = new ToolbarItem { Order = ToolbarItemOrder.Primary, Priority = 0 };
            sendItem.IconImageSource = (ImageSource)new ImageResourceExtension { Source = "BarcodeScanner.Images.send64.png" }.ProvideValue(null);
            sendItem.SetBinding(MenuItem.CommandProperty, "SendToPCCommand");
            ToolbarItems.Add(sendItem);

            var importItem = new ToolbarItem { Order = ToolbarItemOrder.Primary, Priority = 1 };
            importItem.IconImageSource = (ImageSource)new ImageResourceExtension { Source = "BarcodeScanner.Images.import64.png" }.ProvideValue(null);
            importItem.SetBinding(MenuItem.CommandProperty, "ImportToExcelCommand");
            ToolbarItems.Add(importItem);

            var exportItem = new ToolbarItem { Order = ToolbarItemOrder.Primary, Priority = 2 };
            exportItem.IconImageSource = (ImageSource)new ImageResourceExtension { Source = "BarcodeScanner.Images.export64.png" }.ProvideValue(null);
            exportItem.SetBinding(MenuItem.CommandProperty, "ExportToExcelCommand");
            ToolbarItems.Add(exportItem);

            var deleteItem = new ToolbarItem { Order = ToolbarItemOrder.Primary, Priority = 3 };
            deleteItem.IconImageSource = (ImageSource)new ImageResourceExtension { Source = "BarcodeScanner.Images.trash64.png" }.ProvideValue(null);
            deleteItem.SetBinding(MenuItem.CommandProperty, "LineItemDeleteCommand");
            ToolbarItems.Add(deleteItem);

            // メイングリッド
            mainGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0,
                ColumnSpacing = 0,
                Padding = new Thickness(0),
                Margin = new Thickness(0),
            };
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // ラインアイテム一覧
            collection = new CollectionView { SelectionMode = SelectionMode.Single };
            Grid.SetRow(collection, 0);
            collection.SetBinding(ItemsView.EmptyViewProperty, new TranslateExtension { Text = "BodyEmptyView" }.ProvideValue(null));
            collection.SetBinding(SelectableItemsView.SelectedItemProperty, new Binding("SelectedItem", BindingMode.TwoWay));
            collection.SetBinding(ItemsView.ItemsSourceProperty, new Binding("SearchResult", BindingMode.TwoWay));
            LineItemTemplate itemTemplateLoader = null;
            var itemTemplate = new DataTemplate(() => itemTemplateLoader.LoadDataTemplate());
            itemTemplateLoader = new LineItemTemplate
            {
                root = this,
            };
            collection.ItemTemplate = itemTemplate;
            mainGrid.Children.Add(collection);

            // 入力エリア
            var inputGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                RowSpacing = 0,
                ColumnSpacing = 10,
                Padding = new Thickness(0),
                Margin = new Thickness(0),
            };
            Grid.SetRow(inputGrid, 1);
            inputGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            inputGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
            inputGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            inputGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(70) });

            var sortButton = new Button
            {
                Text = "Sort",
                TextTransform = TextTransform.None,
                CornerRadius = 5,
            };
            Grid.SetColumn(sortButton, 0);
            sortButton.SetBinding(Button.CommandProperty, "ScanListSortCommand");
            inputGrid.Children.Add(sortButton);

            // iOS用入力欄
            var iosInputStack = new StackLayout { IsVisible = Device.RuntimePlatform == Device.iOS };
            Grid.SetColumn(iosInputStack, 1);
            var iosInputLayout = new SfTextInputLayout { ContainerType = ContainerType.Filled };
            iosInputLayout.SetBinding(SfTextInputLayout.HintProperty, new TranslateExtension { Text = "NewLineInput" }.ProvideValue(null));
            txtNewProductIOS = new Entry
            {
                IsSpellCheckEnabled = false,
                IsTextPredictionEnabled = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                ClearButtonVisibility = ClearButtonVisibility.WhileEditing,
                ReturnType = ReturnType.Done,
            };
            txtNewProductIOS.SetBinding(Entry.TextProperty, "NewProduct");
            txtNewProductIOS.SetBinding(VisualElement.IsEnabledProperty, "IsControlEnable");
            txtNewProductIOS.SetBinding(KeyboardEffect.EnableKeyboardProperty, "IsEnableKeyboard");
            txtNewProductIOS.SetValue(KeyboardEffect.RequestFocusProperty, true);
            txtNewProductIOS.SetBinding(Entry.ReturnCommandProperty, "NewProductCompletedCommand");
            txtNewProductIOS.ReturnCommandParameter = txtNewProductIOS;
            txtNewProductIOS.Effects.Add(new KeyboardEnableEffect());
            iosInputLayout.InputView = txtNewProductIOS;
            iosInputStack.Children.Add(iosInputLayout);
            inputGrid.Children.Add(iosInputStack);

            // Android用入力欄
            var androidInputStack = new StackLayout { IsVisible = Device.RuntimePlatform == Device.Android };
            Grid.SetColumn(androidInputStack, 1);
            var androidInputLayout = new SfTextInputLayout { ContainerType = ContainerType.Filled };
            androidInputLayout.SetBinding(SfTextInputLayout.HintProperty, new TranslateExtension { Text = "NewLineInput" }.ProvideValue(null));
            txtNewProductAndroid = new ExtendedEntryBarcodeScan
            {
                IsSpellCheckEnabled = false,
                IsTextPredictionEnabled = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                ClearButtonVisibility = ClearButtonVisibility.WhileEditing,
                ReturnType = ReturnType.Done,
            };
            txtNewProductAndroid.SetBinding(Entry.TextProperty, "NewProduct");
            txtNewProductAndroid.SetValue(ExtendedEntryBarcodeScan.ShowVirtualKeyboardOnFocusProperty, false);
            txtNewProductAndroid.SetBinding(VisualElement.IsEnabledProperty, "IsControlEnable");
            txtNewProductAndroid.SetBinding(Entry.ReturnCommandProperty, "NewProductCompletedCommand");
            txtNewProductAndroid.ReturnCommandParameter = txtNewProductAndroid;
            txtNewProductAndroid.Focused += txtNewProductAndroid_Focused;
            androidInputLayout.InputView = txtNewProductAndroid;
            androidInputStack.Children.Add(androidInputLayout);
            inputGrid.Children.Add(androidInputStack);

            // キーボード切替
            var keyboardImage = new Image
            {
                Aspect = Aspect.AspectFit,
                Margin = new Thickness(0),
            };
            Grid.SetColumn(keyboardImage, 2);
            keyboardImage.Source = (ImageSource)new ImageResourceExtension { Source = "BarcodeScanner.Images.keyboard64.png" }.ProvideValue(null);
            var keyboardTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            keyboardTap.Tapped += TapGestureRecognizer_Tapped;
            keyboardImage.GestureRecognizers.Add(keyboardTap);
            inputGrid.Children.Add(keyboardImage);

            mainGrid.Children.Add(inputGrid);

            // 処理中インジケーター
            var busyIndicator = new ActivityIndicator
            {
                Color = Color.Red,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
            };
            Grid.SetRow(busyIndicator, 1);
            busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");
            busyIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsBusy");
            mainGrid.Children.Add(busyIndicator);

            Content = mainGrid;
        }
    }
}
