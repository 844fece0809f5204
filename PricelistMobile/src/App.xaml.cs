/*
 * Sets up the app: it sets the outgoing network protocol to TLS 1.2 and opens the login page
 * inside a navigation stack. It also exposes shared static state such as brand and type,
 * translations, mail attachments, screen metrics and a lazily created database. On resume, stored
 * credentials trigger a fresh login. If that login leaves Servant.bUserLocked set, the user sees
 * an error, the stored name and password are cleared, and the app returns to the login page.
 */
using PricelistMobile.Sources.Data;
using PricelistMobile.Sources.Server_Data;
using PricelistMobile.Views;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using System.IO;
using System.Net;

namespace PricelistMobile
{
    public partial class App : Application
    {
        public static int APPLICATION_BRAND = (int)Brands.EVMEVIO;
        public static int APPLICATION_TYPE = (int)ApplicationType.CONSUMER_APP;

        private static PricelistMobileDatabase odatabase;
        public static List<TranslationData> lstTranslations;
        public static ObservableCollection<PricelistAttachmentData> lstMailAttachment;

        public static bool BEVERAGE = false;
        public static bool THERMA = false;

        //Scale of screen
        public static double dScreenWidth = 0;
        public static double dScreenHeight = 0;
        public static double dScreenScaleFactor = 0;

        public static PricelistMobileDatabase Database
        {
            get
            {
                // The database is created on first access. The Database folder under the app data
                // directory is made if missing, and the db3 file there is opened. Later calls
                // reuse the same instance.
                if (odatabase == null)
                {
                    string sPath = Path.Combine(FileSystem.AppDataDirectory, "Database");
                    if (!Directory.Exists(sPath))
                    {
                        Directory.CreateDirectory(sPath);
                    }
                    odatabase = new PricelistMobileDatabase(Path.Combine(sPath, "PricelistMobileDatabase.db3"));
                }
                return odatabase;
            }
        }

        public App()
        {
            // This is set before any page exists, so connections made afterwards use TLS 1.2.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12; 

            InitializeComponent();

            MainPage = new NavigationPage(new LoginPage());
        }

        protected override void OnStart()
        {

        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override async void OnResume()
        {
            string sUserName = Servant.GetApplicationSetting(Servant.SETTING_USER_NAME, "");
            string sUserPassword = Servant.GetApplicationSetting(Servant.SETTING_USER_PASSWORD, "");
            // Both stored values must be non-empty; otherwise resume does nothing and the current
            // page stays.
            if (!string.IsNullOrEmpty(sUserName) && !string.IsNullOrEmpty(sUserPassword))
            {
                ServiceManager oServiceManager = new ServiceManager();
                await oServiceManager.DoLogin(sUserName, sUserPassword);
                if (Servant.bUserLocked)
                {
                    await Servant.ShowMessageError(Servant.oCurrentPage, Servant.GetTranslation("User is Locked."));

                    // Clearing both settings keeps the next resume from retrying the locked
                    // account, because of the check above.
                    await Servant.SetApplicationSetting(Servant.SETTING_USER_NAME, "");
                    await Servant.SetApplicationSetting(Servant.SETTING_USER_PASSWORD, "");

                    // Replacing MainPage discards the current navigation stack.
                    MainPage = new NavigationPage(new LoginPage());
                }
            }
        }
    }
}
