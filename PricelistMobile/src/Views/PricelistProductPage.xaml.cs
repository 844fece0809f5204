/*
 * Builds a product detail page: a custom top bar, a product summary block, and three collapsible
 * sections for included accessories, optional accessories and documents. The constructor builds
 * every view synchronously, picking a vertical layout on phones and a horizontal one on other
 * devices. The sections start hidden. On the first OnAppearing the page loads the product image,
 * the power and dimension attributes, and the three lists from App.Database, and shows only the
 * sections that have rows. Picking an accessory opens another instance of this page for that
 * accessory, and picking a document opens a WebViewPage. Every tap handler checks
 * Servant.UserDoubleTap first and clears the shared Servant.bAlreadyTapped flag afterwards.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PricelistMobile.Sources;
using PricelistMobile.Sources.Data;
using PricelistMobile.Sources.UserInterface;
using System;
using System.Linq;

namespace PricelistMobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PricelistProductPage : ContentPage
    {
        /// <summary>
        /// Custom top bar that shows the title and logo; its delegate sends button ids back to
        /// OnToolBarClicked.
        /// </summary>
        PricelistMobile.Sources.UserInterface.UITopBarPricelistProduct oUITopBarPricelistProduct;
        /// <summary>
        /// Product shown by this page, set once in the constructor; the title, labels, image path
        /// and every database lookup are keyed on it.
        /// </summary>
        PricelistProductData oPricelistProductData;
        /// <summary>
        /// Navigation context passed through to accessory pages; its sLevel1 decides which electric
        /// power value CreatePowerDescription shows, and it is null-checked there.
        /// </summary>
        PricelistNavigationData oPricelistNavigationData;
        /// <summary>
        /// Attributes read in OnAppearing; null until then, and CreatePowerDescription and
        /// CreateDimensionsDescription are only called once a non-null value has been loaded.
        /// </summary>
        PricelistProductAttributeData oPricelistProductAttributeData;

        /// <summary>
        /// Vertical stack inside the scroll view; the product block and then each section's title
        /// bar and list are appended to it in the order they are created.
        /// </summary>
        StackLayout stlContainer;
        /// <summary>
        /// Wraps stlContainer so the product block and all expanded lists scroll together as one
        /// column.
        /// </summary>
        ScrollView oScrollView;

        /// <summary>
        /// True until the first OnAppearing runs, so the image and lists are loaded once and not
        /// reloaded when the user comes back from a page pushed on top.
        /// </summary>
        bool bFirstTime;
        /// <summary>
        /// Product summary block; vertical on phones and horizontal on other devices, with the
        /// image beside a middle column.
        /// </summary>
        StackLayout stlProductContainer;

        // Product info
        Image imgProduct;
        /// <summary>
        /// Shows the PNC or the internal code, chosen by the rule in the Create*Product methods.
        /// </summary>
        Label lblIntCode;
        Label lblCommercialModel;
        Label lblDescription;
        Label lblPrice;
        /// <summary>
        /// Filled by CreatePowerDescription; only placed in the layout for food apps, or laundry
        /// apps with power display turned on.
        /// </summary>
        Label lblPowers;
        /// <summary>
        /// Filled by CreateDimensionsDescription; stays empty when no attribute row exists for the
        /// product.
        /// </summary>
        Label lblDimensions;

        // Accessories
        // Title
        StackLayout oIncludedAccessoryTitleContainer;
        /// <summary>
        /// Title text is only set in OnAppearing, when the product has included accessories.
        /// </summary>
        Label lblIncludedAccessoryTitle;
        ListView livIncludedAccessory;
        /// <summary>
        /// True while the included list is shown; it starts true to match the btnClose icon that
        /// the section is created with.
        /// </summary>
        private bool blivIncludedAccessoryOpened = true;
        Image btnIncludedAccessoryOpenClose;
        /// <summary>
        /// Height request computed in OnAppearing from the number of included accessory rows.
        /// </summary>
        double dlivIncludedAccessoryHeight;

        StackLayout oOptionalAccessoryTitleContainer;
        Label lblOptionalAccessoryTitle;
        ListView livOptionalAccessory;
        /// <summary>
        /// Starts true like the other sections, but OnAppearing collapses this section as soon as
        /// it has items.
        /// </summary>
        private bool blivOptionalAccessoryOpened = true;
        Image btnOptionalAccessoryOpenClose;
        /// <summary>
        /// Height request computed in OnAppearing from the number of optional accessory rows.
        /// </summary>
        double dlivOptionalAccessoryHeight;

        StackLayout oDocumentsTitleContainer;
        Label lblDocumentsTitle;
        ListView livDocuments;
        /// <summary>
        /// Starts true; the documents section stays expanded after loading.
        /// </summary>
        private bool blivDocumentsOpened = true;
        Image btnDocumentsOpenClose;
        /// <summary>
        /// Height request computed in OnAppearing for the documents list, using the per-platform
        /// rule there.
        /// </summary>
        double dlivDocumentsHeight;

        /// <summary>
        /// bFirstTime is set before anything else so the first OnAppearing loads data;
        /// InitializeComponent must run before InitializeView because InitializeView adds children
        /// to oBody, which comes from the XAML.
        /// </summary>
        public PricelistProductPage(PricelistNavigationData _oPricelistNavigationData, PricelistProductData _oPricelistProductData)
        {
            bFirstTime = true;
            oPricelistProductData = _oPricelistProductData;
            oPricelistNavigationData = _oPricelistNavigationData;
            InitializeComponent();
            InitializeView();

        }

        /// <summary>
        /// Assembles the whole view tree: top bar, then scroll view, then product block, then the
        /// three sections. The call order fixes the vertical order on screen. All sections end up
        /// hidden until OnAppearing decides which ones to show.
        /// </summary>
        private void InitializeView()
        {
            // The platform navigation bar is hidden because the custom top bar supplies the title
            // and the BACK button.
            NavigationPage.SetHasNavigationBar(this, false);
            oUITopBarPricelistProduct = new UITopBarPricelistProduct();
            // The title always uses sIntCode, even when the code label below shows the PNC
            // instead.
            oUITopBarPricelistProduct.SetTitle(Servant.GetTranslation("Product:") + " " + oPricelistProductData.sIntCode);
            oUITopBarPricelistProduct.SetLogo();
            // Top bar buttons report their id string to OnToolBarClicked through this delegate.
            oUITopBarPricelistProduct.oMethodDelegate = new Servant.DelegateMethodToolBarApplicationItemTapped(OnToolBarClicked);

            // Zero spacing keeps the scroll view directly under the top bar inside the
            // XAML-defined oBody.
            oBody.Spacing = 0;
            oBody.BackgroundColor = Color.White;
            oBody.Children.Add(oUITopBarPricelistProduct);

            oScrollView = new ScrollView();
            oScrollView.HorizontalOptions = LayoutOptions.FillAndExpand;
            oScrollView.VerticalOptions = LayoutOptions.FillAndExpand;
            oScrollView.Padding = new Thickness(10, 0, 10, 0);

            stlContainer = new StackLayout();
            stlContainer.Orientation = StackOrientation.Vertical;
            stlContainer.HorizontalOptions = LayoutOptions.FillAndExpand;
            stlContainer.VerticalOptions = LayoutOptions.Start;

            // Any idiom other than Phone, such as tablet or desktop, gets the horizontal tablet
            // layout.
            if (Device.Idiom != TargetIdiom.Phone)
            {
                // Tablet
                CreateTabletProduct();
            }
            else {
                CreatePhoneProduct();
            }

            // Each Create* call appends its title bar and list to stlContainer, so this order
            // gives included accessories, then optional accessories, then documents below the
            // product block.
            CreateListViewIncludedAccessory();
            CreateListViewOptionalAccessory();
            CreateListViewDocument();

            // The container is attached only after all of its children exist, then the scroll view
            // is added under the top bar.
            oScrollView.Content = stlContainer;
            oBody.Children.Add(oScrollView);

            // Design mode tints backgrounds to show each label's bounds; this has to run after the
            // Create*Product call because the labels are created there.
            if (Servant.DESIGN_MODE)
            {
                lblIntCode.BackgroundColor = Color.Pink;
                lblCommercialModel.BackgroundColor = Color.Chartreuse;
                lblDescription.BackgroundColor = Color.Bisque;
                lblPrice.BackgroundColor = Color.DimGray;
                stlContainer.BackgroundColor = Color.LightSeaGreen;
            }

            LocalizeInterface();
        }

        /// <summary>
        /// Phone layout, stacked vertically: image, code and model, description, power
        /// (conditional), dimensions, price, and attribute tags. It assigns the label fields so
        /// that OnAppearing and the description builders can fill them in later.
        /// </summary>
        private void CreatePhoneProduct()
        {
            stlProductContainer = new StackLayout();
            stlProductContainer.Orientation = StackOrientation.Vertical;
            stlProductContainer.HorizontalOptions = LayoutOptions.FillAndExpand;
            stlProductContainer.VerticalOptions = LayoutOptions.Start;

            // Product image
            imgProduct = new Image();
            // Both sizes are scaled per device by Servant.CalculateForDevice; AspectFit keeps the
            // image's proportions inside that box.
            imgProduct.WidthRequest = Servant.CalculateForDevice(Servant.PAGE_PRODUCT_IMAGE_WIDTH);
            imgProduct.HeightRequest = Servant.CalculateForDevice(Servant.PAGE_PRODUCT_IMAGE_HEIGTH);
            imgProduct.Aspect = Aspect.AspectFit;
            stlProductContainer.Children.Add(imgProduct);

            // Product intCode and commModel
            StackLayout stlIntCodeCommModelContainer = new StackLayout();
            stlIntCodeCommModelContainer.Orientation = StackOrientation.Vertical;
            stlIntCodeCommModelContainer.VerticalOptions = LayoutOptions.Center;
            // Code and model are grouped so they stay together as one block, at least 200 units
            // wide.
            stlIntCodeCommModelContainer.MinimumWidthRequest = 200;

            // Product intCode
            lblIntCode = new Label();
            lblIntCode.HorizontalTextAlignment = TextAlignment.Center;
            lblIntCode.VerticalTextAlignment = TextAlignment.Center;
            lblIntCode.HorizontalOptions = LayoutOptions.FillAndExpand;
            // A throwaway Label is passed only so GetNamedSize resolves the Large size for the
            // Label type.
            lblIntCode.FontSize = Device.GetNamedSize(NamedSize.Large, new Label());
            lblIntCode.TextColor = SytavioColor.PRIMARY_TEXT_COLOR;
            lblIntCode.FontFamily = Servant.GetFont("Semibold");
            // Food nodes always show the internal code; any other node shows the PNC when the
            // current pricelist's bViewPNCLaundry flag is set, and the internal code otherwise.
            if (oPricelistProductData.iNodeType == Servant.FOOD_TYPE )
            {
                lblIntCode.Text = oPricelistProductData.sIntCode;
            }
            else
            {
                if(Servant.oCurrentPricelistData.bViewPNCLaundry )
                {
                    lblIntCode.Text = oPricelistProductData.sPNC;
                }
                else
                {
                    lblIntCode.Text = oPricelistProductData.sIntCode;
                }
            }
            stlIntCodeCommModelContainer.Children.Add(lblIntCode);

            // Product commercial model
            lblCommercialModel = new Label();
            lblCommercialModel.HorizontalTextAlignment = TextAlignment.Center;
            lblCommercialModel.VerticalTextAlignment = TextAlignment.Center;
            lblCommercialModel.HorizontalOptions = LayoutOptions.FillAndExpand;
            lblCommercialModel.FontSize = Device.GetNamedSize(NamedSize.Small, new Label());
            lblCommercialModel.TextColor = SytavioColor.PRIMARY_TEXT_COLOR;
            lblCommercialModel.FontFamily = Servant.GetFont("Regular");
            lblCommercialModel.Text = oPricelistProductData.sCommModel;
            stlIntCodeCommModelContainer.Children.Add(lblCommercialModel);

            stlProductContainer.Children.Add(stlIntCodeCommModelContainer);

            // Product description
            lblDescription = new Label();
            lblDescription.HorizontalTextAlignment = TextAlignment.Center;
            lblDescription.VerticalTextAlignment = TextAlignment.Center;
            lblDescription.HorizontalOptions = LayoutOptions.FillAndExpand;
            lblDescription.FontSize = Device.GetNamedSize(NamedSize.Default, new Label());
            lblDescription.TextColor = SytavioColor.PRIMARY_TEXT_COLOR;
            lblDescription.FontFamily = Servant.GetFont("Regular");
            // sDescription is used unless it is null or empty, in which case sProductDescription
            // is used; Servant.GetFormattedText turns the chosen text into the label's
            // FormattedText.
            lblDescription.FormattedText = Servant.GetFormattedText(string.IsNullOrEmpty(oPricelistProductData.sDescription) ? oPricelistProductData.sProductDescription : oPricelistProductData.sDescription);
            stlProductContainer.Children.Add(lblDescription);

            // Power
            lblPowers = new Label();
            lblPowers.HorizontalTextAlignment = TextAlignment.Center;
            lblPowers.VerticalTextAlignment = TextAlignment.Center;
            lblPowers.HorizontalOptions = LayoutOptions.FillAndExpand;
            lblPowers.FontSize = Device.GetNamedSize(NamedSize.Default, new Label());
            lblPowers.TextColor = SytavioColor.PRIMARY_TEXT_COLOR;
            lblPowers.FontFamily = Servant.GetFont("Regular");
            // This checks the application type, not the node type. When neither condition holds
            // the label is created but never added, so CreatePowerDescription still writes text
            // that is not shown.
            if (Servant.GetApplicationType() == Servant.FOOD_TYPE || (Servant.GetApplicationType() == Servant.LAUNDRY_TYPE && Servant.oCurrentPricelistData.bViewPowerLaundry)) 
                stlProductContainer.Children.Add(lblPowers);


            // Dimensions
            lblDimensions = new Label();
            lblDimensions.HorizontalTextAlignment = TextAlignment.Center;
            lblDimensions.VerticalTextAlignment = TextAlignment.Center;
            lblDimensions.HorizontalOptions = LayoutOptions.FillAndExpand;
            lblDimensions.FontSize = Device.GetNamedSize(NamedSize.Default, new Label());
            lblDimensions.TextColor = SytavioColor.PRIMARY_TEXT_COLOR;
            lblDimensions.FontFamily = Servant.GetFont("Regular");
            // Dimensions are always placed in the layout; the label stays blank until attributes
            // load.
            stlProductContainer.Children.Add(lblDimensions);

            // Product price
            lblPrice = new Label();
            lblPrice.HorizontalTextAlignment = TextAlignment.Center;
            lblPrice.VerticalTextAlignment = TextAlignment.Center;
            lblPrice.HorizontalOptions = LayoutOptions.FillAndExpand;
            // EndAndExpand lets the price take the leftover vertical space and sit at the end of
            // the block.
            lblPrice.VerticalOptions = LayoutOptions.EndAndExpand;
            lblPrice.FontSize = Device.GetNamedSize(NamedSize.Large, new Label());
            lblPrice.TextColor = SytavioColor.PRIMARY_TEXT_COLOR;
            lblPrice.FontFamily = Servant.GetFont("Semibold");
            lblPrice.MinimumWidthRequest = 300;

            // A zero price shows nothing. Any other value is the currency symbol, a space and the
            // "n2" format, which uses the current culture's group separators and two decimals,
            // e.g. 1234.5 gives "1,234.50" under en-US.
            if (oPricelistProductData.fPrice == 0)
            {
                lblPrice.Text = "";
            }
            else {
                lblPrice.Text = Servant.sCurrentCurrencySymbol + " " + oPricelistProductData.fPrice.ToString("n2");
            }
            stlProductContainer.Children.Add(lblPrice);

            // Tag row holding up to two attribute labels; it is added even when both flags are
            // false and it is empty.
            StackLayout stlAttributesContainer = new StackLayout();
            stlAttributesContainer.Orientation = StackOrientation.Horizontal;

            if (oPricelistProductData.bConnectable)
            {
                // Tag shown only when the product is flagged connectable.
                stlAttributesContainer.Children.Add(Servant.CreateAttributeLabel(Servant.GetTranslation("Connectable")));
            }

            if (oPricelistProductData.bQualifiesForIndustry40)
            {
                // The "4.0" translation key becomes a tag when bQualifiesForIndustry40 is set.
                stlAttributesContainer.Children.Add(Servant.CreateAttributeLabel(Servant.GetTranslation("4.0")));
            }

            stlProductContainer.Children.Add(stlAttributesContainer);

            // Add product info into container
            stlContainer.Children.Add(stlProductContainer);
        }

        /// <summary>
        /// Tablet layout: the image on the left, then a middle column holding a top row (code and
        /// model on the left, price pushed right), description, power, dimensions and tags. Text
        /// and visibility rules match CreatePhoneProduct; only the alignment and nesting differ.
        /// </summary>
        private void CreateTabletProduct()
        {
            stlProductContainer = new StackLayout();
            stlProductContainer.Orientation = StackOrientation.Horizontal;
            stlProductContainer.HorizontalOptions = LayoutOptions.FillAndExpand;
            stlProductContainer.VerticalOptions = LayoutOptions.Start;

            // Product image
            imgProduct = new Image();
            imgProduct.HeightRequest = Servant.CalculateForDevice(Servant.PAGE_PRODUCT_IMAGE_WIDTH);
            imgProduct.WidthRequest = Servant.CalculateForDevice(Servant.PAGE_PRODUCT_IMAGE_HEIGTH);
            imgProduct.Aspect = Aspect.AspectFit;
            stlProductContainer.Children.Add(imgProduct);

            // Product intCode and commModel
            StackLayout stlIntCodeCommModelContainer = new StackLayout();
            stlIntCodeCommModelContainer.Orientation = StackOrientation.Vertical;
            stlIntCodeCommModelContainer.VerticalOptions = LayoutOptions.Center;
            stlIntCodeCommModelContainer.MinimumWidthRequest = 200;

            // Product intCode
            lblIntCode = new Label();
            // Start alignment, not Center as on phones, because here the text sits in a
            // left-aligned column beside the image.
            lblIntCode.HorizontalTextAlignment = TextAlignment.Start;
            lblIntCode.VerticalTextAlignment = TextAlignment.Start;
            lblIntCode.HorizontalOptions = LayoutOptions.FillAndExpand;
            lblIntCode.FontSize = Device.GetNamedSize(NamedSize.Large, new Label());
            lblIntCode.TextColor = SytavioColor.PRIMARY_TEXT_COLOR;
            lblIntCode.FontFamily = Servant.GetFont("Semibold");
            // Same code rule as the phone layout: the PNC only for non-food nodes when
            // bViewPNCLaundry is set.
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
            stlIntCodeCommModelContainer.Children.Add(lblIntCode);

            // Product commercial model
            lblCommercialModel = new Label();
            lblCommercialModel.HorizontalTextAlignment = TextAlignment.Start;
            lblCommercialModel.VerticalTextAlignment = TextAlignment.Start;
            lblCommercialModel.HorizontalOptions = LayoutOptions.FillAndExpand;
            lblCommercialModel.FontSize = Device.GetNamedSize(NamedSize.Small, new Label());
            lblCommercialModel.TextColor = SytavioColor.PRIMARY_TEXT_COLOR;
            lblCommercialModel.FontFamily = Servant.GetFont("Regular");
            lblCommercialModel.Text = oPricelistProductData.sCommModel;
            stlIntCodeCommModelContainer.Children.Add(lblCommercialModel);
            stlProductContainer.Children.Add(stlIntCodeCommModelContainer);

            // Product price
            lblPrice = new Label();
            lblPrice.HorizontalTextAlignment = TextAlignment.End;
            lblPrice.VerticalTextAlignment = TextAlignment.Start;
            // EndAndExpand pushes the price to the right edge of the top row, opposite the code
            // and model.
            lblPrice.HorizontalOptions = LayoutOptions.EndAndExpand;
            lblPrice.FontSize = Device.GetNamedSize(NamedSize.Large, new Label());
            lblPrice.TextColor = SytavioColor.PRIMARY_TEXT_COLOR;
            lblPrice.FontFamily = Servant.GetFont("Semibold");
            lblPrice.MinimumWidthRequest = 300;

            // Same price rule as the phone layout: an empty label for zero, otherwise the symbol
            // plus the "n2" value.
            if (oPricelistProductData.fPrice == 0)
            {
                lblPrice.Text = "";
            }
            else {
                lblPrice.Text = Servant.sCurrentCurrencySymbol + " " + oPricelistProductData.fPrice.ToString("n2");
            }

            // Create middle container
            StackLayout oMiddleContainer = new StackLayout();
            oMiddleContainer.HorizontalOptions = LayoutOptions.FillAndExpand;
            oMiddleContainer.VerticalOptions = LayoutOptions.FillAndExpand;

            StackLayout oTopContainer = new StackLayout();
            oTopContainer.Orientation = StackOrientation.Horizontal;
            oTopContainer.HorizontalOptions = LayoutOptions.FillAndExpand;
            // 20 units above and 10 below separate the code and price row from the image top and
            // from the description.
            oTopContainer.Padding = new Thickness(0, 20, 0, 10);

            oTopContainer.Children.Add(stlIntCodeCommModelContainer);
            oTopContainer.Children.Add(lblPrice);
            oMiddleContainer.Children.Add(oTopContainer);

            // Product description
            lblDescription = new Label();
            lblDescription.HorizontalTextAlignment = TextAlignment.Start;
            lblDescription.VerticalTextAlignment = TextAlignment.Center;
            lblDescription.HorizontalOptions = LayoutOptions.FillAndExpand;
            lblDescription.FontSize = Device.GetNamedSize(NamedSize.Default, new Label());
            lblDescription.TextColor = SytavioColor.PRIMARY_TEXT_COLOR;
            lblDescription.FontFamily = Servant.GetFont("Regular");
            lblDescription.FormattedText = Servant.GetFormattedText(string.IsNullOrEmpty(oPricelistProductData.sDescription) ? oPricelistProductData.sProductDescription : oPricelistProductData.sDescription);
            oMiddleContainer.Children.Add(lblDescription);

            // Power
            lblPowers = new Label();
            lblPowers.HorizontalTextAlignment = TextAlignment.Start;
            lblPowers.VerticalTextAlignment = TextAlignment.Center;
            lblPowers.HorizontalOptions = LayoutOptions.FillAndExpand;
            lblPowers.FontSize = Device.GetNamedSize(NamedSize.Default, new Label());
            lblPowers.TextColor = SytavioColor.PRIMARY_TEXT_COLOR;
            lblPowers.FontFamily = Servant.GetFont("Regular");
            // Same visibility rule as the phone layout; the label is filled either way but only
            // shown for food, or laundry with bViewPowerLaundry.
            if (Servant.GetApplicationType() == Servant.FOOD_TYPE || (Servant.GetApplicationType() == Servant.LAUNDRY_TYPE && Servant.oCurrentPricelistData.bViewPowerLaundry))
                oMiddleContainer.Children.Add(lblPowers);

            // Dimensions
            lblDimensions = new Label();
            lblDimensions.HorizontalTextAlignment = TextAlignment.Start;
            lblDimensions.VerticalTextAlignment = TextAlignment.Center;
            lblDimensions.HorizontalOptions = LayoutOptions.FillAndExpand;
            lblDimensions.FontSize = Device.GetNamedSize(NamedSize.Default, new Label());
            lblDimensions.TextColor = SytavioColor.PRIMARY_TEXT_COLOR;
            lblDimensions.FontFamily = Servant.GetFont("Regular");
            oMiddleContainer.Children.Add(lblDimensions);

            StackLayout stlAttributesContainer = new StackLayout();
            stlAttributesContainer.Orientation = StackOrientation.Horizontal;

            if (oPricelistProductData.bConnectable)
            {
                stlAttributesContainer.Children.Add(Servant.CreateAttributeLabel(Servant.GetTranslation("Connectable")));
            }

            if (oPricelistProductData.bQualifiesForIndustry40)
            {
                stlAttributesContainer.Children.Add(Servant.CreateAttributeLabel(Servant.GetTranslation("4.0")));
            }

            oMiddleContainer.Children.Add(stlAttributesContainer);
            // The middle column is added after the image, so it appears to the image's right in
            // the horizontal block.
            stlProductContainer.Children.Add(oMiddleContainer);

            // Add product info into container
            stlContainer.Children.Add(stlProductContainer);

        }

        /// <summary>
        /// Builds the included accessory section: a colored title bar holding a label and a toggle
        /// icon, followed by a list. Both parts are appended to stlContainer and then hidden;
        /// OnAppearing makes them visible only if the product has included accessories.
        /// </summary>
        private void CreateListViewIncludedAccessory()
        {
            // Accessories
            // Title
            oIncludedAccessoryTitleContainer = new StackLayout();
            oIncludedAccessoryTitleContainer.Orientation = StackOrientation.Horizontal;
            oIncludedAccessoryTitleContainer.HorizontalOptions = LayoutOptions.FillAndExpand;
            oIncludedAccessoryTitleContainer.VerticalOptions = LayoutOptions.CenterAndExpand;

            // Title bar color follows the product's node type: the food color, the laundry color,
            // or the attribute background for any other type.
            if (oPricelistProductData.iNodeType == Servant.FOOD_TYPE)
            {
                oIncludedAccessoryTitleContainer.BackgroundColor = SytavioColor.FOOD_COLOR;
            }
            else if (oPricelistProductData.iNodeType == Servant.LAUNDRY_TYPE)
            {
                oIncludedAccessoryTitleContainer.BackgroundColor = SytavioColor.LAUNDRY_COLOR;
            }
            else
            {
                oIncludedAccessoryTitleContainer.BackgroundColor = SytavioColor.ATTRIBUTE_BACKGROUND_COLOR;
            }

            // SIZE 
            oIncludedAccessoryTitleContainer.HeightRequest = Servant.CalculateForDevice(15);
            oIncludedAccessoryTitleContainer.Padding = new Thickness(10, 0, 10, 0);

            lblIncludedAccessoryTitle = new Label();
            lblIncludedAccessoryTitle.HorizontalOptions = LayoutOptions.FillAndExpand;
            lblIncludedAccessoryTitle.VerticalOptions = LayoutOptions.Center;

            lblIncludedAccessoryTitle.FontSize = Device.GetNamedSize(NamedSize.Default, new Label());
            lblIncludedAccessoryTitle.TextColor = SytavioColor.TITLE_TEXT_COLOR;
            lblIncludedAccessoryTitle.FontFamily = Servant.GetFont("Semibold");
            lblIncludedAccessoryTitle.HorizontalTextAlignment = TextAlignment.Start;

            oIncludedAccessoryTitleContainer.Children.Add(lblIncludedAccessoryTitle);

            // Open button for this cell

            btnIncludedAccessoryOpenClose = new Image();
            // btnClose is shown while the list is open and btnOpen while it is closed; this start
            // icon matches blivIncludedAccessoryOpened being true.
            btnIncludedAccessoryOpenClose.Source = ImageSource.FromResource("PricelistMobile.Images.Button.btnClose.png", typeof(App));

            btnIncludedAccessoryOpenClose.WidthRequest = Servant.CalculateForDevice(10);
            btnIncludedAccessoryOpenClose.HeightRequest = Servant.CalculateForDevice(5);
            btnIncludedAccessoryOpenClose.HorizontalOptions = LayoutOptions.End;
            btnIncludedAccessoryOpenClose.Aspect = Aspect.AspectFit;

            TapGestureRecognizer oTapGestureRecognizerOpenClose = new TapGestureRecognizer();

            // If Servant.UserDoubleTap() returns true the tap is dropped. Otherwise the section
            // flips to the opposite of its current state and the shared Servant.bAlreadyTapped
            // flag is cleared, as OnToolBarClicked also does after handling a tap.
            oTapGestureRecognizerOpenClose.Tapped += (s, e) =>
            {
                if (Servant.UserDoubleTap())
                    return;

                // handle the tap
                SetListViewIncludedAccessoryOpened(!blivIncludedAccessoryOpened);
                Servant.bAlreadyTapped = false;
            };

            btnIncludedAccessoryOpenClose.GestureRecognizers.Add(oTapGestureRecognizerOpenClose);
            oIncludedAccessoryTitleContainer.Children.Add(btnIncludedAccessoryOpenClose);
            stlContainer.Children.Add(oIncludedAccessoryTitleContainer);

            livIncludedAccessory = new ListView();
            // Rows are built by UIAccessoryCell; the items are PricelistProductAccessoryData, as
            // the cast in OnAccessorySelection expects.
            livIncludedAccessory.ItemTemplate = new DataTemplate(typeof(UIAccessoryCell));
            livIncludedAccessory.SeparatorVisibility = SeparatorVisibility.Default;
            livIncludedAccessory.WidthRequest = (int)Servant.CalculateForDevice(Servant.LISTVIEW_NAVIGATION_WIDTH);

            // Pressed a product
            livIncludedAccessory.ItemSelected += OnAccessorySelection;

            livIncludedAccessory.BackgroundColor = Color.White;
            // The row height chosen here must match the constant OnAppearing multiplies by the
            // item count; otherwise the list's height request would not fit its rows inside the
            // outer scroll view.
            if (Device.Idiom != TargetIdiom.Phone)
            {
                livIncludedAccessory.RowHeight = (int)Servant.CalculateForDevice(Servant.LISTVIEW_ACCESSORY_ROW_HEIGTH);
            }
            else
            {
                livIncludedAccessory.RowHeight = (int)Servant.CalculateForDevice(Servant.LISTVIEW_ACCESSORY_ROW_HEIGTH_PHONE);
            }
            stlContainer.Children.Add(livIncludedAccessory);

            if (Servant.DESIGN_MODE)
            {
                livIncludedAccessory.BackgroundColor = Color.Yellow;
                lblIncludedAccessoryTitle.BackgroundColor = Color.Bisque;
            }
            // Hidden until OnAppearing confirms there is data; an empty section would otherwise
            // show a bare title bar.
            oIncludedAccessoryTitleContainer.IsVisible = false;
            livIncludedAccessory.IsVisible = false;
        }

        /// <summary>
        /// Sets the icon, the opened flag and the list's visibility together so they stay in step.
        /// The title bar stays visible so the user can tap it again to reopen the list.
        /// </summary>
        private void SetListViewIncludedAccessoryOpened(Boolean _bOpened)
        {
            if (!_bOpened)
            {
                btnIncludedAccessoryOpenClose.Source = ImageSource.FromResource("PricelistMobile.Images.Button.btnOpen.png", typeof(App));
                blivIncludedAccessoryOpened = false;
            }
            else
            {

                btnIncludedAccessoryOpenClose.Source = ImageSource.FromResource("PricelistMobile.Images.Button.btnClose.png", typeof(App));
                blivIncludedAccessoryOpened = true;
            }
            livIncludedAccessory.IsVisible = _bOpened;
        }

        /// <summary>
        /// Same structure as the included accessory section, except the list fills and expands in
        /// both directions instead of taking a fixed width request.
        /// </summary>
        private void CreateListViewOptionalAccessory()
        {
            // Accessories
            // Title
            oOptionalAccessoryTitleContainer = new StackLayout();
            oOptionalAccessoryTitleContainer.Orientation = StackOrientation.Horizontal;
            oOptionalAccessoryTitleContainer.HorizontalOptions = LayoutOptions.FillAndExpand;
            oOptionalAccessoryTitleContainer.VerticalOptions = LayoutOptions.CenterAndExpand;

            // The same node-type color rule as the other two title bars.
            if (oPricelistProductData.iNodeType == Servant.FOOD_TYPE)
            {
                oOptionalAccessoryTitleContainer.BackgroundColor = SytavioColor.FOOD_COLOR;
            }
            else if (oPricelistProductData.iNodeType == Servant.LAUNDRY_TYPE)
            {
                oOptionalAccessoryTitleContainer.BackgroundColor = SytavioColor.LAUNDRY_COLOR;
            }
            else
            {
                oOptionalAccessoryTitleContainer.BackgroundColor = SytavioColor.ATTRIBUTE_BACKGROUND_COLOR;
            }
            oOptionalAccessoryTitleContainer.HeightRequest = Servant.CalculateForDevice(15);
            oOptionalAccessoryTitleContainer.Padding = new Thickness(10, 0, 10, 0);

            lblOptionalAccessoryTitle = new Label();
            lblOptionalAccessoryTitle.HorizontalOptions = LayoutOptions.FillAndExpand;
            lblOptionalAccessoryTitle.VerticalOptions = LayoutOptions.Center;

            lblOptionalAccessoryTitle.FontSize = Device.GetNamedSize(NamedSize.Default, new Label());
            lblOptionalAccessoryTitle.TextColor = SytavioColor.TITLE_TEXT_COLOR;
            lblOptionalAccessoryTitle.FontFamily = Servant.GetFont("Semibold");
            lblOptionalAccessoryTitle.HorizontalTextAlignment = TextAlignment.Start;

            oOptionalAccessoryTitleContainer.Children.Add(lblOptionalAccessoryTitle);

            // Open button for this cell
            btnOptionalAccessoryOpenClose = new Image();
            btnOptionalAccessoryOpenClose.Source = ImageSource.FromResource("PricelistMobile.Images.Button.btnClose.png", typeof(App));

            btnOptionalAccessoryOpenClose.WidthRequest = Servant.CalculateForDevice(10);
            btnOptionalAccessoryOpenClose.HeightRequest = Servant.CalculateForDevice(5);
            btnOptionalAccessoryOpenClose.HorizontalOptions = LayoutOptions.End;
            btnOptionalAccessoryOpenClose.Aspect = Aspect.AspectFit;

            TapGestureRecognizer oTapGestureRecognizerOpenClose = new TapGestureRecognizer();

            // Same double-tap guard and flag reset as the included section, toggling the optional
            // list instead.
            oTapGestureRecognizerOpenClose.Tapped += (s, e) =>
            {
                if (Servant.UserDoubleTap())
                    return;

                // handle the tap
                SetListViewOptionalAccessoryOpened(!blivOptionalAccessoryOpened);
                Servant.bAlreadyTapped = false;
            };

            btnOptionalAccessoryOpenClose.GestureRecognizers.Add(oTapGestureRecognizerOpenClose);
            oOptionalAccessoryTitleContainer.Children.Add(btnOptionalAccessoryOpenClose);
            stlContainer.Children.Add(oOptionalAccessoryTitleContainer);

            livOptionalAccessory = new ListView();
            // Optional accessories reuse UIAccessoryCell and the same selection handler, so
            // picking one also opens its product page.
            livOptionalAccessory.ItemTemplate = new DataTemplate(typeof(UIAccessoryCell));
            livOptionalAccessory.SeparatorVisibility = SeparatorVisibility.Default;
            livOptionalAccessory.BackgroundColor = Color.White;

            // Pressed a product
            livOptionalAccessory.ItemSelected += OnAccessorySelection;

            livOptionalAccessory.VerticalOptions = LayoutOptions.FillAndExpand;
            livOptionalAccessory.HorizontalOptions = LayoutOptions.FillAndExpand;

            // Row height per idiom, matching the multiplier OnAppearing uses for this list's
            // height request.
            if (Device.Idiom != TargetIdiom.Phone)
            {
                livOptionalAccessory.RowHeight = (int)Servant.CalculateForDevice(Servant.LISTVIEW_ACCESSORY_ROW_HEIGTH);
            }
            else
            {
                livOptionalAccessory.RowHeight = (int)Servant.CalculateForDevice(Servant.LISTVIEW_ACCESSORY_ROW_HEIGTH_PHONE);
            }
            stlContainer.Children.Add(livOptionalAccessory);

            if (Servant.DESIGN_MODE)
            {
                livOptionalAccessory.BackgroundColor = Color.Yellow;
                lblOptionalAccessoryTitle.BackgroundColor = Color.Bisque;
            }
            // Hidden until OnAppearing finds optional accessories.
            oOptionalAccessoryTitleContainer.IsVisible = false;
            livOptionalAccessory.IsVisible = false;
        }

        /// <summary>
        /// Keeps the icon, blivOptionalAccessoryOpened and the list visibility consistent;
        /// OnAppearing calls it with false to start this section collapsed.
        /// </summary>
        private void SetListViewOptionalAccessoryOpened(Boolean _bOpened)
        {
            if (!_bOpened)
            {
                btnOptionalAccessoryOpenClose.Source = ImageSource.FromResource("PricelistMobile.Images.Button.btnOpen.png", typeof(App));
                blivOptionalAccessoryOpened = false;
            }
            else
            {

                btnOptionalAccessoryOpenClose.Source = ImageSource.FromResource("PricelistMobile.Images.Button.btnClose.png", typeof(App));
                blivOptionalAccessoryOpened = true;
            }
            livOptionalAccessory.IsVisible = _bOpened;
        }

        /// <summary>
        /// Builds the documents section in the same way as the accessory sections, but with
        /// UIDocumentCell rows and uneven row heights, and with selection routed to
        /// OnDocumentSelection.
        /// </summary>
        private void CreateListViewDocument()
        {
            oDocumentsTitleContainer = new StackLayout();
            oDocumentsTitleContainer.Orientation = StackOrientation.Horizontal;
            oDocumentsTitleContainer.HorizontalOptions = LayoutOptions.FillAndExpand;
            oDocumentsTitleContainer.VerticalOptions = LayoutOptions.CenterAndExpand;

            if (oPricelistProductData.iNodeType == Servant.FOOD_TYPE)
            {
                oDocumentsTitleContainer.BackgroundColor = SytavioColor.FOOD_COLOR;
            }
            else if (oPricelistProductData.iNodeType == Servant.LAUNDRY_TYPE)
            {
                oDocumentsTitleContainer.BackgroundColor = SytavioColor.LAUNDRY_COLOR;
            }
            else
            {
                oDocumentsTitleContainer.BackgroundColor = SytavioColor.ATTRIBUTE_BACKGROUND_COLOR;
            }
            // SIZE 
            oDocumentsTitleContainer.HeightRequest = Servant.CalculateForDevice(15);
            oDocumentsTitleContainer.Padding = new Thickness(10, 0, 10, 0);

            lblDocumentsTitle = new Label();
            lblDocumentsTitle.HorizontalOptions = LayoutOptions.FillAndExpand;
            lblDocumentsTitle.VerticalOptions = LayoutOptions.Center;

            lblDocumentsTitle.FontSize = Device.GetNamedSize(NamedSize.Default, new Label());
            lblDocumentsTitle.TextColor = SytavioColor.TITLE_TEXT_COLOR;
            lblDocumentsTitle.FontFamily = Servant.GetFont("Semibold");
            lblDocumentsTitle.HorizontalTextAlignment = TextAlignment.Start;

            oDocumentsTitleContainer.Children.Add(lblDocumentsTitle);

            // Open button for this cell
            btnDocumentsOpenClose = new Image();
            // Starts with the btnClose icon, matching blivDocumentsOpened being true.
            btnDocumentsOpenClose.Source = ImageSource.FromResource("PricelistMobile.Images.Button.btnClose.png", typeof(App));

            btnDocumentsOpenClose.WidthRequest = Servant.CalculateForDevice(10);
            btnDocumentsOpenClose.HeightRequest = Servant.CalculateForDevice(5);
            btnDocumentsOpenClose.HorizontalOptions = LayoutOptions.End;
            btnDocumentsOpenClose.Aspect = Aspect.AspectFit;

            TapGestureRecognizer oTapGestureRecognizerOpenClose = new TapGestureRecognizer();

            // Same double-tap guard and flag reset as the accessory sections, toggling the
            // documents list.
            oTapGestureRecognizerOpenClose.Tapped += (s, e) =>
            {
                if (Servant.UserDoubleTap())
                    return;

                // handle the tap
                SetListViewDocumentsOpened(!blivDocumentsOpened);
                Servant.bAlreadyTapped = false;
            };

            btnDocumentsOpenClose.GestureRecognizers.Add(oTapGestureRecognizerOpenClose);
            oDocumentsTitleContainer.Children.Add(btnDocumentsOpenClose);
            stlContainer.Children.Add(oDocumentsTitleContainer);

            livDocuments = new ListView();
            livDocuments.ItemTemplate = new DataTemplate(typeof(UIDocumentCell));
            livDocuments.SeparatorVisibility = SeparatorVisibility.Default;
            // Uneven rows let each document cell size itself to its content, since no fixed
            // RowHeight is set here.
            livDocuments.HasUnevenRows = true;
            livDocuments.WidthRequest = (int)Servant.CalculateForDevice(Servant.LISTVIEW_NAVIGATION_WIDTH);

            // Pressed a document
            livDocuments.ItemSelected += OnDocumentSelection;

            livDocuments.BackgroundColor = Color.White;
            stlContainer.Children.Add(livDocuments);

            if (Servant.DESIGN_MODE)
            {
                livDocuments.BackgroundColor = Color.Yellow;
                lblDocumentsTitle.BackgroundColor = Color.Bisque;
            }
            oDocumentsTitleContainer.IsVisible = false;
            // Hidden until OnAppearing finds documents for the product.
            livDocuments.IsVisible = false;
        }

        /// <summary>
        /// Sets the documents icon, flag and list visibility together; the title bar stays visible
        /// for reopening.
        /// </summary>
        private void SetListViewDocumentsOpened(Boolean _bOpened)
        {
            if (!_bOpened)
            {
                btnDocumentsOpenClose.Source = ImageSource.FromResource("PricelistMobile.Images.Button.btnOpen.png", typeof(App));
                blivDocumentsOpened = false;
            }
            else
            {
                btnDocumentsOpenClose.Source = ImageSource.FromResource("PricelistMobile.Images.Button.btnClose.png", typeof(App));
                blivDocumentsOpened = true;
            }
            livDocuments.IsVisible = _bOpened;
        }

        /// <summary>
        /// Opens the chosen document in a WebViewPage. Clearing SelectedItem afterwards raises
        /// ItemSelected again with null, which the guard ignores; the clearing lets the same row be
        /// picked again, because ItemSelected does not fire when the selected item is selected
        /// again.
        /// </summary>
        public async void OnDocumentSelection(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null)
            {
                return; // has been set to null, do not 'process' tapped event
            }
            // The cast assumes ItemsSource holds PricelistDocumentData, as filled from
            // GetDocuments in OnAppearing.
            var oSelectedDocument = (PricelistDocumentData)e.SelectedItem;
            // The row is de-selected only after the push has completed.
            await Navigation.PushAsync(new WebViewPage(oSelectedDocument));
            ((ListView)sender).SelectedItem = null; // de-select the row

        }

        /// <summary>
        /// Looks up the full product for the accessory's sAccessory code and, if one is found,
        /// pushes a new page for it with the same navigation data, so accessory pages stack on top
        /// of each other. If no product is found nothing opens, but the row is still de-selected.
        /// </summary>
        public async void OnAccessorySelection(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null)
            {
                return; // has been set to null, do not 'process' tapped event
            }
            // The cast matches the items returned by GetIncludedAccessory and
            // GetOptionalAccessory.
            var selectedProductAccessory = (PricelistProductAccessoryData)e.SelectedItem;

            // This local variable hides the field of the same name, so the page's own product
            // stays unchanged.
            PricelistProductData oPricelistProductData = await App.Database.GetProduct(selectedProductAccessory.sAccessory);
            if (oPricelistProductData != null)
            {
                await Navigation.PushAsync(new PricelistProductPage(oPricelistNavigationData, oPricelistProductData));
            }
            ((ListView)sender).SelectedItem = null; // de-select the row
        }

        private void LocalizeInterface()
        {
        }

        /// <summary>
        /// Runs on every appearance: closes the side menu and records this page as
        /// Servant.oCurrentPage. Only on the first appearance does it load the image, attributes
        /// and the three lists. Because it is async void, the later steps run after each awaited
        /// call returns, and bFirstTime is cleared only after all of them.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();
            // Keeps the side menu closed whenever this page comes into view.
            Servant.oNavigationPage.IsPresented = false;
            Servant.oCurrentPage = this;
            if (bFirstTime)
            {
                // Online: a missing image file is downloaded and saved, and an existing one is
                // resolved to its local name; an empty name from either path leaves the image
                // blank.
                if (Servant.APP_ONLINE)
                {
                    String _sImageName = string.Empty;
                    if (!Servant.FileExist(Servant.IMAGE_FOLDER_NAME, oPricelistProductData.sPriFilePath))
                    {
                        _sImageName = await Servant.DownloadAndSaveImage(oPricelistProductData.sPriFilePath);
                    }
                    else {
                        _sImageName = Servant.ComposeFileName(Servant.IMAGE_FOLDER_NAME, oPricelistProductData.sPriFilePath);
                    }
                    if (!string.IsNullOrEmpty(_sImageName))
                    {
                        // The stream factory wraps the bytes that LoadImage returns for the
                        // resolved file name in a new MemoryStream.
                        imgProduct.Source = ImageSource.FromStream(() => new System.IO.MemoryStream(Servant.LoadImage(_sImageName)));
                    }
                }
                else {
                    // Offline: the image is read from sPriFilePath directly, with no download;
                    // null bytes leave the image blank.
                    byte[] _aImageBytes = Servant.LoadImage(oPricelistProductData.sPriFilePath);
                    if (_aImageBytes != null) {
                        // The bytes are read once; the factory wraps the same array in a new
                        // MemoryStream each time it is called.
                        imgProduct.Source = ImageSource.FromStream(() => new System.IO.MemoryStream(_aImageBytes));
                    }
                    
                }

                // Attributes are keyed by pricelist id and sIntCode, not the PNC; a null result
                // leaves the power and dimension labels empty.
                oPricelistProductAttributeData = await App.Database.GetProductAttributes(oPricelistProductData.iPriceListId, oPricelistProductData.sIntCode);

                if (oPricelistProductAttributeData != null)
                {
                    // Power is built before dimensions; the two methods write separate labels and
                    // do not depend on each other.
                    CreatePowerDescription();
                    CreateDimensionsDescription();
                }

                // Fill included accessory
                if (await App.Database.HasIncludedAccessory(oPricelistProductData))
                {
                    var lstIncludedAccessory = await App.Database.GetIncludedAccessory(oPricelistProductData);
                    livIncludedAccessory.ItemsSource = lstIncludedAccessory;
                    lblIncludedAccessoryTitle.Text = Servant.GetTranslation("Included Accessory");
                    oIncludedAccessoryTitleContainer.IsVisible = true;
                    livIncludedAccessory.IsVisible = true;
                    // Height is the row height constant times the item count, scaled once. E.g. a
                    // row constant of 40 and 3 accessories passes 120 to CalculateForDevice, so
                    // the list fits its rows inside the outer scroll view.
                    if (Device.Idiom == TargetIdiom.Phone)
                    {
                        livIncludedAccessory.HeightRequest = Servant.CalculateForDevice(Servant.LISTVIEW_ACCESSORY_ROW_HEIGTH_PHONE * lstIncludedAccessory.Count());
                    }
                    else {
                        livIncludedAccessory.HeightRequest = Servant.CalculateForDevice(Servant.LISTVIEW_ACCESSORY_ROW_HEIGTH * lstIncludedAccessory.Count());
                    }
                    dlivIncludedAccessoryHeight = livIncludedAccessory.HeightRequest;
                }
                else
                {
                    // Keeps the section hidden when there are no included accessories.
                    oIncludedAccessoryTitleContainer.IsVisible = false;
                    livIncludedAccessory.IsVisible = false;
                }

                // Fill optional accessory
                if (await App.Database.HasOptionalAccessory(oPricelistProductData))
                {
                    var lstOptionalAccessory = await App.Database.GetOptionalAccessory(oPricelistProductData);
                    livOptionalAccessory.ItemsSource = lstOptionalAccessory;
                    lblOptionalAccessoryTitle.Text = Servant.GetTranslation("Optional Accessory");
                    oOptionalAccessoryTitleContainer.IsVisible = true;
                    livOptionalAccessory.IsVisible = true;
                    if (Device.Idiom == TargetIdiom.Phone)
                    {
                        livOptionalAccessory.HeightRequest = Servant.CalculateForDevice(Servant.LISTVIEW_ACCESSORY_ROW_HEIGTH_PHONE * lstOptionalAccessory.Count());
                    }
                    else {
                        livOptionalAccessory.HeightRequest = Servant.CalculateForDevice(Servant.LISTVIEW_ACCESSORY_ROW_HEIGTH * lstOptionalAccessory.Count());
                    }
                    dlivOptionalAccessoryHeight = livOptionalAccessory.HeightRequest;
                    // The optional section is revealed and then collapsed at once: the title bar
                    // shows the btnOpen icon and the list stays hidden until tapped. The included
                    // and documents sections start expanded.
                    SetListViewOptionalAccessoryOpened(false);

                }
                else
                {
                    oOptionalAccessoryTitleContainer.IsVisible = false;
                    livOptionalAccessory.IsVisible = false;
                }

                // Fill documents
                if (await App.Database.HasDocuments(oPricelistProductData))
                {
                    // Documents follow the same pattern, but the tablet height depends on the
                    // platform.
                    var lstDocuments = await App.Database.GetDocuments(oPricelistProductData);
                    livDocuments.ItemsSource = lstDocuments;
                    lblDocumentsTitle.Text = Servant.GetTranslation("Documents");
                    oDocumentsTitleContainer.IsVisible = true;
                    livDocuments.IsVisible = true;
                    if (Device.Idiom == TargetIdiom.Phone)
                    {
                        // Phones reuse the accessory phone row constant for the document height,
                        // even though document rows are uneven.
                        livDocuments.HeightRequest = Servant.CalculateForDevice(Servant.LISTVIEW_ACCESSORY_ROW_HEIGTH_PHONE * lstDocuments.Count());
                    }
                    else {
                        // On UWP, 2 is added after the multiplication and before scaling, e.g. a
                        // row constant of 40 and 3 documents gives 122. A platform outside these
                        // three cases keeps its existing HeightRequest.
                        switch (Device.RuntimePlatform) { 
                            case Device.iOS: 
                                livDocuments.HeightRequest = Servant.CalculateForDevice(Servant.LISTVIEW_ACCESSORY_ROW_HEIGTH * lstDocuments.Count()) ;
                                break; 
                            case Device.Android:
                                livDocuments.HeightRequest = Servant.CalculateForDevice(Servant.LISTVIEW_ACCESSORY_ROW_HEIGTH * lstDocuments.Count());
                                break; 
                            case Device.UWP:
                                livDocuments.HeightRequest = Servant.CalculateForDevice(Servant.LISTVIEW_ACCESSORY_ROW_HEIGTH * lstDocuments.Count() + 2);
                                break; 
                        }
                    }
                    dlivDocumentsHeight = livDocuments.HeightRequest;

                }
                else
                {
                    oDocumentsTitleContainer.IsVisible = false;
                    livDocuments.IsVisible = false;
                }
            }

            // Cleared after the first pass, so later appearances only close the menu and set the
            // current page.
            bFirstTime = false;
        }

        /// <summary>
        /// Builds one line from the attribute row. Width, depth and height are added only when the
        /// width is nonzero, and depth and height are then printed even if they are zero. Weight
        /// and volume are each added when nonzero, with the unit written before the value.
        /// </summary>
        private void CreateDimensionsDescription() {
            string sValue = "";

            if (oPricelistProductAttributeData.fWidth != 0) {
                // E.g. width 800, depth 700 and height 850 give the translated "WxDxH", then "
                // 800x700x850 ", then the translated "mm".
                sValue += Servant.GetTranslation("WxDxH") + " " + oPricelistProductAttributeData.fWidth + "x" + oPricelistProductAttributeData.fDepth + "x" + 
                    oPricelistProductAttributeData.fHeight + " " + Servant.GetTranslation("mm") ;
            }
            if (oPricelistProductAttributeData.fWeightEurope != 0)
            {
                // Each later part begins with a space, so the text starts with a space whenever
                // the width is zero. E.g. weight 60 appends " kg 60 " using the translated unit.
                sValue = sValue + " " + Servant.GetTranslation("kg") + " " + oPricelistProductAttributeData.fWeightEurope.ToString() + " " ;
            }

            if (oPricelistProductAttributeData.fVolumeEurope != 0)
            {
                sValue = sValue + " " + Servant.GetTranslation("m³") + " " + oPricelistProductAttributeData.fVolumeEurope.ToString() + " ";
            }

            lblDimensions.Text = sValue;
        }

        /// <summary>
        /// Builds the power line in a fixed order: gas power, one electric power value, voltage,
        /// phases, then frequency with Hz. Numbers equal to 0 or -1 are skipped as absent, and each
        /// part ends with a space.
        /// </summary>
        private void CreatePowerDescription() {
            string sValue = "";

            // Electro/Gas
            if (oPricelistProductAttributeData.fPowerGas != 0 && oPricelistProductAttributeData.fPowerGas != -1)
            {
                // E.g. gas 12 gives "12 " followed by the translated "Gas" and a space.
                sValue = sValue + oPricelistProductAttributeData.fPowerGas.ToString() + " " + Servant.GetTranslation("Gas") + " ";
            }

            // Holds sLevel1 when it appears in Servant.lstLevelForPower; when it does,
            // fPowerSTDElek is shown instead of fPowerElek.
            string sLevel = string.Empty;

            // When the navigation data or the level list is null, sLevel stays empty and the
            // fPowerElek branch is used.
            if (oPricelistNavigationData != null && Servant.lstLevelForPower != null)
            {
                // Find returns the matching string, or null when no entry equals sLevel1; the
                // IsNullOrEmpty test below covers both null and empty.
                sLevel = Servant.lstLevelForPower.Find(x => x == oPricelistNavigationData.sLevel1);
            }

            if (!string.IsNullOrEmpty(sLevel))
            {
                if (oPricelistProductAttributeData.fPowerSTDElek != 0 && oPricelistProductAttributeData.fPowerSTDElek != -1)
                {
                    sValue = sValue + oPricelistProductAttributeData.fPowerSTDElek.ToString() + " " + Servant.GetTranslation("ElekW") + " ";
                }

            }
            else {
                // Used for every level that is not in the list, with the same 0 and -1 skip.
                if (oPricelistProductAttributeData.fPowerElek != 0 && oPricelistProductAttributeData.fPowerElek != -1)
                {
                    sValue = sValue + oPricelistProductAttributeData.fPowerElek.ToString() + " " + Servant.GetTranslation("ElekW") + " ";
                }

            }

            // Trim is used only for the emptiness test; the untrimmed value is what gets appended.
            if (!string.IsNullOrEmpty(oPricelistProductAttributeData.sVoltage.Trim()))
            {
                sValue = sValue + oPricelistProductAttributeData.sVoltage + " ";
            }

            if (!string.IsNullOrEmpty(oPricelistProductAttributeData.sPhases.Trim()))
            {
                sValue = sValue + oPricelistProductAttributeData.sPhases + " ";
            }

            if (!string.IsNullOrEmpty(oPricelistProductAttributeData.sFrequency.Trim()))
            {
                // E.g. the frequency "50" appends "50 " followed by the translated "Hz" and a
                // space.
                sValue = sValue + oPricelistProductAttributeData.sFrequency + " " + Servant.GetTranslation("Hz") + " ";
            }

            lblPowers.Text = sValue;
        }

        /// <summary>
        /// Handles top bar buttons. Only the "BACK" id does anything, popping this page; the shared
        /// tap flag is cleared after any id.
        /// </summary>
        private async void OnToolBarClicked(string _sButtonId)
        {
            if (Servant.UserDoubleTap())
                return;

            if (_sButtonId == "BACK")
            {
                await Navigation.PopAsync(); // back to product page
            }

            // Cleared whether or not a button id matched, so an unknown id does not leave the flag
            // set.
            Servant.bAlreadyTapped = false;

        }

        /// <summary>
        /// Copies the current width and height of oPage into oBody's size requests each time this
        /// handler runs.
        /// </summary>
        void ContentPage_SizeChanged(object sender, EventArgs e)
        {
            oBody.WidthRequest = oPage.Width;
            oBody.HeightRequest = oPage.Height;
        }
    }
}
