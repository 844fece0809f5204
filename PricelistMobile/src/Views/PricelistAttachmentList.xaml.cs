/*
 * Shows the pending mail attachments held in App.lstMailAttachment as a list with a Send Mail
 * button, and hands them to an email composer. The button picks a path by platform: Android with a
 * major version above 7, and every other platform, use Xamarin.Essentials Email, while older
 * Android uses mail services fetched from DependencyService. Both paths walk the same shared list
 * and download any PDF not yet in the local PDF folder. They attach each file that resolves to a
 * path, then clear the list through Servant and pop this page.
 */
using PricelistMobile.Sources;
using PricelistMobile.Sources.Data;
using PricelistMobile.Sources.UserInterface;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PricelistMobile.Views;
using System.Threading.Tasks;
using System.IO;
using BRAVERO;
using Xamarin.Essentials;

namespace PricelistMobile.Views
{
    [XamlCompilation( XamlCompilationOptions.Compile )]
    public partial class PricelistAttachmentList : ContentPage
    {
        #region forms variable
        /// <summary>
        /// Top bar whose button taps are routed to OnToolBarClicked through its oMethodDelegate.
        /// </summary>
        private UITopBarAttachmentList oUITopBarAttachmentList;
        private ListView livAttachments;
        private Button btnSendMail;
        #endregion

        #region local variable
        /// <summary>
        /// Set to true in InitializeView and set back to false on the first OnAppearing.
        /// </summary>
        private bool bFirstTime;
        #endregion

        #region basic method
        public PricelistAttachmentList()
        {
            InitializeComponent();
            // InitializeView adds its views into oBody, so it has to run after InitializeComponent
            // has loaded the XAML.
            InitializeView();
        }

        private void InitializeView()
        {
            // local variable initialization
            bFirstTime = true;

            // forms initialization
            NavigationPage.SetHasNavigationBar(this, false);
            oUITopBarAttachmentList = new UITopBarAttachmentList(Servant.GetTranslation("Attachment List"));
            // The delegate is assigned before the bar is added to the page, so back button taps
            // reach this page.
            oUITopBarAttachmentList.oMethodDelegate = OnToolBarClicked;

            // component
            {
                oBody.Spacing = 0;
                oBody.BackgroundColor = SytavioColor.BACKGROUND_GRAY;
                oBody.Children.Add(oUITopBarAttachmentList);

                {
                    livAttachments = new ListView();
                    livAttachments.ItemTemplate = new DataTemplate(typeof(UIAttachmentCell));
                    livAttachments.SeparatorVisibility = SeparatorVisibility.Default;
                    livAttachments.HasUnevenRows = true;
                    livAttachments.WidthRequest = Servant.CalculateForDevice(Servant.LISTVIEW_NAVIGATION_WIDTH);
                    // The list binds directly to the app-wide attachment collection, so its rows
                    // show the same items that the mail methods later attach.
                    livAttachments.ItemsSource = App.lstMailAttachment;
                    livAttachments.BackgroundColor = Color.White;
                    oBody.Children.Add(livAttachments);
                }

                {
                    ContentView contentView = new ContentView();
                    contentView.Padding = new Thickness(0, 10, 0, 10);

                    btnSendMail = new Button();
                    btnSendMail.HorizontalOptions = LayoutOptions.CenterAndExpand;
                    btnSendMail.VerticalOptions = LayoutOptions.Center;
                    btnSendMail.BackgroundColor = SytavioColor.PRIMARY_TEXT_COLOR;
                    btnSendMail.TextColor = Color.White;
                    btnSendMail.FontFamily = Servant.GetFont("Regular");
                    btnSendMail.WidthRequest = Servant.CalculateForDevice(80);
                    btnSendMail.HeightRequest = Servant.CalculateForDevice(16);
                    btnSendMail.Clicked += BtnSendMail_Clicked;
                    btnSendMail.Text = Servant.GetTranslation("Send Mail");
                    btnSendMail.IsVisible = true;
                    contentView.Content = btnSendMail;

                    oBody.Children.Add(contentView);
                }

                // In design mode the list is tinted yellow so its bounds are visible.
                if (Servant.DESIGN_MODE)
                {
                    livAttachments.BackgroundColor = Color.Yellow;
                }
            }
        }

       
        private async void BtnSendMail_Clicked(object sender, EventArgs e)
        {
            // Example: an Android 7.x device has major version 7, so it takes OldMail; Android 8
            // and up, and iOS, take NewMail.
            if (Device.RuntimePlatform == "Android")
            {
                if (DeviceInfo.Version.Major > 7)
                {
                    await NewMail();
                }
                else 
                {
                    await OldMail();
                }
            }
            else
            {
                await NewMail();
            }
        }



        private async Task NewMail()
        {
            // The busy indicator covers the downloads and is hidden before the composer opens.
            Servant.ShowBusy(oPage, Servant.GetTranslation("Downloading Document..."));

            EmailMessage _message = new EmailMessage
            {
                Subject = "",
                Body = ""
            };
            // Turns on the Xamarin.Essentials experimental flags for email attachments and file
            // sharing before any EmailAttachment is added.
            ExperimentalFeatures.Enable("EmailAttachments_Experimental", "ShareFileRequest_Experimental");
            foreach (PricelistAttachmentData oAttachmentData in App.lstMailAttachment)
            {
                string sFullPath = String.Empty;
                string __sLocalpath = Path.Combine(Path.Combine(FileSystem.AppDataDirectory, Servant.PDF_FOLDER_NAME), oAttachmentData.sFilePath);
                // A file missing from the local PDF folder is downloaded and saved first, and the
                // returned path becomes the attachment; a null result leaves the item out.
                if (Servant.FileExist(Servant.PDF_FOLDER_NAME, oAttachmentData.sFilePath) == false)
                {
                    sFullPath = await Servant.DownloadAndSavePdf(oAttachmentData.sFilePath);
                }
                else
                {
                    // For a file already present, the path is built from the folder and file name;
                    // the second check sets it to null if the file is gone by then.
                    sFullPath = Servant.ComposeFileName(Servant.PDF_FOLDER_NAME, oAttachmentData.sFilePath);
                    if (Servant.FileExist(Servant.PDF_FOLDER_NAME, oAttachmentData.sFilePath) == false)
                    {
                        sFullPath = null;
                    }
                }
                if (sFullPath != null)
                {
                    _message.Attachments.Add(new EmailAttachment(sFullPath));
                }
            }

            Servant.HideBusy(oPage);
            // The list is cleared and the page closed only after the composer call returns.
            await Email.ComposeAsync(_message);
            Servant.ClearAttachmentList();
            await this.Navigation.PopAsync();
        }

        private async Task OldMail()
        {
            // Emptying the platform attachment collection first keeps items from an earlier send
            // out of this mail.
            IJXCMailAttachment _oMailAttachment = DependencyService.Get<IJXCMailAttachment>();
            _oMailAttachment.Clear();
            Servant.ShowBusy(oPage, Servant.GetTranslation("Downloading Document..."));
            foreach (PricelistAttachmentData _oPricelistAttachmentData in App.lstMailAttachment)
            {
                string _sFullPath = String.Empty;
                string _sLocalpath = Path.Combine(Path.Combine(FileSystem.AppDataDirectory, Servant.PDF_FOLDER_NAME), _oPricelistAttachmentData.sFilePath);
                if (Servant.FileExist(Servant.PDF_FOLDER_NAME, _oPricelistAttachmentData.sFilePath) == false)
                {
                    _sFullPath = await Servant.DownloadAndSavePdf(_oPricelistAttachmentData.sFilePath);
                }
                else
                {
                    _sFullPath = Servant.ComposeFileName(Servant.PDF_FOLDER_NAME, _oPricelistAttachmentData.sFilePath);
                    if (Servant.FileExist(Servant.PDF_FOLDER_NAME, _oPricelistAttachmentData.sFilePath) == false)
                    {
                        _sFullPath = null;
                    }
                }
                if (_sFullPath != null)
                {
                    BRAVEROAttachmentItem _oBRAVEROAttachmentItem = new BRAVEROAttachmentItem();
                    _oBRAVEROAttachmentItem.sFileName = _sFullPath;
                    // Every item is sent as a PDF, with the row's description as its display name.
                    _oBRAVEROAttachmentItem.sContentType = "application/pdf";
                    _oBRAVEROAttachmentItem.sDisplayName = _oPricelistAttachmentData.sDescription;
                    _oMailAttachment.Add(_oBRAVEROAttachmentItem);
                }
            }

            Servant.HideBusy(oPage);

            IJXCMailMessage _oBRAVEROMail = DependencyService.Get<IJXCMailMessage>();

            // The recipient list holds a single entry of one space, and the subject and body stay
            // empty.
            _oBRAVEROMail.lstRecipient = new System.Collections.Generic.List<string>() { " " };
            _oBRAVEROMail.sSubject = "";
            _oBRAVEROMail.sMessage = "";
            _oBRAVEROMail.Attachment = _oMailAttachment;
            // SendEmail is not awaited, so the list is cleared and the page popped right after the
            // call returns.
            DependencyService.Get<IJXCMailTask>().SendEmail(_oBRAVEROMail);
            Servant.ClearAttachmentList();
            await this.Navigation.PopAsync();
        }
        #endregion

        #region eventhandler
        private async void OnToolBarClicked(string _sButtonId)
        {
            // A tap that Servant reports as a double tap is ignored, and this early return leaves
            // bAlreadyTapped unchanged.
            if (Servant.UserDoubleTap())
            {
                return;
            }
            // Only the BACK id navigates; any other id just resets the tap flag.
            if (_sButtonId == "BACK")
            {
                await this.Navigation.PopAsync();
            }
            Servant.bAlreadyTapped = false;
        }
        #endregion

        #region layout adjustment
        /// <summary>
        /// Keeps oBody sized to the whole page whenever the page size changes.
        /// </summary>
        private void ContentPage_SizeChanged(object sender, EventArgs e)
        {
            oBody.WidthRequest = oPage.Width;
            oBody.HeightRequest = oPage.Height;
        }
        #endregion

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Records this page as Servant's current page each time it appears.
            Servant.oCurrentPage = this;
            if (bFirstTime == true)
            {
                bFirstTime = false;
            }
        }
    }
}
