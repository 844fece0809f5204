/*
 * A Xamarin.Forms page that shows the products of one pricelist navigation node below a custom top
 * bar. The constructor stores the node and sets bFirstTime, so the first OnAppearing calls
 * ShowProducts; that call swaps in a fresh ListView filled by GetListItemsAsync from App.Database.
 * ShowNavigationAttributeAsync instead builds a ScrollView holding the node's before/after texts
 * and special-page web views, downloading missing files when the app is online. ShowProductList
 * re-targets the page at another node and reloads it. Selecting a product row pushes
 * PricelistProductPage, and the toolbar's SHOW_HIDE_MASTER button toggles the master panel of
 * Servant.oNavigationPage.
 */
using System;
using PricelistMobile.Sources;
using PricelistMobile.Sources.Data;
using PricelistMobile.Sources.Model;
using PricelistMobile.Sources.UserInterface;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PricelistMobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PricelistProductListPage : ContentPage
    {
        /// <summary>
        /// Custom top bar added as the first child of oBody, so list and attribute views are always
        /// appended beneath it.
        /// </summary>
        UITopBarProductList oUITopBarProductList;

        /// <summary>
        /// Node whose products and attributes are shown; replaced by ShowProductList and
        /// ShowNavigationAttributeAsync, and passed on to PricelistProductPage.
        /// </summary>
        PricelistNavigationData oPricelistNavigationData;
        /// <summary>
        /// Attribute data last loaded by ShowNavigationAttributeAsync; the before/after page button
        /// handlers read their file names from it, so they need that method to have run first.
        /// </summary>
        PricelistNavigationAttributeData oPricelistNavigationAttributeData;

        /// <summary>
        /// Set by the constructor and ShowProductList, cleared by OnAppearing, so the list loads
        /// once per node rather than on every return to the page.
        /// </summary>
        bool bFirstTime;

        /// <summary>
        /// Recreated by each ShowProducts call, which first removes the previous instance from
        /// oBody.
        /// </summary>
        ListView livProducts;
        /// <summary>
        /// Holds the attribute view built by ShowNavigationAttributeAsync; removed from oBody
        /// before a new one is built or the product list is shown.
        /// </summary>
        ScrollView oScrollView;
        StackLayout stlNavigationAttributeContainer;

        /// <summary>
        /// The six before/after controls below are recreated by CreatePhoneNavigationAttribute or
        /// CreateTabletNavigationAttribute on every ShowNavigationAttributeAsync call.
        /// </summary>
        ContentView oNavigationAttributeBeforeDescriptionContainer;
        Label lblNavigationAttributeBeforeDescription;
        CustomWebView oCustomBeforeWebView;

        ContentView oNavigationAttributeAfterDescriptionContainer;
        Label lblNavigationAttributeAfterDescription;
        CustomWebView oCustomAfterWebView;

        public PricelistProductListPage(PricelistNavigationData _oPricelistNavigationData)
        {
            // The node is stored before InitializeView runs and before the first OnAppearing,
            // because ShowProducts returns false without it.
            oPricelistNavigationData = _oPricelistNavigationData;
            bFirstTime = true;
            // InitializeComponent runs before InitializeView, which populates oBody.
            InitializeComponent();
            InitializeView();
        }

        private void InitializeView()
        {
            // The system navigation bar is hidden because UITopBarProductList takes its place.
            NavigationPage.SetHasNavigationBar(this, false);

            oUITopBarProductList = new UITopBarProductList();
            // The title comes from the globally current pricelist, not from this node; a null
            // description shows an empty title.
            oUITopBarProductList.SetTitle(Servant.oCurrentPricelistData.sDescription ?? "");
            oUITopBarProductList.SetLogo();
            // Toolbar taps come back through this delegate into OnToolBarClicked.
            oUITopBarProductList.oMethodDelegate = new Servant.DelegateMethodToolBarApplicationItemTapped(OnToolBarClicked);

            oBody.Spacing = 0;
            oBody.BackgroundColor = Color.Transparent;
            oBody.Children.Add(oUITopBarProductList);
            // Design mode colours the body green so its bounds are visible.
            if (Servant.DESIGN_MODE)
                oBody.BackgroundColor = Color.Green;

            LocalizeInterface();
        }

        public async void OnProductSelection(Object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing SelectedItem at the end of this handler raises ItemSelected again with a
            // null item; this guard ends that second call.
            if (e.SelectedItem == null)
                return;

            PricelistProductListModel oListViewItem = (PricelistProductListModel)e.SelectedItem;
            // Rows built from before/after text carry no product data, so tapping them does not
            // navigate but still clears the selection.
            if (oListViewItem.oPricelistProductData != null)
                await this.Navigation.PushAsync(new PricelistProductPage(oPricelistNavigationData, oListViewItem.oPricelistProductData));

            ((ListView)sender).SelectedItem = null;
        }

        /// <summary>
        /// Returns false only when no node is set; otherwise rebuilds the list and returns true
        /// once its items are loaded.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> ShowProducts()
        {
            if (oPricelistNavigationData == null)
                return false;

            // Any attribute ScrollView and any earlier list are removed so that oBody holds only
            // the top bar and the new list.
            if (oScrollView != null)
                oBody.Children.Remove(oScrollView);

            if (livProducts != null)
                oBody.Children.Remove(livProducts);

            // Rows are recycled and all share one fixed RowHeight, because HasUnevenRows is false;
            // the template selector picks each row's layout.
            livProducts = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                HasUnevenRows = false,
            ItemTemplate = new ProductListDataTemplateSelector(),
                SeparatorVisibility = SeparatorVisibility.None,
            };

            livProducts.ItemSelected += OnProductSelection;

            livProducts.BackgroundColor = Color.White;
            // Every idiom other than phone, such as tablet or desktop, uses the larger row-height
            // constant; Servant.CalculateForDevice scales it and the result is truncated to int.
            if (Device.Idiom != TargetIdiom.Phone)
                livProducts.RowHeight = (int)Servant.CalculateForDevice(Servant.LISTVIEW_PRODUCT_ROW_HEIGTH);
            else
                livProducts.RowHeight = (int)Servant.CalculateForDevice(Servant.LISTVIEW_PRODUCT_ROW_HEIGTH_PHONE);

            // The list is added to the page before its items are awaited, so it appears empty
            // while the database query runs.
            oBody.Children.Add(livProducts);
            livProducts.ItemsSource = await GetListItemsAsync();

            return true;
        }

        /// <summary>
        /// Builds the rows in display order: an optional leading text row, one row per product,
        /// then an optional trailing text row. For example, a before text, three products and an
        /// empty after text give four rows: the text row first, then the three products. It reads
        /// oPricelistNavigationData without a null check; ShowProducts checks it before calling.
        /// </summary>
        public async System.Threading.Tasks.Task<System.Collections.Generic.List<PricelistProductListModel>> GetListItemsAsync()
        {
            System.Collections.Generic.List<PricelistProductListModel> _lstProductlistModel = new System.Collections.Generic.List<PricelistProductListModel>();
            System.Collections.Generic.List<PricelistProductData> _lstProductData = await App.Database.GetProducts(oPricelistNavigationData);

            // Attribute data may be null for a node; then only product rows are returned.
            PricelistNavigationAttributeData oNavigationAttributeData = await App.Database.GetNavigationAttributeData(oPricelistNavigationData.iPriceListId, oPricelistNavigationData.iNavigationCode);

            PricelistProductListModel oPricelistProductListModel;

            if (oNavigationAttributeData != null && oNavigationAttributeData.sBeforeText != null && string.IsNullOrEmpty(oNavigationAttributeData.sBeforeText) == false)
            {
                oPricelistProductListModel = new PricelistProductListModel();

                oPricelistProductListModel.sBeforeText = oNavigationAttributeData.sBeforeText;
                _lstProductlistModel.Add(oPricelistProductListModel);
            }

            foreach (PricelistProductData DataProduct in _lstProductData)
            {
                oPricelistProductListModel = new PricelistProductListModel();
                oPricelistProductListModel.oPricelistProductData = DataProduct;
                _lstProductlistModel.Add(oPricelistProductListModel);
            }

            // A non-empty after text becomes one extra row after all the products.
            if (oNavigationAttributeData != null && oNavigationAttributeData.sAfterText != null && string.IsNullOrEmpty(oNavigationAttributeData.sAfterText) == false)
            {
                oPricelistProductListModel = new PricelistProductListModel();

                oPricelistProductListModel.sBeforeText = oNavigationAttributeData.sAfterText;
                _lstProductlistModel.Add(oPricelistProductListModel);
            }

            return _lstProductlistModel;
        }

        /// <summary>
        /// Removes only the list; any attribute ScrollView stays in oBody.
        /// </summary>
        public void HideProductList()
        {
            if (livProducts != null)
                oBody.Children.Remove(livProducts);
        }
        
        public void OnToolBarClicked(string _sButtonId)
        {
            // Taps that Servant.UserDoubleTap flags are ignored outright, and the shared flag is
            // then left as it is.
            if (Servant.UserDoubleTap())
                return;

            // Any button id other than SHOW_HIDE_MASTER does nothing here except clear the flag
            // below.
            if (_sButtonId == "SHOW_HIDE_MASTER")
            {
                // Toggles the master panel of the app-wide navigation page.
                if (Servant.oNavigationPage.IsPresented)
                    Servant.oNavigationPage.IsPresented = false;
                else
                    Servant.oNavigationPage.IsPresented = true;
            }

            // Reached on every tap that passes the double-tap check, so the shared
            // Servant.bAlreadyTapped flag is cleared each time.
            Servant.bAlreadyTapped = false;
        }

        /// <summary>
        /// Resets bFirstTime and calls OnAppearing directly so that ShowProducts rebuilds the list
        /// for the new node. OnAppearing is async void, so this returns before loading finishes.
        /// </summary>
        public void ShowProductList(PricelistNavigationData _oPricelistNavigationData)
        {
            oPricelistNavigationData = _oPricelistNavigationData;
            bFirstTime = true;
            OnAppearing();
        }
        
        /// <summary>
        /// Loads the node's attribute data and lays out, top to bottom: the before text, the before
        /// web view, a divider, the after text and the after web view, each shown only when its
        /// value is non-empty. The product list is not removed here. When no attribute data exists,
        /// the old ScrollView is still removed but no new one is added.
        /// </summary>
        public async System.Threading.Tasks.Task ShowNavigationAttributeAsync(PricelistNavigationData _oPricelistNavigationData)
        {
            if (oScrollView != null)
                oBody.Children.Remove(oScrollView);

            oScrollView = new ScrollView();

            stlNavigationAttributeContainer = new StackLayout();
            stlNavigationAttributeContainer.Padding = new Thickness(20, 10, 20, 0);

            // The page's node is switched as well, so a later ShowProducts lists this node's
            // products.
            oPricelistNavigationData = _oPricelistNavigationData;

            oPricelistNavigationAttributeData = await App.Database.GetNavigationAttributeData(_oPricelistNavigationData.iPriceListId, _oPricelistNavigationData.iNavigationCode);

            if (oPricelistNavigationAttributeData != null)
            {
                // The controls must be created before the fields below are used; phone and
                // non-phone builds differ only in layout and colours.
                if (Device.Idiom != TargetIdiom.Phone)
                    CreateTabletNavigationAttribute();
                else
                    CreatePhoneNavigationAttribute();

                // Design mode colours only the before-side controls and the container.
                if (Servant.DESIGN_MODE)
                {
                    lblNavigationAttributeBeforeDescription.BackgroundColor = Color.Pink;
                    stlNavigationAttributeContainer.BackgroundColor = Color.Bisque;
                    oCustomBeforeWebView.BackgroundColor = Color.DimGray;
                }

                if (string.IsNullOrEmpty(oPricelistNavigationAttributeData.sBeforeText) == false)
                {
                    lblNavigationAttributeBeforeDescription.FormattedText = Servant.GetFormattedText(oPricelistNavigationAttributeData.sBeforeText);
                    stlNavigationAttributeContainer.Children.Add(oNavigationAttributeBeforeDescriptionContainer);
                }

                if (string.IsNullOrEmpty(oPricelistNavigationAttributeData.sBeforeSpecialPageFileName) == false)
                {
                    oCustomBeforeWebView.IsVisible = true;

                    if (string.IsNullOrEmpty(oPricelistNavigationAttributeData.sBeforeSpecialPageFileName) == false)
                    {
                        // The path is composed in the PDF folder; while offline a missing file is
                        // not fetched and the composed path is used as is.
                        string sTemp = Servant.ComposeFileName(Servant.PDF_FOLDER_NAME, oPricelistNavigationAttributeData.sBeforeSpecialPageFileName);

						// Download happens only when online and the file is not yet present, and
						// the path is then composed again for the downloaded file.
						if (Servant.APP_ONLINE && Servant.FileExist(Servant.PDF_FOLDER_NAME, sTemp) == false)
                        {
                            ServiceManager oServiceManager = new ServiceManager();
                            await oServiceManager.DownloadSpecialPages(Servant.PDF_FOLDER_NAME, oPricelistNavigationAttributeData.sBeforeSpecialPageFileName);
                            sTemp = Servant.ComposeFileName(Servant.PDF_FOLDER_NAME, oPricelistNavigationAttributeData.sBeforeSpecialPageFileName);
                        }

						// Spaces in the final path become underscores before it is used as the web
						// view Uri, e.g. "a b" becomes "a_b".
						sTemp = sTemp.Replace(" ", "_");
                        oCustomBeforeWebView.Uri = sTemp;

                        // Each special-page web view is sized to the screen height minus 20, so
                        // the ScrollView scrolls past it to the rest of the content.
                        oCustomBeforeWebView.HeightRequest = App.dScreenHeight - 20;
                        oCustomBeforeWebView.BackgroundColor = Color.White;

                        stlNavigationAttributeContainer.Children.Add(oCustomBeforeWebView);
                    }
                }
                else
                {
                    oCustomBeforeWebView.IsVisible = false;
                }

                // Divider
                Label Hline = new Label();
                // The divider is added whether or not any before or after content exists.
                Hline.HorizontalOptions = LayoutOptions.FillAndExpand;
                Hline.VerticalOptions = LayoutOptions.FillAndExpand;
                Hline.HeightRequest = 2;
                Hline.BackgroundColor = SytavioColor.TOP_BAR_COLOR;

                // The wrapper adds 10 units of padding on every side around the 2-unit-high line.
                ContentView cvHline = new ContentView();
                cvHline.Padding = 10;
                cvHline.Content = Hline;
                stlNavigationAttributeContainer.Children.Add(cvHline);

                if (string.IsNullOrEmpty(oPricelistNavigationAttributeData.sAfterText) == false)
                {
                    lblNavigationAttributeAfterDescription.FormattedText = Servant.GetFormattedText(oPricelistNavigationAttributeData.sAfterText);
                    stlNavigationAttributeContainer.Children.Add(oNavigationAttributeAfterDescriptionContainer);
                }

                if (string.IsNullOrEmpty(oPricelistNavigationAttributeData.sAfterScecialPageFileName) == false)
                {
                    oCustomAfterWebView.IsVisible = true;

                    if (string.IsNullOrEmpty(oPricelistNavigationAttributeData.sAfterScecialPageFileName) == false)
                    {
                        // Mirrors the before-page handling: compose the path, download it if
                        // online and missing, swap spaces for underscores, then size the web view
                        // and add it.
                        var sTemp = Servant.ComposeFileName(Servant.PDF_FOLDER_NAME, oPricelistNavigationAttributeData.sAfterScecialPageFileName);
                        if (Servant.APP_ONLINE && Servant.FileExist(Servant.PDF_FOLDER_NAME, sTemp) == false)
                        {
                            ServiceManager oServiceManager = new ServiceManager();
                            await oServiceManager.DownloadSpecialPages(Servant.PDF_FOLDER_NAME, oPricelistNavigationAttributeData.sAfterScecialPageFileName);
                            sTemp = Servant.ComposeFileName(Servant.PDF_FOLDER_NAME, oPricelistNavigationAttributeData.sAfterScecialPageFileName);
                        }

                        sTemp = sTemp.Replace(" ", "_");
                        oCustomAfterWebView.Uri = sTemp;

                        oCustomAfterWebView.HeightRequest = App.dScreenHeight - 20;
                        oCustomAfterWebView.BackgroundColor = Color.White;

                        stlNavigationAttributeContainer.Children.Add(oCustomAfterWebView);
                    }
                }
                else
                {
                    oCustomAfterWebView.IsVisible = false;
                }

                oScrollView.Content = stlNavigationAttributeContainer;

                oBody.Children.Add(oScrollView);
            }
        }

        /// <summary>
        /// Phone layout: text is centred inside its label, and the before container and the after
        /// label use a light grey background. The container uses StartAndExpand vertically.
        /// </summary>
        private void CreatePhoneNavigationAttribute()
        {
            stlNavigationAttributeContainer.HorizontalOptions = LayoutOptions.FillAndExpand;
            stlNavigationAttributeContainer.VerticalOptions = LayoutOptions.StartAndExpand;

            // BEFORE PAGE

            oNavigationAttributeBeforeDescriptionContainer = new ContentView();
            oNavigationAttributeBeforeDescriptionContainer.Padding = 20;
            oNavigationAttributeBeforeDescriptionContainer.BackgroundColor = Color.FromHex("eeeeee");

            lblNavigationAttributeBeforeDescription = new Label();
            lblNavigationAttributeBeforeDescription.HorizontalOptions = LayoutOptions.CenterAndExpand;
            lblNavigationAttributeBeforeDescription.VerticalOptions = LayoutOptions.CenterAndExpand;
            lblNavigationAttributeBeforeDescription.FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label));
            lblNavigationAttributeBeforeDescription.TextColor = SytavioColor.PRIMARY_TEXT_COLOR;
            lblNavigationAttributeBeforeDescription.FontFamily = Servant.GetFont("Regular");
            lblNavigationAttributeBeforeDescription.HorizontalTextAlignment = TextAlignment.Center;
            lblNavigationAttributeBeforeDescription.VerticalTextAlignment = TextAlignment.Center;
            oNavigationAttributeBeforeDescriptionContainer.Content = lblNavigationAttributeBeforeDescription;

            oCustomBeforeWebView = new CustomWebView();
            oCustomBeforeWebView.HorizontalOptions = LayoutOptions.FillAndExpand;
            oCustomBeforeWebView.VerticalOptions = LayoutOptions.FillAndExpand;

            // AFTER PAGE

            oNavigationAttributeAfterDescriptionContainer = new ContentView();
            oNavigationAttributeAfterDescriptionContainer.Padding = 20;

            lblNavigationAttributeAfterDescription = new Label();
            lblNavigationAttributeAfterDescription.HorizontalOptions = LayoutOptions.CenterAndExpand;
            lblNavigationAttributeAfterDescription.VerticalOptions = LayoutOptions.CenterAndExpand;
            lblNavigationAttributeAfterDescription.FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label));
            lblNavigationAttributeAfterDescription.TextColor = SytavioColor.PRIMARY_TEXT_COLOR;
            lblNavigationAttributeAfterDescription.FontFamily = Servant.GetFont("Regular");
            lblNavigationAttributeAfterDescription.HorizontalTextAlignment = TextAlignment.Center;
            lblNavigationAttributeAfterDescription.VerticalTextAlignment = TextAlignment.Center;
            lblNavigationAttributeAfterDescription.BackgroundColor = Color.FromHex("eeeeee");
            oNavigationAttributeAfterDescriptionContainer.Content = lblNavigationAttributeAfterDescription;

            oCustomAfterWebView = new CustomWebView();
            oCustomAfterWebView.HorizontalOptions = LayoutOptions.FillAndExpand;
            oCustomAfterWebView.VerticalOptions = LayoutOptions.FillAndExpand;
        }

        /// <summary>
        /// Tablet layout: same control structure as the phone version but with default text
        /// alignment, no grey backgrounds, and the container pinned to the top with Start.
        /// </summary>
        private void CreateTabletNavigationAttribute()
        {
            stlNavigationAttributeContainer.HorizontalOptions = LayoutOptions.FillAndExpand;
            stlNavigationAttributeContainer.VerticalOptions = LayoutOptions.Start;

            oNavigationAttributeBeforeDescriptionContainer = new ContentView();
            oNavigationAttributeBeforeDescriptionContainer.Padding = 20;

            lblNavigationAttributeBeforeDescription = new Label();
            lblNavigationAttributeBeforeDescription.HorizontalOptions = LayoutOptions.CenterAndExpand;
            lblNavigationAttributeBeforeDescription.VerticalOptions = LayoutOptions.CenterAndExpand;
            lblNavigationAttributeBeforeDescription.FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label));
            lblNavigationAttributeBeforeDescription.TextColor = SytavioColor.PRIMARY_TEXT_COLOR;
            lblNavigationAttributeBeforeDescription.FontFamily = Servant.GetFont("Regular");
            oNavigationAttributeBeforeDescriptionContainer.Content = lblNavigationAttributeBeforeDescription;

            oCustomBeforeWebView = new CustomWebView();
            oCustomBeforeWebView.HorizontalOptions = LayoutOptions.FillAndExpand;
            oCustomBeforeWebView.VerticalOptions = LayoutOptions.FillAndExpand;


            oNavigationAttributeAfterDescriptionContainer = new ContentView();
            oNavigationAttributeAfterDescriptionContainer.Padding = 20;

            lblNavigationAttributeAfterDescription = new Label();
            lblNavigationAttributeAfterDescription.HorizontalOptions = LayoutOptions.CenterAndExpand;
            lblNavigationAttributeAfterDescription.VerticalOptions = LayoutOptions.CenterAndExpand;
            lblNavigationAttributeAfterDescription.FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label));
            lblNavigationAttributeAfterDescription.TextColor = SytavioColor.PRIMARY_TEXT_COLOR;
            lblNavigationAttributeAfterDescription.FontFamily = Servant.GetFont("Regular");
            oNavigationAttributeAfterDescriptionContainer.Content = lblNavigationAttributeAfterDescription;

            oCustomAfterWebView = new CustomWebView();
            oCustomAfterWebView.HorizontalOptions = LayoutOptions.FillAndExpand;
            oCustomAfterWebView.VerticalOptions = LayoutOptions.FillAndExpand;
        }

        /// <summary>
        /// Opens the after special page in a WebViewPage using the bare stored file name, not the
        /// composed folder path.
        /// </summary>
        async private void BtnNavigationAttributeAfterPage_Clicked(object sender, System.EventArgs e)
        {
            PricelistDocumentData oPricelistDocumentData = new PricelistDocumentData();
            oPricelistDocumentData.sFilePath = oPricelistNavigationAttributeData.sAfterScecialPageFileName;
            await this.Navigation.PushAsync(new WebViewPage(oPricelistDocumentData));
        }

        /// <summary>
        /// Opens the before special page the same way; both handlers depend on
        /// oPricelistNavigationAttributeData being loaded.
        /// </summary>
        async private void BtnNavigationAttributeBeforePage_Clicked(object sender, System.EventArgs e)
        {
            PricelistDocumentData oPricelistDocumentData = new PricelistDocumentData();
            oPricelistDocumentData.sFilePath = oPricelistNavigationAttributeData.sBeforeSpecialPageFileName;
            await this.Navigation.PushAsync(new WebViewPage(oPricelistDocumentData));
        }
        
        public void ChangeBackground(PricelistNavigationData _oPricelistNavigationData)
        {
        }

        public void SetDefaultBackground()
        {
        }
        
        async protected override void OnAppearing()
        {
            base.OnAppearing();
            // Registered as the current page on every appearance, even when nothing is reloaded.
            Servant.oCurrentPage = this;

            // Returning from a product page does not reload, so the existing list and its contents
            // are kept.
            if (bFirstTime)
                await ShowProducts();

            // The flag is cleared only after the awaited load finishes.
            bFirstTime = false;
        }

        private void LocalizeInterface()
        {
        }

        #region UI_Events
        private void ContentPage_SizeChanged(object sender, EventArgs e)
        {
        }
        #endregion
    }
}
