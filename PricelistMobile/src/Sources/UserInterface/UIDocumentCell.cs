/*
 * Shows one document that can be added to the outgoing mail: a preview image, a translated
 * document-type label and an add control. On UWP the add control is a plain Button, elsewhere a
 * tappable image. Both call Servant.AddDocumentToAttachmentList with the currently bound
 * PricelistDocumentData and then show a confirmation message. OnBindingContextChanged stores that
 * data, and OnAppearing chooses the preview image and label from its document type, loading
 * previews from the image cache, a download or local bytes.
 */
using System;
using PricelistMobile.Sources.Data;
using Xamarin.Forms;
using System.IO;

namespace PricelistMobile.Sources.UserInterface
{
    public class UIDocumentCell : ViewCell
    {
        #region [GLOBAL VARIABLES]
        private Image imgProduct;
        private Label lblDescription;
        private StackLayout stlCellContainer = new StackLayout();
        /// <summary>
        /// Set in OnBindingContextChanged and read by both add handlers and by OnAppearing.
        /// </summary>
        PricelistDocumentData oPricelistDocumentData;
        #endregion

        #region [CONSTRUCTOR]
        public UIDocumentCell()
        {            
            stlCellContainer.Orientation = StackOrientation.Horizontal;
            stlCellContainer.WidthRequest = Servant.LISTVIEW_NAVIGATION_WIDTH;
            stlCellContainer.Padding = new Thickness(10, 10, 20, 10);

            InitializeView();
            View = stlCellContainer;
        }
        #endregion

        #region [INITIALIZE VIEW]
        private void InitializeView()
        {
            imgProduct = new Image();
            // Preview size comes from the product image constants scaled by
            // Servant.CalculateForDevice.
            imgProduct.HeightRequest = Servant.CalculateForDevice(Servant.LISTVIEW_PRODUCT_IMAGE_WIDTH);
            imgProduct.WidthRequest = Servant.CalculateForDevice(Servant.LISTVIEW_PRODUCT_IMAGE_HEIGTH);
            imgProduct.Aspect = Aspect.AspectFit;
            stlCellContainer.Children.Add(imgProduct);

            lblDescription = new Label();            
            lblDescription.HorizontalTextAlignment = TextAlignment.Start;
            lblDescription.VerticalTextAlignment = TextAlignment.Center;
            lblDescription.HorizontalOptions = LayoutOptions.FillAndExpand;
            lblDescription.FontSize = Device.GetNamedSize(NamedSize.Default, new Label());
            lblDescription.TextColor = SytavioColor.PRIMARY_TEXT_COLOR;
            lblDescription.FontFamily = Servant.GetFont("Regular");
            lblDescription.WidthRequest = 300;
            stlCellContainer.Children.Add(lblDescription);

            // UWP gets a real Button with untranslated text; other platforms get an image button.
            // The design-mode colouring of the label is applied only in the non-UWP branch.
            if (Device.RuntimePlatform == Device.UWP)
            {
                Button _oButtonAddMail = new Button();
                _oButtonAddMail.Text = "Add Mail";
                _oButtonAddMail.Clicked += _oButtonAddMail_Clicked;
                stlCellContainer.Children.Add(_oButtonAddMail);
            }
            else
            {
                Image imgBtnAdd = new Image();
                imgBtnAdd.Source = ImageSource.FromResource("PricelistMobile.Images.Button.btnAddMail.png", typeof(App));
                imgBtnAdd.HeightRequest = Servant.CalculateForDevice(Servant.BUTTON_HEIGHT);
                imgBtnAdd.WidthRequest = Servant.CalculateForDevice(Servant.BUTTON_WIDTH);
                imgBtnAdd.Aspect = Aspect.AspectFit;
                imgBtnAdd.HorizontalOptions = LayoutOptions.EndAndExpand;

                var tapAdd = new TapGestureRecognizer();
                // Reads the bound item at tap time, so a reused cell adds whichever document it
                // currently shows.
                tapAdd.Tapped += async (s, e) =>
                {
                    Servant.AddDocumentToAttachmentList(oPricelistDocumentData);
                    await Servant.ShowMessageInfo(Servant.oCurrentPage, Servant.GetTranslation("Document added to mail."));
                };
                imgBtnAdd.GestureRecognizers.Add(tapAdd);

                if (Servant.DESIGN_MODE)
                {
                    lblDescription.BackgroundColor = Color.Bisque;
                }

                stlCellContainer.Children.Add(imgBtnAdd);
            }
            // Runs after the add control is in place, because the tablet height depends on which
            // control the platform uses.
            SetupForDevice();
        }

        /// <summary>
        /// UWP click path. ShowMessageInfo is called without await, so the handler returns without
        /// waiting for its task.
        /// </summary>
        private void _oButtonAddMail_Clicked(object sender, EventArgs e)
        {
            Servant.AddDocumentToAttachmentList(oPricelistDocumentData);
            Servant.ShowMessageInfo(Servant.oCurrentPage, Servant.GetTranslation("Document added to mail."));
        }

        private void SetupForDevice()
        {
            if (Device.Idiom == TargetIdiom.Phone)
            {
                stlCellContainer.Orientation = StackOrientation.Vertical;
                // Phones stack the image, label and add control vertically and use the phone row
                // height.
                Height = (int)Servant.CalculateForDevice(Servant.LISTVIEW_ACCESSORY_ROW_HEIGTH_PHONE);
                lblDescription.HorizontalTextAlignment = TextAlignment.Center;
            }
            else
            {
                if (Device.RuntimePlatform == Device.UWP)
                {
                    // UWP tablets add 30 to the base row height before scaling, to make room for
                    // the button; e.g. a base of 100 is scaled as 130.
                    Height = (int)Servant.CalculateForDevice(Servant.LISTVIEW_ACCESSORY_ROW_HEIGTH+30); //Add button height
                }
                else
                {
                    Height = (int)Servant.CalculateForDevice(Servant.LISTVIEW_ACCESSORY_ROW_HEIGTH);
                }
            }
        }
        #endregion

        #region [EVENTS OF THE VIEWCELL]
        protected override void OnBindingContextChanged()
        {
            oPricelistDocumentData = (PricelistDocumentData)BindingContext;
            base.OnBindingContextChanged();
        }

        protected async override void OnAppearing()
        {
            if (oPricelistDocumentData != null)
            {                
                // MAD uses the bundled data-sheet image. Other types load the preview from cache,
                // download or local bytes, and fall back to no_image when no preview path is set.
                if (oPricelistDocumentData.sDocType == "MAD" )
                    imgProduct.Source = ImageSource.FromResource("PricelistMobile.Images.data_sheet.png", typeof(App));
                else if(!String.IsNullOrEmpty(oPricelistDocumentData.sFilePreviewPath))
                {
                    if (Servant.APP_ONLINE)
                    {
                        String _sImageName = String.Empty;
                        // A file already present in IMAGE_FOLDER_NAME is reused; only missing
                        // previews are downloaded and saved.
                        if (!Servant.FileExist(Servant.IMAGE_FOLDER_NAME, oPricelistDocumentData.sFilePreviewPath))
                        {
                            _sImageName = await Servant.DownloadAndSaveImage(oPricelistDocumentData.sFilePreviewPath);
                        }
                        else
                        {
                            _sImageName = Servant.ComposeFileName(Servant.IMAGE_FOLDER_NAME, oPricelistDocumentData.sFilePreviewPath);
                        }

                        if (!String.IsNullOrEmpty(_sImageName))
                        {
                            // The stream factory rereads the cached file whenever the image source
                            // is opened.
                            imgProduct.Source = ImageSource.FromStream(() => new MemoryStream(Servant.LoadImage(_sImageName)));
                        }
                    }
                    else
                    {
                        // When offline, the preview path is read directly; a null result leaves
                        // the image unchanged.
                        byte[] _aImageBytes = Servant.LoadImage(oPricelistDocumentData.sFilePreviewPath);
                        if (_aImageBytes != null)
                        {
                            imgProduct.Source = ImageSource.FromStream(() => new MemoryStream(_aImageBytes));
                        }
                    }
                }
                else
                {
                    imgProduct.Source = ImageSource.FromResource("PricelistMobile.Images.no_image.png", typeof(App));
                }
                    

                // Same mapping as the attachment cell, plus IDR for Installation Diagram. Unknown
                // types leave the label text untouched.
                if (oPricelistDocumentData.sDocType == "MAD" || oPricelistDocumentData.sDocType == "PDS")
                {
                    lblDescription.Text = Servant.GetTranslation("Data Sheet");
                }
                else if (oPricelistDocumentData.sDocType == "BR")
                {
                    lblDescription.Text = Servant.GetTranslation("Brochure");
                }
                else if (oPricelistDocumentData.sDocType == "CLF")
                {
                    lblDescription.Text = Servant.GetTranslation("Leaflet");
                }
                else if (oPricelistDocumentData.sDocType == "RAN")
                {
                    lblDescription.Text = Servant.GetTranslation("Range Overview");
                }
                else if (oPricelistDocumentData.sDocType == "IDR")
                {
                    lblDescription.Text = Servant.GetTranslation("Installation Diagram");
                }
            }
        }
        #endregion
    }
}
