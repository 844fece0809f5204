/*
 * Builds one list row showing a product's image, codes, description, price and attribute tags. The
 * constructor picks a vertical phone layout, or a horizontal layout for any other idiom, builds
 * every control once, and sets the outer stack as the cell's View. When the binding context
 * changes, the product data is pulled from the bound model and kept in a field. OnAppearing then
 * fills the controls from that field, so the context must be set before the cell appears for
 * anything to show. OnAppearing can run again for the same cell, so the attribute row is cleared
 * each time before tags are added.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using PricelistMobile.Sources.Model;
using PricelistMobile.Sources.Data;

namespace PricelistMobile.Sources.UserInterface
{
    /**
    * [UIProductCell]: Used in the ProductItemsPage as the Cell for the ListView oProductList
    */
    public class UIProductCell : ViewCell
    {
        /** ================================= Variable declarations ================================= */
        //controls
        private StackLayout stlCellContainer;
        private StackLayout stlCodeContainer;
        /// <summary>
        /// Only CreateTabletCell assigns this; on phones it stays null and the description label
        /// sits directly in the outer container.
        /// </summary>
        private StackLayout stlDescriptionContainer;
        /// <summary>
        /// Both layouts create this row, but in different places: last in the outer column on
        /// phones, under the description on tablets.
        /// </summary>
        private StackLayout stlAttributeContainer;
        private Image imgProduct;
        /// <summary>
        /// Both layout methods must assign every label and the image, because InitializeView's
        /// design-mode colouring and OnAppearing use them without null checks.
        /// </summary>
        private Label lblIntCode;
        private Label lblCommercialModel;
        private Label lblDescription;
        private Label lblPrice;

        //transfer values
        private PricelistProductListModel oProductlistModel;
        /// <summary>
        /// Set from the bound model in OnBindingContextChanged; it is null when the context or the
        /// model's data is null, and then OnAppearing leaves every control as it is.
        /// </summary>
        private PricelistProductData oPricelistProductData; //PriFilePath
        
        /** ================================= Constructor ================================= */
        public UIProductCell()
        {
            // Must run before the View assignment, because stlCellContainer only exists once one
            // of the layout methods has built it.
            InitializeView();
            View = stlCellContainer;
        }

        /** Initialize */
        private void InitializeView() {
            // Any idiom other than Phone, such as tablet or desktop, gets the horizontal tablet
            // layout.
            if (Device.Idiom != TargetIdiom.Phone)
            {
                CreateTabletCell();
            }
            else {
                CreatePhoneCell();
            }

            // Runs after the layout method so the labels exist; each label gets its own background
            // colour.
            if (Servant.DESIGN_MODE) {
                lblIntCode.BackgroundColor = Color.Pink;
                lblCommercialModel.BackgroundColor = Color.Chartreuse;
                lblDescription.BackgroundColor = Color.Bisque;
                lblPrice.BackgroundColor = Color.DimGray;
            }
        }

        /*
         * For mobile phones
         */
        private void CreatePhoneCell() {
            //Outer layer
            stlCellContainer = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = Servant.PRODUCT_CELL_PADDING_PHONE,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            //Image
            imgProduct = new Image
            {
                WidthRequest = Servant.CalculateForDevice(Servant.LISTVIEW_PRODUCT_IMAGE_WIDTH_PHONE),
                HeightRequest = Servant.CalculateForDevice(Servant.LISTVIEW_PRODUCT_IMAGE_HEIGTH_PHONE),
                Aspect = Aspect.AspectFit
            };
            // The outer stack is vertical, so the order of Add calls gives the top-to-bottom
            // order: image, codes, description, price, attributes.
            stlCellContainer.Children.Add(imgProduct); //Show
            //Codes
            stlCodeContainer = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // Text is set in OnAppearing: on phones with a translated "Code:" prefix, either the
            // internal code or the PNC.
            lblIntCode = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Large, new Label()),
                TextColor = SytavioColor.PRIMARY_TEXT_COLOR,
                FontFamily = Servant.GetFont("Semibold")
            };
            stlCodeContainer.Children.Add(lblIntCode); //Show
            lblCommercialModel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Small, new Label()),
                TextColor = SytavioColor.PRIMARY_TEXT_COLOR,
                FontFamily = Servant.GetFont("Regular")
            };
            stlCodeContainer.Children.Add(lblCommercialModel);
            // The code stack is added only after both of its labels, so the two lines stay grouped
            // under the image.
            stlCellContainer.Children.Add(stlCodeContainer); //Show
            //Description        
            lblDescription = new Label {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Default, new Label()),
                TextColor = SytavioColor.PRIMARY_TEXT_COLOR,
                FontFamily = Servant.GetFont("Semibold")
            };
            // FillAndExpand lets the description take the spare height, and the price's
            // EndAndExpand below pushes it toward the bottom of the cell.
            stlCellContainer.Children.Add(lblDescription); //Show
            //Price
            lblPrice = new Label {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Large, new Label()),
                TextColor = SytavioColor.PRIMARY_TEXT_COLOR,
                FontFamily = Servant.GetFont("Semibold")
            };
            stlCellContainer.Children.Add(lblPrice); //Show
            //Attributes
            stlAttributeContainer = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };
            // The attribute row starts empty and only gets tag labels in OnAppearing.
            stlCellContainer.Children.Add(stlAttributeContainer); //Show
        }

        /*
         * For tablets
         */
        private void CreateTabletCell()
        {
            //Outer layer
            stlCellContainer = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(Servant.PRODUCT_CELL_PADDING),
                Spacing = 20
            };
            //Image
            imgProduct = new Image
            {
                HeightRequest = Servant.CalculateForDevice(Servant.LISTVIEW_PRODUCT_IMAGE_WIDTH),
                WidthRequest = Servant.CalculateForDevice(Servant.LISTVIEW_PRODUCT_IMAGE_HEIGTH),
                Aspect = Aspect.AspectFit
            };
            // The outer stack is horizontal here, so the columns run left to right: image, codes,
            // description with attributes, price.
            stlCellContainer.Children.Add(imgProduct);
            //Codes
            stlCodeContainer = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                MinimumWidthRequest = 200
            };
            lblIntCode = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Large, new Label()),
                TextColor = SytavioColor.PRIMARY_TEXT_COLOR,
                FontFamily = Servant.GetFont("Semibold")
            };
            stlCodeContainer.Children.Add(lblIntCode);
            lblCommercialModel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Small, new Label()),
                TextColor = SytavioColor.PRIMARY_TEXT_COLOR,
                FontFamily = Servant.GetFont("Regular")
            };
            stlCodeContainer.Children.Add(lblCommercialModel);
            // The minimum width of 200 on the code, description and price columns holds them at a
            // set width when the row is narrow.
            stlCellContainer.Children.Add(stlCodeContainer);
            //Description
            stlDescriptionContainer = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                MinimumWidthRequest = 200
            };
            lblDescription = new Label
            {
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Default, new Label()),
                TextColor = SytavioColor.PRIMARY_TEXT_COLOR,
                FontFamily = Servant.GetFont("Regular")
            };
            stlDescriptionContainer.Children.Add(lblDescription);
            stlAttributeContainer = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };
            // On tablets the attribute tags sit below the description text, inside the same
            // column.
            stlDescriptionContainer.Children.Add(stlAttributeContainer);
            stlCellContainer.Children.Add(stlDescriptionContainer);
            //Price
            lblPrice = new Label
            {
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Large, new Label()),
                TextColor = SytavioColor.PRIMARY_TEXT_COLOR,
                FontFamily = Servant.GetFont("Semibold"),
                MinimumWidthRequest = 200
            };
            // The price is the last column and is right-aligned with TextAlignment.End.
            stlCellContainer.Children.Add(lblPrice);
        }

        /** ================================= do on actions ================================= */

        /** [OnBindingContextChanged]: Do on change of the binding context */
        protected override void OnBindingContextChanged()
        {
            //Cast the general model to a specific.
            oProductlistModel = (PricelistProductListModel)BindingContext;
            // A hard cast: a null context gives null and the ?. passes null on, but a context of
            // any other type throws InvalidCastException.
            oPricelistProductData = oProductlistModel?.oPricelistProductData;
            // The fields are updated before the base handler runs, so anything triggered by the
            // base call sees the new product.
            base.OnBindingContextChanged();
        }

        /** [OnAppearing]: Do on appearing of Cell */
        protected async override void OnAppearing()
        {
            // With no product data the whole fill-in is skipped, so labels keep whatever text they
            // had before.
            if (oPricelistProductData != null)
            {
                //Check for, gets and assigns image source
                if (!String.IsNullOrEmpty(oPricelistProductData.sPriFilePath)) {
                    // Online, an image that is already in the image folder is reused and a missing
                    // one is downloaded first; offline, nothing is fetched.
                    if (Servant.APP_ONLINE)
                    {
                        string _sImageName = string.Empty;

                        //Checks if Image in folder exists
                        if (!Servant.FileExist(Servant.IMAGE_FOLDER_NAME, oPricelistProductData.sPriFilePath))
                        {
                            // The download returns the saved file name; an empty result means
                            // there is no image, and the Source is then not set.
                            _sImageName = await Servant.DownloadAndSaveImage(oPricelistProductData.sPriFilePath);
                        }
                        else
                        {
                            // The cached file's name is built from the image folder and the
                            // product path, the same pair used by the FileExist check.
                            _sImageName = Servant.ComposeFileName(Servant.IMAGE_FOLDER_NAME, oPricelistProductData.sPriFilePath);
                        }

                        if (!string.IsNullOrEmpty(_sImageName)) {
                            // The lambda is a stream factory, so the file is read when the image
                            // source asks for the stream, not at this line.
                            imgProduct.Source = ImageSource.FromStream(() => new System.IO.MemoryStream(Servant.LoadImage(_sImageName)));
                        }
                    }
                    else
                    {
                        // Offline, the bytes are loaded from sPriFilePath as given, without the
                        // folder check or ComposeFileName; a null result leaves the image unset.
                        byte[] _aImageBytes = Servant.LoadImage(oPricelistProductData.sPriFilePath);
                        if (_aImageBytes != null)
                        {
                            // The bytes are read once here, and each call to the factory wraps the
                            // same array in a new MemoryStream.
                            imgProduct.Source = ImageSource.FromStream(() => new System.IO.MemoryStream(_aImageBytes));
                        }
                    }
                }
                
                //Populate labels
                if (Device.Idiom == TargetIdiom.Phone)
                {
                    // Food items always show the internal code; other items show the PNC when the
                    // current pricelist's bViewPNCLaundry flag is set, and the internal code
                    // otherwise.
                    if (oPricelistProductData.iNodeType == Servant.FOOD_TYPE) {
                        lblIntCode.Text = Servant.GetTranslation("Code:") + " " + oPricelistProductData.sIntCode;
                    }
                    else if (Servant.oCurrentPricelistData.bViewPNCLaundry) {
                        lblIntCode.Text = Servant.GetTranslation("Code:") + " " + oPricelistProductData.sPNC;
                    }
                    else {
                        lblIntCode.Text = Servant.GetTranslation("Code:") + " " + oPricelistProductData.sIntCode;
                    }
                    lblCommercialModel.Text = Servant.GetTranslation("Model:") + " " + oPricelistProductData.sCommModel;
                }
                else {
                    // Same code choice as on phones, but without the translated "Code:" and
                    // "Model:" prefixes, since on tablets the codes sit in their own column.
                    if (oPricelistProductData.iNodeType == Servant.FOOD_TYPE)
                    {
                        lblIntCode.Text = oPricelistProductData.sIntCode;
                    }
                    else if (Servant.oCurrentPricelistData.bViewPNCLaundry) {
                        lblIntCode.Text = oPricelistProductData.sPNC;
                    }
                    else {
                        lblIntCode.Text = oPricelistProductData.sIntCode;
                    }
                    lblCommercialModel.Text = oPricelistProductData.sCommModel;
                }

                //Add Attribute icons
                stlAttributeContainer.Children.Clear();
                // Tags are added in a fixed order, "Connectable" first and then "4.0", each only
                // when its flag is true.
                if (oPricelistProductData.bConnectable) {
                    stlAttributeContainer.Children.Add(Servant.CreateAttributeLabel(Servant.GetTranslation("Connectable")));
                }
                if (oPricelistProductData.bQualifiesForIndustry40) {
                    stlAttributeContainer.Children.Add(Servant.CreateAttributeLabel(Servant.GetTranslation("4.0")));
                }

                //Trim product description on ios for the mobile phone design mode in order to prevent an app crash
                string _sProductDescription = string.IsNullOrEmpty(oPricelistProductData.sDescription) 
                    ? oPricelistProductData.sProductDescription : oPricelistProductData.sDescription; 
                // sDescription takes precedence, and sProductDescription is used only when
                // sDescription is null or empty. The shortening applies only to iOS phones.
                if (Device.RuntimePlatform == "iOS" && Device.Idiom == TargetIdiom.Phone && 
                    _sProductDescription.Length > Servant.IOS_MAX_PRODUCT_DESCRIPTION_LENGTH)
                {
                    // The result is the limit plus four characters; with a limit of 200, a
                    // 250-character text becomes its first 200 characters followed by " ...", 204
                    // in all.
                    _sProductDescription = _sProductDescription.Substring(0, Servant.IOS_MAX_PRODUCT_DESCRIPTION_LENGTH) + " ...";
                }
                //Calling a worker function to convert HTML tags in string information into formattedtext
                lblDescription.FormattedText = Servant.GetFormattedText(_sProductDescription);

                //Check if price is null, if so it is just set to empty, rather than showing 0 (mostly B2B pricelists)
                if (oPricelistProductData.fPrice == 0)
                {
                    // Only an exact zero is hidden; negative or other non-zero prices are still
                    // shown.
                    lblPrice.Text = "";
                }
                else { 
                // The "n2" format uses the current culture with group separators and two decimals;
                // for example, 1234.5 gives "1,234.50" under en-US, which then follows the
                // currency symbol and a space.
                lblPrice.Text = Servant.sCurrentCurrencySymbol + " " + oPricelistProductData.fPrice.ToString("n2");
                }
            }
        }
    }
}
