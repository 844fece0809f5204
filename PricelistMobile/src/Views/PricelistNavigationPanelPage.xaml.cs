/*
 * Shows a pricelist's category hierarchy as a drill-down list, with a search box and a send-mail
 * button. Tapping a row either opens its products in the detail page or moves one level deeper,
 * loading that level's rows from App.Database. iCurrentLevel holds the depth, and
 * dicSelectedNavigation remembers the row picked to reach each level, so the top bar's BACK and
 * HOME buttons can rebuild earlier levels. The list is created in OnAppearing on the first
 * appearance only, and later rebuilt by CreateListView.
 */
using PricelistMobile.Sources;
using PricelistMobile.Sources.Data;
using PricelistMobile.Sources.UserInterface;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PricelistMobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PricelistNavigationPanelPage : ContentPage
    {
        /// <summary>
        /// Top bar whose button taps are routed to OnToolBarClicked.
        /// </summary>
        UITopBarPricelistNavigation oUITopBarPricelistNavigation;

        /// <summary>
        /// Replaced by a new instance on every CreateListView call, so handlers and layout position
        /// are set up again each time.
        /// </summary>
        ListView livNavigation;
        /// <summary>
        /// Holds the shared send-mail button. It is only added to the layout by CreateListView,
        /// which keeps it below the list.
        /// </summary>
        ContentView obtnSendMailContainer;

        /// <summary>
        /// Maps a level number to the row whose selection opened that level. Keys are added only
        /// after iCurrentLevel is incremented, so the shown code never stores key 1.
        /// </summary>
        Dictionary<int, PricelistNavigationData> dicSelectedNavigation;

        /// <summary>
        /// True until the first OnAppearing, so the list is built only once and returning from
        /// pushed pages keeps the current level.
        /// </summary>
        bool bFirstTime;
        /// <summary>
        /// Current depth in the hierarchy, starting at 1. GetLevel queries only levels 1 to 4.
        /// </summary>
        int iCurrentLevel;

        public PricelistNavigationPanelPage()
        {
            // Set before InitializeComponent and InitializeView, which read the current pricelist
            // data and the dictionary through Servant.
            Title = " ";
            bFirstTime = true;

            Servant.SetCurrencySymbol(Servant.oCurrentPricelistData.sCurSymbol);
            dicSelectedNavigation = new Dictionary<int, PricelistNavigationData>();

            InitializeComponent();
            InitializeView();
        }

        void InitializeView()
        {
            NavigationPage.SetHasNavigationBar(this, false);

            oUITopBarPricelistNavigation = new UITopBarPricelistNavigation(Servant.GetTranslation("Navigation"));
            oUITopBarPricelistNavigation.oMethodDelegate = OnToolBarClicked;

            oBody.Spacing = 0;
            oBody.BackgroundColor = Color.White;

            oBody.Children.Add(oUITopBarPricelistNavigation);

            StackLayout oSearch = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            StackLayout oStackSearch = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = SytavioColor.BACKGROUND_GRAY,
                Padding = 10
            };


            Entry _txbSearch = new Entry();
            _txbSearch.FontFamily = Servant.GetFont("Regular");
            _txbSearch.TextColor = SytavioColor.INPUT_TEXT_COLOR;
            _txbSearch.BackgroundColor = Color.White;
            _txbSearch.WidthRequest = 240;

            // Narrows the entry on 320-unit-wide screens so the search image still fits on the
            // same row.
            if (App.dScreenWidth == 320)
            {
                _txbSearch.WidthRequest = 180;
            }

            oStackSearch.Children.Add(_txbSearch);

            Image imgSearch = new Image();
            imgSearch.Source = ImageSource.FromResource("PricelistMobile.Images.Button.btnSearch.png", typeof(App));
            imgSearch.HeightRequest = Servant.CalculateForDevice(Servant.BUTTON_HEIGHT);
            imgSearch.WidthRequest = Servant.CalculateForDevice(Servant.BUTTON_WIDTH);
            imgSearch.HorizontalOptions = LayoutOptions.EndAndExpand;
            imgSearch.Aspect = Aspect.AspectFit;

            var tapSearchImage = new TapGestureRecognizer();

            // An empty or null search text shows an error instead of opening the result page.
            tapSearchImage.Tapped += async (s, e) =>
            {
                if (!string.IsNullOrEmpty(_txbSearch.Text))
                {
                    await Navigation.PushAsync(new PricelistSearchResultPage(Servant.oCurrentPricelistData.iPricelistId, _txbSearch.Text));
                }
                else
                {
                    await Servant.ShowMessageError(this, Servant.GetTranslation("Please write somwthins to find."));
                }
            };
            imgSearch.GestureRecognizers.Add(tapSearchImage);
            oStackSearch.Children.Add(imgSearch);

            obtnSendMailContainer = new ContentView();
            obtnSendMailContainer.Padding = new Thickness(0, 10, 0, 10);
            // The button is stored on Servant, so OnAppearing and other code reach it there. It
            // starts hidden until attachments exist.
            Servant.btnSendMail = new Button()
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = SytavioColor.PRIMARY_TEXT_COLOR,
                TextColor = Color.White,
                FontFamily = Servant.GetFont("Regular"),
                WidthRequest = Servant.CalculateForDevice(80),
                HeightRequest = Servant.CalculateForDevice(16),
            };
            Servant.btnSendMail.Clicked += BtnSendMail_Clicked;
            Servant.btnSendMail.Text = Servant.GetTranslation("Send Mail");
            Servant.btnSendMail.IsVisible = false;
            obtnSendMailContainer.Content = Servant.btnSendMail;
            oSearch.Children.Add(oStackSearch);

            oBody.Children.Add(oSearch);

            // LocalizeInterface currently has an empty body.
            LocalizeInterface();
        }

        private async void BtnSendMail_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new PricelistAttachmentList());
        }

        /// <summary>
        /// Removes the old list and the send-mail container, then adds a new list followed by the
        /// container. The button therefore always sits directly under the list.
        /// </summary>
        void CreateListView()
        {
            if (livNavigation != null)
                oBody.Children.Remove(livNavigation);

            if (obtnSendMailContainer != null)
            {
                oBody.Children.Remove(obtnSendMailContainer);
            }

            livNavigation = new ListView(ListViewCachingStrategy.RecycleElement);
            livNavigation.ItemTemplate = new DataTemplate(typeof(UINavigationCell));
            livNavigation.SeparatorVisibility = SeparatorVisibility.Default;
            livNavigation.HasUnevenRows = false;
            livNavigation.WidthRequest = (int)Servant.CalculateForDevice(Servant.LISTVIEW_NAVIGATION_WIDTH);
            livNavigation.ItemSelected += OnNavigationSelection;
            livNavigation.BackgroundColor = Color.White;
           
            // Both idioms use the same row height, computed from
            // Servant.LISTVIEW_NAVIGATION_ROW_HEIGTH.
            if (Device.Idiom != TargetIdiom.Phone)
            {
                livNavigation.RowHeight = (int)Servant.CalculateForDevice(Servant.LISTVIEW_NAVIGATION_ROW_HEIGTH);
            }
            else
            {
                livNavigation.RowHeight = (int)Servant.CalculateForDevice(Servant.LISTVIEW_NAVIGATION_ROW_HEIGTH);
            }

            oBody.Children.Add(livNavigation);

            if (Servant.DESIGN_MODE)
            {
                livNavigation.BackgroundColor = Color.Yellow;
            }


            oBody.Children.Add(obtnSendMailContainer);


        }

        public async void OnNavigationSelection(object sender, SelectedItemChangedEventArgs e)
        {
            // Resetting SelectedItem to null at the end of this handler raises the event again;
            // this check ends that second call.
            if (e.SelectedItem == null)
                return;

            // Leaves any web or product page open on the current page's stack before showing a new
            // selection. The product-page check runs twice, so a second pop happens only if
            // Servant.oCurrentPage still reports that type name afterwards.
            if (Servant.oCurrentPage.GetType().Name == "WebViewPage")
            {
                await Servant.oCurrentPage.Navigation.PopAsync();
            }

            if (Servant.oCurrentPage.GetType().Name == "PricelistProductPage")
            {
                await Servant.oCurrentPage.Navigation.PopAsync();
            }

            if (Servant.oCurrentPage.GetType().Name == "PricelistProductPage")
            {
                await Servant.oCurrentPage.Navigation.PopAsync();
            }

            PricelistNavigationData _oPricelistNavigationData = (PricelistNavigationData)e.SelectedItem;

            // A row that has products opens the product list and returns early, so the level does
            // not change.
            if (await App.Database.HasProducts(_oPricelistNavigationData))
            {
                Servant.oDetailPage.ShowProductList(_oPricelistNavigationData);

                // Closes the side panel so the product list becomes visible. On Windows the panel
                // is left as it is.
                if (Device.OS != TargetPlatform.Windows)
                {
                    Servant.oNavigationPage.IsPresented = false;
                }

                return;
            }

            Servant.oDetailPage.HideProductList();
            await Servant.oDetailPage.ShowNavigationAttributeAsync(_oPricelistNavigationData);


            // Example: picking a row at level 1 moves to level 2. The row is stored under key 2,
            // and its sLevel1 and sLevel2 values select the level 2 rows.
            iCurrentLevel++;

            // Removes any row stored earlier for this level, so Add cannot fail on a duplicate
            // key.
            if (dicSelectedNavigation.ContainsKey(iCurrentLevel))
                dicSelectedNavigation.Remove(iCurrentLevel);

            dicSelectedNavigation.Add(iCurrentLevel, _oPricelistNavigationData);

            this.livNavigation.ItemsSource = await GetLevel(iCurrentLevel, _oPricelistNavigationData);

            ((ListView)sender).SelectedItem = null;
        }

        /// <summary>
        /// Picks the query by the field iCurrentLevel. Level N passes the row's sLevel1 to sLevelN
        /// and null for the rest. For example, level 3 passes sLevel1, sLevel2, sLevel3 and null.
        /// Any level outside 1 to 4 returns null. Errors are rethrown with the method name prefixed
        /// to the message.
        /// </summary>
        async Task<List<PricelistNavigationData>> GetLevel(int _iLevel, PricelistNavigationData _oPricelistNavigationData)
        {
            List<PricelistNavigationData> listLevel = null;
            try
            {
                if (iCurrentLevel == 1)
                {
                    listLevel = await App.Database.GetNavigationLevel(_oPricelistNavigationData.iPriceListId, _oPricelistNavigationData.sLevel1, null, null, null);
                    return listLevel;
                }

                if (iCurrentLevel == 2)
                {
                    listLevel = await App.Database.GetNavigationLevel(_oPricelistNavigationData.iPriceListId, _oPricelistNavigationData.sLevel1, _oPricelistNavigationData.sLevel2, null, null);
                    return listLevel;
                }

                if (iCurrentLevel == 3)
                {
                    listLevel = await App.Database.GetNavigationLevel(_oPricelistNavigationData.iPriceListId, _oPricelistNavigationData.sLevel1, _oPricelistNavigationData.sLevel2, _oPricelistNavigationData.sLevel3, null);
                    return listLevel;
                }

                if (iCurrentLevel == 4)
                {
                    listLevel = await App.Database.GetNavigationLevel(_oPricelistNavigationData.iPriceListId, _oPricelistNavigationData.sLevel1, _oPricelistNavigationData.sLevel2, _oPricelistNavigationData.sLevel3, _oPricelistNavigationData.sLevel4);
                    return listLevel;
                }


            }
            catch (Exception ex)
            {
                throw new Exception("PricelistNavigationPage.GetLevel: " + Servant.GetErrorMessage(ex));
            }

            return listLevel;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Runs on every appearance, so returning from the attachment page updates the
            // send-mail button's visibility.
            if (App.lstMailAttachment != null && App.lstMailAttachment.Count > 0)
            {
                Servant.btnSendMail.IsVisible = true;
            }
            else
            {
                Servant.btnSendMail.IsVisible = false;
            }

            if (bFirstTime)
            {
                iCurrentLevel = 1;
                CreateListView();

                this.livNavigation.ItemsSource = await App.Database.GetNavigationFirstLevel(Servant.oCurrentPricelistData.iPricelistId);
            }

            bFirstTime = false;

        }

        /// <summary>
        /// Returning true swallows the hardware back button. Going back happens only through the
        /// top bar.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        void LocalizeInterface()
        {

        }

        /// <summary>
        /// Servant.UserDoubleTap ignores a repeated tap. Every later exit resets
        /// Servant.bAlreadyTapped, including for button ids other than HOME and BACK.
        /// </summary>
        public async void OnToolBarClicked(string _sButtonId)
        {
            if (Servant.UserDoubleTap())
            {
                return;
            }

            // HOME becomes a BACK from level 2. It drops to level 1, which has no stored row, so
            // the first level is reloaded from the database.
            if (_sButtonId == "HOME")
            {
                _sButtonId = "BACK";
                iCurrentLevel = 2;
            }

            if (_sButtonId == "BACK")
            {
                // At the top level, BACK leaves the page instead of changing the level.
                if (iCurrentLevel == 1)
                {
                    await Navigation.PopAsync();
                    Servant.bAlreadyTapped = false;
                    return;
                }

                iCurrentLevel--;

                Servant.oDetailPage.HideProductList();

                CreateListView();

                // Example: going back from level 3 to level 2 reloads the children of the row
                // stored under key 2, which is the one picked at level 1.
                if (dicSelectedNavigation.ContainsKey(iCurrentLevel))
                {
                    PricelistNavigationData oPricelistNavigationData = dicSelectedNavigation[iCurrentLevel];
                    this.livNavigation.ItemsSource = await GetLevel(iCurrentLevel, oPricelistNavigationData);
                }
                else
                {
                    this.livNavigation.ItemsSource = await App.Database.GetNavigationFirstLevel(Servant.oCurrentPricelistData.iPricelistId);
                }
            }

            Servant.bAlreadyTapped = false;
        }

        /// <summary>
        /// Keeps oBody the same size as oPage whenever the page is resized.
        /// </summary>
        private void ContentPage_SizeChanged(object sender, EventArgs e)
        {
            this.oBody.WidthRequest = this.oPage.Width;
            this.oBody.HeightRequest = this.oPage.Height;
            
        }
    }


}
