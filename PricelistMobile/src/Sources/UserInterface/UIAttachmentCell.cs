/*
 * Shows one attachment queued for mail: a preview image, a translated document-type label and a
 * delete button. The layout is built once in the constructor. OnBindingContextChanged stores the
 * bound PricelistAttachmentData, and OnAppearing picks the preview and label from its document
 * type. Tapping delete, after confirmation, removes the item from the database and from
 * App.lstMailAttachment, then shows or hides the shared send-mail button and leaves the page when
 * no attachments remain.
 */
using System;
using PricelistMobile.Sources.Data;
using Xamarin.Forms;
using System.IO;
using System.Collections.Generic;

namespace PricelistMobile.Sources.UserInterface
{
    public class UIAttachmentCell : ViewCell
    {
        #region [GLOBAL VARIABLES]
        private Image imgProduct;
        private Label lblDescription;
        private StackLayout stlCellContainer = new StackLayout();
        PricelistAttachmentData oPricelistAttachmentData;
        #endregion

        #region [CONSTRUCTOR]
        public UIAttachmentCell()
        {            
            // Horizontal row by default; SetupForDevice switches it to vertical on phones.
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
            // Tablet row height; SetupForDevice overrides it on phones.
            Height = (int)Servant.CalculateForDevice(Servant.LISTVIEW_ACCESSORY_ROW_HEIGTH);

            imgProduct = new Image();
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

            

            Image imgBtnDelete = new Image();
            // The delete icon is an embedded resource loaded from the assembly that contains App.
            imgBtnDelete.Source = ImageSource.FromResource("PricelistMobile.Images.Button.btnDelete.png", typeof(App));
            imgBtnDelete.HeightRequest = Servant.CalculateForDevice(Servant.BUTTON_HEIGHT);
            imgBtnDelete.WidthRequest = Servant.CalculateForDevice(Servant.BUTTON_WIDTH);
            imgBtnDelete.Aspect = Aspect.AspectFit;
            imgBtnDelete.HorizontalOptions = LayoutOptions.EndAndExpand;

            var tapDelete = new TapGestureRecognizer();
            // The handler reads oPricelistAttachmentData at tap time, so it acts on whatever item
            // is bound to the cell at that moment, not at construction.
            tapDelete.Tapped += async (s, e) =>
            {
                // Nothing changes unless the user confirms the translated question.
                if (await Servant.MakeQuestion(Servant.oCurrentPage, Servant.GetTranslation("Are you sure?")))
                {
                    App.Database.DeleteAttachment(oPricelistAttachmentData);
                    App.lstMailAttachment.Remove(oPricelistAttachmentData);

                    // The send-mail button stays visible while at least one attachment remains.
                    // After the last one is removed, the button is hidden and the current page is
                    // popped off the navigation stack.
                    if (App.lstMailAttachment != null && App.lstMailAttachment.Count>0)
                    {
                        Servant.btnSendMail.IsVisible = true;
                    }
                    else
                    {
                        Servant.btnSendMail.IsVisible = false;
                        await Servant.oCurrentPage.Navigation.PopAsync();
                    }
                }                                
            };
            imgBtnDelete.GestureRecognizers.Add(tapDelete);

            if (Servant.DESIGN_MODE)
            {
                lblDescription.BackgroundColor = Color.Bisque;
            }

            stlCellContainer.Children.Add(imgBtnDelete);
            // Called last because it adjusts lblDescription and the container created above.
            SetupForDevice();
        }

        private void SetupForDevice()
        {
            if (Device.Idiom == TargetIdiom.Phone)
            {
                stlCellContainer.Orientation = StackOrientation.Vertical;
                // The phone height replaces the one set at the start of InitializeView.
                Height = (int)Servant.CalculateForDevice(Servant.LISTVIEW_ACCESSORY_ROW_HEIGTH_PHONE);
                lblDescription.HorizontalTextAlignment = TextAlignment.Center;
            }
        }
        #endregion

        #region [EVENTS OF THE VIEWCELL]
        protected override void OnBindingContextChanged()
        {
            // The cast throws for a context of another type; a null context leaves OnAppearing
            // with nothing to do.
            oPricelistAttachmentData = (PricelistAttachmentData)BindingContext;
            base.OnBindingContextChanged();
        }

        protected async override void OnAppearing()
        {
            if (oPricelistAttachmentData != null)
            {                
                // MAD items always use the bundled data-sheet image without checking a preview
                // path. Other types use sFilePreviewPath, or no_image when it is empty.
                if (oPricelistAttachmentData.sDocType == "MAD" )
                    imgProduct.Source = ImageSource.FromResource("PricelistMobile.Images.data_sheet.png", typeof(App));
                else if(!String.IsNullOrEmpty(oPricelistAttachmentData.sFilePreviewPath))
                {
                    // Reuses a file already in IMAGE_FOLDER_NAME, otherwise downloads and saves
                    // it, then reads the named file back from disk each time the source is opened.
                    if (Servant.APP_ONLINE)
                    {
                        string _sImageName = String.Empty;
                        if (!Servant.FileExist(Servant.IMAGE_FOLDER_NAME, oPricelistAttachmentData.sFilePreviewPath))
                        {
                            _sImageName = await Servant.DownloadAndSaveImage(oPricelistAttachmentData.sFilePreviewPath);
                        }
                        else
                        {
                            _sImageName = Servant.ComposeFileName(Servant.IMAGE_FOLDER_NAME, oPricelistAttachmentData.sFilePreviewPath);
                        }

                        if (!String.IsNullOrEmpty(_sImageName))
                        {
                            imgProduct.Source = ImageSource.FromStream(() => new MemoryStream(Servant.LoadImage(_sImageName)));
                        }
                    }
                    else
                    {
                        // When offline, the preview path is read directly; a null result leaves
                        // the image unchanged.
                        byte[] _aImageBytes = Servant.LoadImage(oPricelistAttachmentData.sFilePreviewPath);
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
                    

                // MAD and PDS both show as Data Sheet. Types outside the checked ones leave the
                // label text as it was.
                if (oPricelistAttachmentData.sDocType == "MAD" || oPricelistAttachmentData.sDocType == "PDS")
                {
                    lblDescription.Text = Servant.GetTranslation("Data Sheet");
                }
                else if (oPricelistAttachmentData.sDocType == "BR")
                {
                    lblDescription.Text = Servant.GetTranslation("Brochure");
                }
                else if (oPricelistAttachmentData.sDocType == "CLF")
                {
                    lblDescription.Text = Servant.GetTranslation("Leaflet");
                }
                else if (oPricelistAttachmentData.sDocType == "RAN")
                {
                    lblDescription.Text = Servant.GetTranslation("Range Overview");
                }
            }
        }
        #endregion
    }
}
