/*
 * Builds the Xamarin.Forms pieces used by the price-list screens: a list cell that shows one
 * product, and a family of top bars. UISearchProductCell builds a phone or tablet layout once,
 * stores its bound PricelistProductData when the binding context changes, and fills the image and
 * labels in OnAppearing. UITopBar makes a padded horizontal strip, and each subclass overrides the
 * virtual InitializeView to add its own buttons and title. Because that override runs inside the
 * base constructor, sTitle must already be set when it runs. Button taps are reported through the
 * shared oMethodDelegate as the strings "BACK", "LOGOFF", "SETTINGS" or "HOME".
 */
using PricelistMobile.Sources.Data;
using Xamarin.Forms;

namespace PricelistMobile.Sources.UserInterface
{
    /// <summary>
    /// List cell for one product. Its controls are created once in the constructor and their
    /// contents are rewritten each time the cell appears.
    /// </summary>
    public class UISearchProductCell : ViewCell
    {
        /// <summary>
        /// Only one layout is built per cell, but both builders fill all of these fields, so the
        /// later code never has to check which layout is in use.
        /// </summary>
        StackLayout stlCellContainer;
        StackLayout stlCodeContainer;
        Image imgProduct;
        Label lblIntCode;
        Label lblCommercialModel;
        Label lblDescription;
        Label lblPrice;

        /// <summary>
        /// Bound product cached by OnBindingContextChanged. OnAppearing does nothing while it is
        /// null.
        /// </summary>
        PricelistProductData oPricelistProductData;

        public UISearchProductCell()
        {
            InitializeView();

            // The root view is assigned only after InitializeView, because stlCellContainer does
            // not exist until one of the create methods runs.
            View = stlCellContainer;
        }

        void InitializeView()
        {
            // Any idiom other than Phone gets the tablet layout, including desktop and unknown
            // idioms.
            if (Device.Idiom != TargetIdiom.Phone)
            {
                CreateTabletCell();
            }
            else
            {
                CreatePhoneCell();
            }

            // This runs after the layout branch, so the four labels exist whichever layout was
            // built. Each label gets a different background so its bounds are visible.
            if (Servant.DESIGN_MODE)
            {
                lblIntCode.BackgroundColor = Color.Pink;
                lblCommercialModel.BackgroundColor = Color.Chartreuse;
                lblDescription.BackgroundColor = Color.Bisque;
                lblPrice.BackgroundColor = Color.DimGray;
            }
        }

        /// <summary>
        /// Phone layout is a single vertical column: the image, then a nested stack with the code
        /// and model, then the description, then the price.
        /// </summary>
        void CreatePhoneCell()
        {
            stlCellContainer = new StackLayout();
            stlCellContainer.Orientation = StackOrientation.Vertical;
            stlCellContainer.Padding = Servant.PRODUCT_CELL_PADDING_PHONE;
            stlCellContainer.HorizontalOptions = LayoutOptions.FillAndExpand;
            stlCellContainer.VerticalOptions = LayoutOptions.FillAndExpand;

            imgProduct = new Image();
            imgProduct.WidthRequest = Servant.CalculateForDevice(Servant.LISTVIEW_PRODUCT_IMAGE_WIDTH_PHONE);
            imgProduct.HeightRequest = Servant.CalculateForDevice(Servant.LISTVIEW_PRODUCT_IMAGE_HEIGTH_PHONE);
            imgProduct.Aspect = Aspect.AspectFit;
            stlCellContainer.Children.Add(imgProduct);

            stlCodeContainer = new StackLayout();
            stlCodeContainer.Orientation = StackOrientation.Vertical;
            stlCodeContainer.VerticalOptions = LayoutOptions.FillAndExpand;
            stlCodeContainer.HorizontalOptions = LayoutOptions.FillAndExpand;

            lblIntCode = new Label();
            lblIntCode.HorizontalTextAlignment = TextAlignment.Center;
            lblIntCode.VerticalTextAlignment = TextAlignment.Center;
            lblIntCode.HorizontalOptions = LayoutOptions.FillAndExpand;
            // The throwaway Label only tells GetNamedSize which element type to size for. The same
            // pattern is used for every font size in this file.
            lblIntCode.FontSize = Device.GetNamedSize(NamedSize.Large, new Label());
            lblIntCode.TextColor = SytavioColor.PRIMARY_TEXT_COLOR;
            lblIntCode.FontFamily = Servant.GetFont("Semibold");
            stlCodeContainer.Children.Add(lblIntCode);

            lblCommercialModel = new Label();
            lblCommercialModel.HorizontalTextAlignment = TextAlignment.Center;
            lblCommercialModel.VerticalTextAlignment = TextAlignment.Center;
            lblCommercialModel.HorizontalOptions = LayoutOptions.FillAndExpand;
            lblCommercialModel.FontSize = Device.GetNamedSize(NamedSize.Small, new Label());
            lblCommercialModel.TextColor = SytavioColor.PRIMARY_TEXT_COLOR;
            lblCommercialModel.FontFamily = Servant.GetFont("Regular");
            stlCodeContainer.Children.Add(lblCommercialModel);

            stlCellContainer.Children.Add(stlCodeContainer);

            lblDescription = new Label();
            lblDescription.HorizontalTextAlignment = TextAlignment.Center;
            lblDescription.VerticalTextAlignment = TextAlignment.Center;
            lblDescription.HorizontalOptions = LayoutOptions.FillAndExpand;
            lblDescription.VerticalOptions = LayoutOptions.FillAndExpand;
            lblDescription.FontSize = Device.GetNamedSize(NamedSize.Default, new Label());
            lblDescription.TextColor = SytavioColor.PRIMARY_TEXT_COLOR;
            lblDescription.FontFamily = Servant.GetFont("Semibold");
            stlCellContainer.Children.Add(lblDescription);

            lblPrice = new Label();
            lblPrice.HorizontalTextAlignment = TextAlignment.Center;
            lblPrice.VerticalTextAlignment = TextAlignment.Center;
            lblPrice.HorizontalOptions = LayoutOptions.FillAndExpand;
            // EndAndExpand lets the price take the leftover vertical space and sit at the bottom
            // of the column.
            lblPrice.VerticalOptions = LayoutOptions.EndAndExpand;
            lblPrice.FontSize = Device.GetNamedSize(NamedSize.Large, new Label());
            lblPrice.TextColor = SytavioColor.PRIMARY_TEXT_COLOR;
            lblPrice.FontFamily = Servant.GetFont("Semibold");
            stlCellContainer.Children.Add(lblPrice);

            // Only iOS gets an explicit row height. The scaled constant is cast to int, so any
            // fractional part is truncated, for example 120.7 becomes 120.
            if (Device.RuntimePlatform == Device.iOS)
            {
                Height = (int)Servant.CalculateForDevice(Servant.LISTVIEW_PRODUCT_ROW_HEIGTH_PHONE);
            }
        }

        /// <summary>
        /// Tablet layout is a single row with 20 units between items: the image, then a code/model
        /// column at least 200 wide, then the description filling the middle, then a right-aligned
        /// price at least 200 wide.
        /// </summary>
        void CreateTabletCell()
        {
            stlCellContainer = new StackLayout();
            stlCellContainer.Orientation = StackOrientation.Horizontal;
            stlCellContainer.Padding = new Thickness(Servant.PRODUCT_CELL_PADDING);
            stlCellContainer.Spacing = 20;

            imgProduct = new Image();
            imgProduct.HeightRequest = Servant.CalculateForDevice(Servant.LISTVIEW_PRODUCT_IMAGE_WIDTH);
            imgProduct.WidthRequest = Servant.CalculateForDevice(Servant.LISTVIEW_PRODUCT_IMAGE_HEIGTH);
            imgProduct.Aspect = Aspect.AspectFit;
            stlCellContainer.Children.Add(imgProduct);

            stlCodeContainer = new StackLayout();
            stlCodeContainer.Orientation = StackOrientation.Vertical;
            stlCodeContainer.VerticalOptions = LayoutOptions.FillAndExpand;
            stlCodeContainer.MinimumWidthRequest = 200;

            lblIntCode = new Label();
            lblIntCode.HorizontalTextAlignment = TextAlignment.Center;
            lblIntCode.VerticalTextAlignment = TextAlignment.Start;
            lblIntCode.HorizontalOptions = LayoutOptions.FillAndExpand;
            lblIntCode.FontSize = Device.GetNamedSize(NamedSize.Large, new Label());
            lblIntCode.TextColor = SytavioColor.PRIMARY_TEXT_COLOR;
            lblIntCode.FontFamily = Servant.GetFont("Semibold");
            stlCodeContainer.Children.Add(lblIntCode);

            lblCommercialModel = new Label();
            lblCommercialModel.HorizontalTextAlignment = TextAlignment.Center;
            lblCommercialModel.VerticalTextAlignment = TextAlignment.Start;
            lblCommercialModel.HorizontalOptions = LayoutOptions.FillAndExpand;
            lblCommercialModel.FontSize = Device.GetNamedSize(NamedSize.Small, new Label());
            lblCommercialModel.TextColor = SytavioColor.PRIMARY_TEXT_COLOR;
            lblCommercialModel.FontFamily = Servant.GetFont("Regular");
            stlCodeContainer.Children.Add(lblCommercialModel);

            stlCellContainer.Children.Add(stlCodeContainer);

            lblDescription = new Label();
            lblDescription.HorizontalTextAlignment = TextAlignment.Start;
            lblDescription.VerticalTextAlignment = TextAlignment.Start;
            lblDescription.HorizontalOptions = LayoutOptions.FillAndExpand;
            lblDescription.VerticalOptions = LayoutOptions.FillAndExpand;
            lblDescription.FontSize = Device.GetNamedSize(NamedSize.Default, new Label());
            lblDescription.TextColor = SytavioColor.PRIMARY_TEXT_COLOR;
            lblDescription.FontFamily = Servant.GetFont("Regular");
            stlCellContainer.Children.Add(lblDescription);

            lblPrice = new Label();
            lblPrice.HorizontalTextAlignment = TextAlignment.End;
            lblPrice.VerticalTextAlignment = TextAlignment.Start;
            lblPrice.HorizontalOptions = LayoutOptions.FillAndExpand;
            lblPrice.FontSize = Device.GetNamedSize(NamedSize.Large, new Label());
            lblPrice.TextColor = SytavioColor.PRIMARY_TEXT_COLOR;
            lblPrice.FontFamily = Servant.GetFont("Semibold");
            lblPrice.MinimumWidthRequest = 200;
            stlCellContainer.Children.Add(lblPrice);

            if (Device.RuntimePlatform == Device.iOS)
            {
                Height = (int)Servant.CalculateForDevice(Servant.LISTVIEW_PRODUCT_ROW_HEIGTH);
            }
        }

        /// <summary>
        /// The cast requires BindingContext to be a PricelistProductData or null. Any other type
        /// throws InvalidCastException. A null context leaves the field null, so OnAppearing skips
        /// it.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            oPricelistProductData = (PricelistProductData)BindingContext;
            base.OnBindingContextChanged();

            // Asks the containing list to re-measure this cell, since the new item may need a
            // different height.
            ForceUpdateSize();
        }

        /// <summary>
        /// async void, so the list does not wait for an image download. The labels below are filled
        /// only after any download finishes.
        /// </summary>
        protected override async void OnAppearing()
        {
            if (oPricelistProductData != null)
            {
                if (!string.IsNullOrEmpty(oPricelistProductData.sPriFilePath))
                {
                    // Online: the path is first looked up in the local image folder. If it is
                    // missing, the image is downloaded and saved. A non-empty result from either
                    // branch counts as having the image.
                    if (Servant.APP_ONLINE)
                    {
                        string _sImagePath = string.Empty;

                        if(!Servant.FileExist(Servant.IMAGE_FOLDER_NAME, oPricelistProductData.sPriFilePath))
                        {
                            _sImagePath = await Servant.DownloadAndSaveImage(oPricelistProductData.sPriFilePath);
                        }
                        else
                        {
                            _sImagePath = Servant.ComposeFileName(Servant.IMAGE_FOLDER_NAME, oPricelistProductData.sPriFilePath);
                        }

                        //Si tenemos la imagen en local
                        if (!string.IsNullOrEmpty(_sImagePath))
                        {
                            // The local path is used only as a success check. The Source is set
                            // from ATTACHMENT_URL joined to the file path, and the string converts
                            // implicitly to an ImageSource.
                            imgProduct.Source = Servant.ATTACHMENT_URL + oPricelistProductData.sPriFilePath; 
                        }
                    }
                    else
                    {
                        // Offline: the image bytes come from local storage. A null result leaves
                        // the previous image in place.
                        byte[] _aImageBytes = Servant.LoadImage(oPricelistProductData.sPriFilePath);

                        if (_aImageBytes != null)
                        {
                            // The factory builds a fresh MemoryStream over the same bytes each
                            // time the image source is read, so the source can be loaded more than
                            // once.
                            imgProduct.Source = ImageSource.FromStream(() => new System.IO.MemoryStream(_aImageBytes));
                        }
                    }                    
                }

                // Phone labels carry translated "Code:" and "Model:" prefixes. Tablet labels show
                // the bare values in their own column.
                if (Device.Idiom == TargetIdiom.Phone)
                {
                    // Food items always show sIntCode. Other items show sPNC when the current
                    // price list has bViewPNCLaundry set, and sIntCode otherwise. For example, on
                    // a phone, a non-food item with that flag set and sPNC "A1" shows the
                    // translated "Code:" followed by " A1".
                    if (oPricelistProductData.iNodeType == Servant.FOOD_TYPE)
                    {
                        lblIntCode.Text = Servant.GetTranslation("Code:") + " " + oPricelistProductData.sIntCode;
                    }
                    else
                    {
                        if (Servant.oCurrentPricelistData.bViewPNCLaundry)
                        {
                            lblIntCode.Text = Servant.GetTranslation("Code:") + " " + oPricelistProductData.sPNC;
                        }
                        else
                        {
                            lblIntCode.Text = Servant.GetTranslation("Code:") + " " + oPricelistProductData.sIntCode;
                        }
                    }

                    lblCommercialModel.Text = Servant.GetTranslation("Model:") + " " + oPricelistProductData.sCommModel;
                }
                else
                {
                    if (oPricelistProductData.iNodeType == Servant.FOOD_TYPE)
                    {
                        lblIntCode.Text = oPricelistProductData.sIntCode;
                    }
                    else
                    {
                        if (Servant.oCurrentPricelistData.bViewPNCLaundry)
                        {
                            lblIntCode.Text = oPricelistProductData.sPNC;
                        }
                        else
                        {
                            lblIntCode.Text = oPricelistProductData.sIntCode;
                        }
                    }
                    
                    lblCommercialModel.Text = oPricelistProductData.sCommModel;
                }

                // sDescription wins when it is non-empty. Otherwise sProductDescription is used,
                // and it may itself be null.
                string _sDescription = string.IsNullOrEmpty(oPricelistProductData.sDescription) ? oPricelistProductData.sProductDescription : oPricelistProductData.sDescription;

                // Only iPhone-idiom iOS truncates. If the limit were 100, a 150-character
                // description would become its first 100 characters plus " ...", which is 104
                // characters. Text at or under the limit is left as is.
                if (Device.RuntimePlatform == Device.iOS && Device.Idiom == TargetIdiom.Phone && _sDescription != null && _sDescription.Length > Servant.IOS_MAX_PRODUCT_DESCRIPTION_LENGTH)
                {
                    _sDescription  = _sDescription.Substring(0, Servant.IOS_MAX_PRODUCT_DESCRIPTION_LENGTH) + " ...";
                }

                // Description goes through GetFormattedText into FormattedText rather than Text.
                lblDescription.FormattedText = Servant.GetFormattedText(_sDescription);

                // A price of exactly zero shows an empty label instead of a currency amount.
                if (oPricelistProductData.fPrice == 0)
                {
                    lblPrice.Text = "";
                }
                else
                {
                    // "n2" uses the current culture. Under en-US a price of 1234.5 becomes
                    // "1,234.50", shown after the currency symbol and a space.
                    lblPrice.Text = Servant.sCurrentCurrencySymbol + " " + oPricelistProductData.fPrice.ToString("n2");
                }
            }
        }
    }

    /// <summary>
    /// Base top bar: a horizontal stack inside a padded, colored content view. Subclasses append
    /// children to oStackLayout in the order their InitializeView adds them, and that order is
    /// their left-to-right order.
    /// </summary>
    public class UITopBar : ContentView
    {
        public const int TOPBAR_HEIGHT = 20;

        /// <summary>
        /// Public so subclasses and callers can append views. Items with an EndAndExpand option are
        /// pushed toward the right.
        /// </summary>
        public StackLayout oStackLayout;
        private Label lblTitle; 
        protected string sTitle;

        /// <summary>
        /// Receives the action key of any tapped button. The handlers check it for null at tap
        /// time, so it can be assigned after the bar is built.
        /// </summary>
        public Servant.DelegateMethodToolBarApplicationItemTapped oMethodDelegate;

        public UITopBar()
        {
            InitializeView();
        }

        /// <summary>
        /// sTitle must be set before InitializeView runs, because the subclass overrides pass it to
        /// SetTitle during this call.
        /// </summary>
        public UITopBar(string _sTitle)
        {
            sTitle = _sTitle;
            InitializeView();
        }

        public virtual void InitializeView()
        {
            // The bar height is the constant 20 scaled by CalculateForDevice. Resize applies the
            // same value again.
            HeightRequest = Servant.CalculateForDevice(UITopBar.TOPBAR_HEIGHT);

            oStackLayout = new StackLayout();
            oStackLayout.Orientation = StackOrientation.Horizontal;
            oStackLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
            oStackLayout.VerticalOptions = LayoutOptions.FillAndExpand;            

            Padding = new Thickness(10);
            BackgroundColor = SytavioColor.TOP_BAR_COLOR;
            Content = oStackLayout;

            if (Servant.DESIGN_MODE)
            {
                oStackLayout.BackgroundColor = Color.Gray;
            }
        }

        /// <summary>
        /// The title label is created lazily on the first call and appended at the current end of
        /// the stack, which fixes its position among the buttons. Later calls only replace its
        /// text. A null title still creates the label, with no text.
        /// </summary>
        public void SetTitle(string _sTitle)
        {
            if(lblTitle == null)
            {
                lblTitle = new Label();
                lblTitle.HorizontalTextAlignment = TextAlignment.Start;
                lblTitle.VerticalTextAlignment = TextAlignment.Center;
                lblTitle.HorizontalOptions = LayoutOptions.StartAndExpand;
                lblTitle.FontSize = Device.GetNamedSize(NamedSize.Large, new Label());
                lblTitle.TextColor = Color.White;
                lblTitle.FontFamily = Servant.GetFont("Semibold");
                oStackLayout.Children.Add(lblTitle);

                if (Servant.DESIGN_MODE)
                {
                    lblTitle.BackgroundColor = Color.DimGray;
                }
            }

            lblTitle.Text = _sTitle;
        }

        /// <summary>
        /// Every call appends a new logo image, so calling it twice shows two logos. EndAndExpand
        /// pushes the logo to the right, and the size is larger on non-phone idioms.
        /// </summary>
        public void SetLogo()
        {
            Image imgLogo = new Image();
            imgLogo.Source = ImageSource.FromResource("PricelistMobile.Images.logo_barra.png", typeof(App));

            if (Device.Idiom != TargetIdiom.Phone)
            {
                imgLogo.HeightRequest = Servant.CalculateForDevice(UITopBar.TOPBAR_HEIGHT);
                imgLogo.WidthRequest = Servant.CalculateForDevice(80);
            }
            else
            {
                imgLogo.HeightRequest = Servant.CalculateForDevice(10);
                imgLogo.WidthRequest = Servant.CalculateForDevice(40);
            }

            imgLogo.HorizontalOptions = LayoutOptions.EndAndExpand;
            imgLogo.VerticalOptions = LayoutOptions.CenterAndExpand;
            imgLogo.Aspect = Aspect.AspectFit;

            oStackLayout.Children.Add(imgLogo);
        }

        /// <summary>
        /// Recomputes the size from App.dScreenWidth and the scaled bar height, so it can be called
        /// again after the screen width changes.
        /// </summary>
        public void Resize()
        {
            WidthRequest = App.dScreenWidth;
            HeightRequest = Servant.CalculateForDevice(UITopBar.TOPBAR_HEIGHT);
        }

        /// <summary>
        /// Unlike SetTitle, this does nothing when no title label exists yet. Bars that never call
        /// SetTitle, such as UITopBarPricelistProduct, ignore it.
        /// </summary>
        public void SetTitleText(string _sTitle)
        {
            if (lblTitle != null)
            {
                lblTitle.Text = _sTitle;
            }
        }
    }

    /// <summary>
    /// Top bar with a back button followed by the title.
    /// </summary>
    public class UITopBarAttachmentList : UITopBar
    {
        /// <summary>
        /// With this constructor sTitle stays null, so the title label is created empty and can be
        /// filled later with SetTitle or SetTitleText.
        /// </summary>
        public UITopBarAttachmentList()
        {
        }

        public UITopBarAttachmentList(string _sTitle)
            : base(_sTitle)
        {
        }

        /// <summary>
        /// The back button is added before SetTitle, so it sits on the left of the title.
        /// </summary>
        public override void InitializeView()
        {
            base.InitializeView();

            Image btnBack = new Image();
            btnBack.Source = ImageSource.FromResource("PricelistMobile.Images.Button.btnBack.png", typeof(App));
            btnBack.HeightRequest = Servant.CalculateForDevice(Servant.BUTTON_HEIGHT);
            btnBack.WidthRequest = Servant.CalculateForDevice(Servant.BUTTON_WIDTH);
            btnBack.Aspect = Aspect.AspectFit;

            TapGestureRecognizer tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) =>
            {
                if (oMethodDelegate != null)
                {
                    oMethodDelegate("BACK");
                }
            };

            btnBack.GestureRecognizers.Add(tap);
            oStackLayout.Children.Add(btnBack);

            SetTitle(sTitle);
        }
    }

    /// <summary>
    /// Top bar with the title, then logoff and settings buttons on the right, and an optional
    /// welcome label.
    /// </summary>
    public class UITopBarPricelistList : UITopBar
    {
        Label lblWelcomeUser;
        Image imgButtonLogoff;
        Image imgButtonSetting;

        public UITopBarPricelistList(string _sTitle)
            : base(_sTitle)
        {
        }

        /// <summary>
        /// The title is added first so it stays leftmost. The logoff button's EndAndExpand takes up
        /// the free space, which pushes both buttons to the right.
        /// </summary>
        public override void InitializeView()
        {
            base.InitializeView();

            SetTitle(sTitle);

            imgButtonLogoff = new Image();
            imgButtonLogoff.Source = ImageSource.FromResource("PricelistMobile.Images.Button.btnLogoff.png", typeof(App));
            imgButtonLogoff.HeightRequest = Servant.CalculateForDevice(Servant.BUTTON_HEIGHT);
            imgButtonLogoff.WidthRequest = Servant.CalculateForDevice(Servant.BUTTON_WIDTH);
            imgButtonLogoff.Aspect = Aspect.AspectFit;
            imgButtonLogoff.HorizontalOptions = LayoutOptions.EndAndExpand;

            TapGestureRecognizer gesture = new TapGestureRecognizer();
            gesture.Tapped += (s, e) =>
            {
                if (oMethodDelegate != null)
                {
                    oMethodDelegate("LOGOFF");
                }
            };

            imgButtonLogoff.GestureRecognizers.Add(gesture);
            oStackLayout.Children.Add(imgButtonLogoff);

            imgButtonSetting = new Image();
            imgButtonSetting.Source = ImageSource.FromResource("PricelistMobile.Images.Button.btnSetting.png", typeof(App));
            imgButtonSetting.HeightRequest = Servant.CalculateForDevice(Servant.BUTTON_HEIGHT);
            imgButtonSetting.WidthRequest = Servant.CalculateForDevice(Servant.BUTTON_WIDTH);
            imgButtonSetting.Aspect = Aspect.AspectFit;
            imgButtonSetting.HorizontalOptions = LayoutOptions.End;

            gesture = new TapGestureRecognizer();
            gesture.Tapped += (s, e) =>
            {
                if (oMethodDelegate != null)
                {
                    oMethodDelegate("SETTINGS");
                }
            };

            imgButtonSetting.GestureRecognizers.Add(gesture);
            oStackLayout.Children.Add(imgButtonSetting);
        }

        /// <summary>
        /// The label is created and appended synchronously, after every child already present, so
        /// it appears at once. Its text is set only when GetDisplayUserName completes. If calls
        /// overlap, the one that finishes last sets the final text.
        /// </summary>
        public async void SetDisplayUserName(string _sUserName)
        {
            if(lblWelcomeUser == null)
            {
                lblWelcomeUser = new Label();
                lblWelcomeUser.HorizontalTextAlignment = TextAlignment.End;
                lblWelcomeUser.VerticalTextAlignment = TextAlignment.Center;
                lblWelcomeUser.HorizontalOptions = LayoutOptions.EndAndExpand;
                lblWelcomeUser.FontSize = Device.GetNamedSize(NamedSize.Small, new Label());
                lblWelcomeUser.TextColor = Color.White;
                lblWelcomeUser.FontFamily = Servant.GetFont("Regular");
                oStackLayout.Children.Add(lblWelcomeUser);

                if (Servant.DESIGN_MODE)
                {
                    lblWelcomeUser.BackgroundColor = Color.DimGray;
                }
            }

            string _sDisplayUserName = await Servant.GetDisplayUserName(_sUserName);
            lblWelcomeUser.Text = Servant.GetTranslation("Welcome, ") + _sDisplayUserName;
        }

        /// <summary>
        /// Both buttons always exist once the constructor has run InitializeView, so this can be
        /// called at any time after construction.
        /// </summary>
        public void ShowButtons(bool _bShow)
        {
            imgButtonLogoff.IsVisible = _bShow;
            imgButtonSetting.IsVisible = _bShow;
        }
    }

    /// <summary>
    /// Top bar with a back button, the title, and a home button on the right.
    /// </summary>
    public class UITopBarPricelistNavigation : UITopBar
    {
        PricelistData oPricelistData;

        public UITopBarPricelistNavigation()
        {
        }

        public UITopBarPricelistNavigation(string _sTitle)
            : base(_sTitle)
        {
        }

        /// <summary>
        /// Order here sets the layout: back, then title, then home. The home button's EndAndExpand
        /// moves it to the far right.
        /// </summary>
        public override void InitializeView()
        {
            base.InitializeView();

            Image btnBack = new Image();
            btnBack.Source = ImageSource.FromResource("PricelistMobile.Images.Button.btnBack.png", typeof(App));
            btnBack.HeightRequest = Servant.CalculateForDevice(Servant.BUTTON_HEIGHT);
            btnBack.WidthRequest = Servant.CalculateForDevice(Servant.BUTTON_WIDTH);
            btnBack.Aspect = Aspect.AspectFit;

            TapGestureRecognizer tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) =>
            {
                if (oMethodDelegate != null)
                {
                    oMethodDelegate("BACK");
                }
            };

            btnBack.GestureRecognizers.Add(tap);
            oStackLayout.Children.Add(btnBack);

            SetTitle(sTitle);
            SetButtonHome();
        }

        /// <summary>
        /// Adds the home button, which reports "HOME" through oMethodDelegate.
        /// </summary>
        void SetButtonHome()
        {
            Image btnHome = new Image();
            btnHome.Source = ImageSource.FromResource("PricelistMobile.Images.Button.btnHome.png", typeof(App));
            btnHome.HeightRequest = Servant.CalculateForDevice(Servant.BUTTON_HEIGHT);
            btnHome.WidthRequest = Servant.CalculateForDevice(Servant.BUTTON_WIDTH);
            btnHome.Aspect = Aspect.AspectFit;
            btnHome.HorizontalOptions = LayoutOptions.EndAndExpand;

            TapGestureRecognizer tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) =>
            {
                if (oMethodDelegate != null)
                {
                    oMethodDelegate("HOME");
                }
            };

            btnHome.GestureRecognizers.Add(tap);
            oStackLayout.Children.Add(btnHome);
        }
    }

    /// <summary>
    /// Top bar with only a back button. It has no title label unless SetTitle is called later.
    /// </summary>
    public class UITopBarPricelistProduct : UITopBar
    {
        public UITopBarPricelistProduct()
        {
        }

        /// <summary>
        /// Only the back button is added here. It reports "BACK" when tapped and has no horizontal
        /// option set, so it stays at the left.
        /// </summary>
        public override void InitializeView()
        {
            base.InitializeView();

            Image btnBack = new Image();
            btnBack.Source = ImageSource.FromResource("PricelistMobile.Images.Button.btnBack.png", typeof(App));
            btnBack.HeightRequest = Servant.CalculateForDevice(Servant.BUTTON_HEIGHT);
            btnBack.WidthRequest = Servant.CalculateForDevice(Servant.BUTTON_WIDTH);
            btnBack.Aspect = Aspect.AspectFit;

            TapGestureRecognizer tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) =>
            {
                if (oMethodDelegate != null)
                {
                    oMethodDelegate("BACK");
                }
            };

            btnBack.GestureRecognizers.Add(tap);
            oStackLayout.Children.Add(btnBack);           
        }
    }
}
