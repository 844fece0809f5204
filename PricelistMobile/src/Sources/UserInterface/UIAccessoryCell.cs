/*
 * Renders one row of an accessory list: a product image, the accessory code, a description, and
 * either a quantity or a price. The constructor builds the layout once, choosing a vertical phone
 * layout or a horizontal tablet layout, and the cell keeps references to its image and labels.
 * When the binding context changes, the cell stores the PricelistProductAccessoryData and asks the
 * list to re-measure the row. OnAppearing then loads the image from the local image folder, a
 * download or local bytes, and fills the labels from the stored data.
 */
using System;
using System.IO;
using PricelistMobile.Sources.Data;
using Xamarin.Forms;

namespace PricelistMobile.Sources.UserInterface
{
    /// <summary>
    /// The image and labels are created once per cell and reused for every item the list binds to
    /// it, so all per-item content is written in OnAppearing.
    /// </summary>
    public class UIAccessoryCell : ViewCell
    {
        #region [GLOBAL VARIABLES]
        private StackLayout stlCodeContainer;
        private Image imgProduct;
        private Label lblIntCode;
        private Label lblDescription;
        private Label lblQuantityPrice;
        private StackLayout stlCellContainer = new StackLayout();
        /// <summary>
        /// Item bound to the cell. It is set in OnBindingContextChanged and read in OnAppearing,
        /// and stays null until a binding context arrives, in which case OnAppearing does nothing.
        /// </summary>
        PricelistProductAccessoryData oPricelistProductAccessoryData;
        #endregion

        #region [CONSTRUCTOR]
        public UIAccessoryCell()
        {
            // These settings apply only to the container from the field initializer.
            // CreatePhoneCell and CreateTabletCell each assign a new StackLayout to
            // stlCellContainer, and that new one is what becomes View.
            stlCellContainer.Orientation = StackOrientation.Horizontal;
            stlCellContainer.WidthRequest = Servant.LISTVIEW_NAVIGATION_WIDTH;
            stlCellContainer.Padding = new Thickness(10, 2, 2, 10);

            InitializeView();
            // Must come after InitializeView so View receives the container built there.
            View = stlCellContainer;
        }
        #endregion

        #region [INITIALIZE VIEW]
        private void InitializeView()
        {
            // Phone and tablet layouts differ in orientation, alignment and code font size, but
            // both create the same fields, so the rest of the class works for either idiom.
            if (Device.Idiom == TargetIdiom.Phone)
            {
                CreatePhoneCell();
            }
            else
            {
                CreateTabletCell();
            }

            // Runs after the Create methods because it needs the labels they create; the colours
            // make each label's area visible while adjusting the layout.
            if (Servant.DESIGN_MODE)
            {
                lblIntCode.BackgroundColor = Color.Pink;
                lblDescription.BackgroundColor = Color.Bisque;
                lblQuantityPrice.BackgroundColor = Color.DimGray;
            }
        }
        #endregion

        #region [CREATE PHONE CELL]
        private void CreatePhoneCell()
        {
            // Vertical stack for phones: image on top, then the code, the code container, the
            // description and the quantity or price below each other.
            stlCellContainer = new StackLayout();
            stlCellContainer.Orientation = StackOrientation.Vertical;
            stlCellContainer.Padding = Servant.PRODUCT_CELL_PADDING_PHONE;
            stlCellContainer.HorizontalOptions = LayoutOptions.FillAndExpand;
            stlCellContainer.VerticalOptions = LayoutOptions.FillAndExpand;

            imgProduct = new Image();
            // Image size comes from the accessory constants scaled by Servant.CalculateForDevice
            // and is the same on phone and tablet.
            imgProduct.HeightRequest = Servant.CalculateForDevice(Servant.LISTVIEW_ACCESSORY_IMAGE_HEIGTH);
            imgProduct.WidthRequest = Servant.CalculateForDevice(Servant.LISTVIEW_ACCESSORY_IMAGE_WIDTH);
            imgProduct.Aspect = Aspect.AspectFit;
            stlCellContainer.Children.Add(imgProduct);

            //CODE CONTAINER 
            stlCodeContainer = new StackLayout();
            stlCodeContainer.Orientation = StackOrientation.Vertical;
            stlCodeContainer.VerticalOptions = LayoutOptions.FillAndExpand;
            stlCodeContainer.HorizontalOptions = LayoutOptions.FillAndExpand;
            //BIND CODE
            lblIntCode = new Label();
            lblIntCode.HorizontalTextAlignment = TextAlignment.Center;
            lblIntCode.VerticalTextAlignment = TextAlignment.Center;
            lblIntCode.HorizontalOptions = LayoutOptions.FillAndExpand;
            // Large named size for the code on phones; the tablet layout uses Default.
            lblIntCode.FontSize = Device.GetNamedSize(NamedSize.Large, new Label());
            lblIntCode.TextColor = SytavioColor.PRIMARY_TEXT_COLOR;
            lblIntCode.FontFamily = Servant.GetFont("Semibold");

            //PRODUCT SHORT DESCRIPTION
            lblDescription = new Label();
            lblDescription.HorizontalTextAlignment = TextAlignment.Center;
            lblDescription.VerticalTextAlignment = TextAlignment.Center;
            lblDescription.HorizontalOptions = LayoutOptions.FillAndExpand;
            lblDescription.VerticalOptions = LayoutOptions.FillAndExpand;
            lblDescription.FontSize = Device.GetNamedSize(NamedSize.Default, new Label());
            lblDescription.TextColor = SytavioColor.PRIMARY_TEXT_COLOR;
            lblDescription.FontFamily = Servant.GetFont("Regular");

            //OPTIONAL BOOLEAN
            lblQuantityPrice = new Label();
            lblQuantityPrice.HorizontalTextAlignment = TextAlignment.Center;
            lblQuantityPrice.VerticalTextAlignment = TextAlignment.Center;
            lblQuantityPrice.HorizontalOptions = LayoutOptions.FillAndExpand;
            // EndAndExpand pushes the quantity or price label toward the bottom of the free
            // vertical space.
            lblQuantityPrice.VerticalOptions = LayoutOptions.EndAndExpand;
            lblQuantityPrice.FontSize = Device.GetNamedSize(NamedSize.Default, new Label());
            lblQuantityPrice.TextColor = SytavioColor.PRIMARY_TEXT_COLOR;
            lblQuantityPrice.FontFamily = Servant.GetFont("Regular");

            // Insertion order is the top-to-bottom order on screen. On phones the code label is
            // added directly to the cell, while stlCodeContainer gets no children.
            stlCellContainer.Children.Add(lblIntCode);
            stlCellContainer.Children.Add(stlCodeContainer);
            stlCellContainer.Children.Add(lblDescription);
            stlCellContainer.Children.Add(lblQuantityPrice);

            // Phone row height, scaled for the device and truncated to int for the cell's Height.
            Height = (int)Servant.CalculateForDevice(Servant.LISTVIEW_ACCESSORY_ROW_HEIGTH_PHONE);
            if (Device.RuntimePlatform == Device.iOS)
            {
                Height = (int)Servant.CalculateForDevice(Servant.LISTVIEW_ACCESSORY_ROW_HEIGTH_PHONE);
            }
        }
        #endregion

        #region [CREATE TABLET CELL]
        private void CreateTabletCell()
        {
            stlCellContainer = new StackLayout();
            // Horizontal row for tablets, with 20 units between the image, code column,
            // description and quantity or price.
            stlCellContainer.Orientation = StackOrientation.Horizontal;
            stlCellContainer.Padding = new Thickness(Servant.PRODUCT_CELL_PADDING);
            stlCellContainer.Spacing = 20;

            imgProduct = new Image();
            imgProduct.HeightRequest = Servant.CalculateForDevice(Servant.LISTVIEW_ACCESSORY_IMAGE_HEIGTH);
            imgProduct.WidthRequest = Servant.CalculateForDevice(Servant.LISTVIEW_ACCESSORY_IMAGE_WIDTH);
            imgProduct.Aspect = Aspect.AspectFit;
            stlCellContainer.Children.Add(imgProduct);

            //CODE CONTAINER 
            stlCodeContainer = new StackLayout();
            stlCodeContainer.Orientation = StackOrientation.Vertical;
            stlCodeContainer.VerticalOptions = LayoutOptions.FillAndExpand;
            // The minimum width keeps the code column from collapsing while the description takes
            // the free space.
            stlCodeContainer.MinimumWidthRequest = 200;
            //BIND CODE
            lblIntCode = new Label();
            lblIntCode.HorizontalTextAlignment = TextAlignment.Center;
            lblIntCode.VerticalTextAlignment = TextAlignment.Start;
            lblIntCode.HorizontalOptions = LayoutOptions.FillAndExpand;
            lblIntCode.FontSize = Device.GetNamedSize(NamedSize.Default, new Label());
            lblIntCode.TextColor = SytavioColor.PRIMARY_TEXT_COLOR;
            lblIntCode.FontFamily = Servant.GetFont("Semibold");
            // On tablets the code label sits inside stlCodeContainer, unlike in the phone layout.
            stlCodeContainer.Children.Add(lblIntCode);
            stlCellContainer.Children.Add(stlCodeContainer);

            //PRODUCT SHORT DESCRIPTION
            lblDescription = new Label();
            lblDescription.HorizontalTextAlignment = TextAlignment.Start;
            lblDescription.VerticalTextAlignment = TextAlignment.Start;
            lblDescription.HorizontalOptions = LayoutOptions.FillAndExpand;
            lblDescription.VerticalOptions = LayoutOptions.FillAndExpand;
            lblDescription.FontSize = Device.GetNamedSize(NamedSize.Default, new Label());
            lblDescription.TextColor = SytavioColor.PRIMARY_TEXT_COLOR;
            lblDescription.FontFamily = Servant.GetFont("Regular");
            stlCellContainer.Children.Add(lblDescription);

            //OPTTIONAL ACCESSORY /QUANTITY
            lblQuantityPrice = new Label();
            // Right-aligned and at least 200 wide so that quantities and prices line up at the
            // row's right edge.
            lblQuantityPrice.HorizontalTextAlignment = TextAlignment.End;
            lblQuantityPrice.VerticalTextAlignment = TextAlignment.Start;
            lblQuantityPrice.HorizontalOptions = LayoutOptions.FillAndExpand;
            lblQuantityPrice.FontSize = Device.GetNamedSize(NamedSize.Default, new Label());
            lblQuantityPrice.TextColor = SytavioColor.PRIMARY_TEXT_COLOR;
            lblQuantityPrice.FontFamily = Servant.GetFont("Regular");
            lblQuantityPrice.MinimumWidthRequest = 200;

            stlCellContainer.Children.Add(lblQuantityPrice);
        }
        #endregion

        #region [EVENTS OF THE VIEWCELL]
        protected override void OnBindingContextChanged()
        {
            // A BindingContext of another type throws InvalidCastException here. A null context
            // stores null, and OnAppearing then skips filling the cell.
            oPricelistProductAccessoryData = (PricelistProductAccessoryData)BindingContext;
            base.OnBindingContextChanged();
            // Asks the containing list to re-measure this row after its data changed.
            ForceUpdateSize();
        }

        /// <summary>
        /// Runs each time the row appears. The image is resolved first, so because of the await the
        /// labels are filled only after any download completes.
        /// </summary>
        protected async override void OnAppearing()
        {
            if (oPricelistProductAccessoryData != null)
            {
                if (!String.IsNullOrEmpty(oPricelistProductAccessoryData.sPriFilePath))
                {

                    // When online, a file already in IMAGE_FOLDER_NAME is reused; otherwise the
                    // image is downloaded and saved. The returned name is then read back from
                    // disk.
                    if (Servant.APP_ONLINE)
                    {
                        string _sImageName = String.Empty;
                        if (!Servant.FileExist(Servant.IMAGE_FOLDER_NAME, oPricelistProductAccessoryData.sPriFilePath))
                        {
                            _sImageName = await Servant.DownloadAndSaveImage(oPricelistProductAccessoryData.sPriFilePath);
                        }
                        else
                        {
                            _sImageName = Servant.ComposeFileName(Servant.IMAGE_FOLDER_NAME, oPricelistProductAccessoryData.sPriFilePath);
                        }                           

                        if(!String.IsNullOrEmpty(_sImageName))
                         {
                             // The stream factory reads the file again whenever the image source
                             // opens it, so the file must still exist at that time.
                             imgProduct.Source = ImageSource.FromStream(() => new MemoryStream(  Servant.LoadImage(_sImageName)));
                         }
                    }
                    else
                    {
                        // When offline, the stored path is passed straight to LoadImage; a null
                        // result leaves the current image unchanged.
                        byte[] _aImageBytes = Servant.LoadImage(oPricelistProductAccessoryData.sPriFilePath);
                        if (_aImageBytes != null)
                        {
                            imgProduct.Source = ImageSource.FromStream(() => new MemoryStream(_aImageBytes));
                        }
                    }
                }

                lblIntCode.Text = oPricelistProductAccessoryData.sAccessory;

                // Uses sDescription and falls back to sAccessoryDescription when it is null or
                // empty.
                var sDescription = String.IsNullOrEmpty(oPricelistProductAccessoryData.sDescription) ? oPricelistProductAccessoryData.sAccessoryDescription : oPricelistProductAccessoryData.sDescription;
                // Truncation happens only on iOS phones. For example, with a limit of 40, a
                // 55-character description becomes its first 40 characters plus " ...".
                if (Device.RuntimePlatform == Device.iOS && Device.Idiom == TargetIdiom.Phone && sDescription.Length > Servant.IOS_MAX_ACCESSORY_DESCRIPTION_LENGTH)
                {
                    sDescription = sDescription.Substring(0, Servant.IOS_MAX_ACCESSORY_DESCRIPTION_LENGTH) + " ...";
                }

                lblDescription.Text = sDescription;

                // Required accessories show a translated quantity, e.g. "Quantity: 3"; optional
                // ones show a price instead.
                if (!oPricelistProductAccessoryData.bOptional)
                {
                    lblQuantityPrice.Text = Servant.GetTranslation("Quantity:") + " " + oPricelistProductAccessoryData.iQty.ToString();
                }
                else
                {
                    // An optional accessory with price 0 shows an empty label instead of a zero
                    // price.
                    if (oPricelistProductAccessoryData.fPrice == 0)
                    {
                        lblQuantityPrice.Text = "";
                    }
                    else
                    {
                        // "n2" formats with group separators and two decimals in the current
                        // culture, e.g. 1234.5 becomes "1,234.50" under en-US. The result is
                        // prefixed by the current currency symbol and a space.
                        lblQuantityPrice.Text = Servant.sCurrentCurrencySymbol + " " + oPricelistProductAccessoryData.fPrice.ToString("n2");
                    }
                }
            }
        }
        #endregion
    }
}
