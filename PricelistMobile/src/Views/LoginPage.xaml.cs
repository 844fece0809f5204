/*
 * Shows the login form, checks the typed credentials through ServiceManager.DoLogin and opens
 * PricelistListPage when login succeeds. The constructor styles the controls once. OnAppearing
 * runs each time the page is shown: on first use it loads translations, mail attachments and the
 * online mode, and it always refills both fields from the saved user name and password.
 * OnButtonLogin checks the input and shows a busy popup during the service call. It then rejects
 * the user, falls back to the saved credentials when the service returns a message, or saves the
 * credentials, writes a login log entry and navigates.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using PricelistMobile.Sources.Data;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using PricelistMobile.Sources.Services.Model;

using PricelistMobile.Views;
using PricelistMobile.Sources.Services;

namespace PricelistMobile.Views
{
    public partial class LoginPage : ContentPage
    {
        /// <summary>
        /// Checked in OnAppearing to decide whether translations, attachments and the application
        /// mode are loaded; set in InitializeView.
        /// </summary>
        bool bFirstTime;
        public LoginPage()
        {
            InitializeComponent();
            InitializeView();
        }
        /// <summary>
        /// Handles the login tap. Every early exit and the normal end clear Servant.bAlreadyTapped
        /// so the button responds again. An empty service result is treated as success; any other
        /// text is a message.
        /// </summary>
        async void OnButtonLogin(System.Object sender, System.EventArgs e)
        {
            if (Servant.UserDoubleTap())
                return;
            if (String.IsNullOrEmpty(txbUsername.Text))
            {
                await Servant.ShowMessageError(this, Servant.GetTranslation("User is mandatory"));
                txbUsername.Focus();
                Servant.bAlreadyTapped = false;
                return;
            }
            if (String.IsNullOrEmpty(txbPassword.Text))
            {
                await Servant.ShowMessageError(this, Servant.GetTranslation("Password is mandatory"));
                txbPassword.Focus();
                Servant.bAlreadyTapped = false;
                return;
            }
            Servant.ShowBusy(oPage, "Checking User...");
            // The name is lower-cased and trimmed before the call and before it is compared with
            // the saved name, so "User1 " and "user1" count as the same user; the password is
            // passed exactly as typed.
            string _sUserName = txbUsername.Text.ToLower().Trim();
            ServiceManager _oServiceManager = new ServiceManager();
            string _sResult = await _oServiceManager.DoLogin(_sUserName, txbPassword.Text);
            oPage.DismissPopup();
            // Checked right after the call; a locked user has the saved name and password wiped,
            // so OnAppearing no longer prefills them.
            if (Servant.bUserLocked){
                 await Servant.ShowMessageError(this, Servant.GetTranslation("User is Locked."));
                await Servant.SetApplicationSetting(Servant.SETTING_USER_NAME, "");
                await Servant.SetApplicationSetting(Servant.SETTING_USER_PASSWORD, "");
                Servant.bAlreadyTapped = false;
                return;
            }
            // A non-empty result is a message. When the typed name and password equal the ones
            // saved by an earlier successful login, the list still opens; otherwise the translated
            // message is shown.
            if (!String.IsNullOrEmpty(_sResult))
            {
                string _sUserNameSave = Servant.GetApplicationSetting(Servant.SETTING_USER_NAME, "");
                string _sUserPasswordSave = Servant.GetApplicationSetting(Servant.SETTING_USER_PASSWORD, "");
                if (_sUserNameSave == _sUserName && _sUserPasswordSave == txbPassword.Text)
                {
                    await Navigation.PushAsync(new PricelistListPage());
                }
                else
                {
                    await Servant.ShowMessageError(this, Servant.GetTranslation(_sResult));
                }
            }
            else
            {
                string _sUserNameSave = Servant.GetApplicationSetting(Servant.SETTING_USER_NAME, "");
                // The pricelist table is cleared only when a different, previously saved user logs
                // in; a first login with no saved name keeps it.
                if (!String.IsNullOrEmpty(_sUserNameSave))
                {
                    if (_sUserNameSave != _sUserName)
                    {
                        App.Database.ClearPricelistTable();

                    }
                }
                // These saved values are what the fallback branch above compares against on a
                // later attempt, and what OnAppearing uses to prefill the fields.
                await Servant.SetApplicationSetting(Servant.SETTING_USER_NAME, _sUserName);
                await Servant.SetApplicationSetting(Servant.SETTING_USER_PASSWORD, txbPassword.Text);
                // Records a login of type 0 under the key LOGIN, stamped with the device's local
                // time.
                LogModel _oLogModel = new LogModel();
                 _oLogModel.dtDate = DateTime.Now;
                 _oLogModel.sUserName = _sUserName;
                 _oLogModel.iType = 0;
                 _oLogModel.sDescription = "Login from Mobile";
                 _oLogModel.sKey = "LOGIN";
                // Takes the language code from the locally stored user profile and makes it the
                // current language before the list page opens.
                Servant.sCurrenteLanguage = (await App.Database.GetUserProfile (Servant.GetUserName())).sLanguageCode;


                  await _oServiceManager.WriteLog(_oLogModel);

                await Navigation.PushAsync(new PricelistListPage());
            }
            Servant.HideBusy(oPage);
            Servant.bAlreadyTapped = false;
        }
        /// <summary>
        /// Applies fixed styling once from the constructor: hides the navigation bar, limits the
        /// form to 300 wide, loads the embedded images from the assembly that holds App, and sets
        /// fonts and colours.
        /// </summary>
        void InitializeView()
        {
            this.bFirstTime  = true;
            NavigationPage.SetHasNavigationBar(this, false);
            this.oLoginForm.WidthRequest = 300;

            imgBackGround.Source = ImageSource.FromResource("PricelistMobile.Images.background.png", typeof(App));
            imgLogo.Source = ImageSource.FromResource("PricelistMobile.Images.logo.png", typeof(App));

            lblUsername.TextColor = PricelistMobile.Sources.SytavioColor.LOGIN_LABEL_TEXTCOLOR;
            lblUsername.FontFamily = Servant.GetFont("Regular");
            lblPassword.TextColor = PricelistMobile.Sources.SytavioColor.LOGIN_LABEL_TEXTCOLOR;
            lblPassword.FontFamily = Servant.GetFont("Regular");

            txbUsername.FontFamily = Servant.GetFont("Regular");
            txbUsername.TextColor = PricelistMobile.Sources.SytavioColor.INPUT_TEXT_COLOR;
            txbPassword.FontFamily = Servant.GetFont("Regular");
            txbPassword.TextColor = PricelistMobile.Sources.SytavioColor.INPUT_TEXT_COLOR;

            btnLogin.TextColor = Color.White;
            btnLogin.FontFamily = Servant.GetFont("Regular");
            btnLogin.BackgroundColor = PricelistMobile.Sources.SytavioColor.SECONDARY_BUTTON;

            LocalizeInterface();
            SetupForDevice();
        }
        void SetupForDevice()
        {
            // On phones the logo is narrowed to 250; other idioms keep the size from the layout.
            if (Device.Idiom == TargetIdiom.Phone)
            {
                imgLogo.WidthRequest = 250;
            }
        }
        void LocalizeInterface()
        { 
            
        }
        protected async override void OnAppearing()
        {
            Servant.oCurrentPage = this;
            if (bFirstTime)
            {
                App.lstTranslations = await App.Database.GetTranslations();
                App.lstMailAttachment = new ObservableCollection<PricelistAttachmentData>(await App.Database.GetMailAattachments());
                // The mode defaults to ONLINE when the setting is absent, and only the OFFLINE
                // value turns APP_ONLINE off. An empty stored value is rewritten to OFFLINE, while
                // this run still treats the app as online.
                string _sApplicationMode = Servant.GetApplicationSetting(Servant.SETTING_APPLICATION_MODE, Servant.ONLINE);
                if (String.IsNullOrEmpty(_sApplicationMode))
                {
                    await Servant.SetApplicationSetting(Servant.SETTING_APPLICATION_MODE, Servant.OFFLINE);
                }
                if (_sApplicationMode == Servant.OFFLINE)
                {
                    Servant.APP_ONLINE = false; 
                }
                else
                {
                    Servant.APP_ONLINE = true; 
                }
            }
            // Label texts are set on every appearance, after the loading above.
            lblUsername.Text = Servant.GetTranslation("User Name:");
            lblPassword.Text = Servant.GetTranslation("Password:");
            btnLogin.Text = Servant.GetTranslation("Login");

            base.OnAppearing();
            // Prefills the fields with the last saved credentials; both are empty after a
            // locked-user attempt.
            string sUserName = Servant.GetApplicationSetting(Servant.SETTING_USER_NAME, "");
            string sUserPassword = Servant.GetApplicationSetting(Servant.SETTING_USER_PASSWORD, "");
            txbUsername.Text = sUserName;
            txbPassword.Text = sUserPassword;
        }
    }
}
