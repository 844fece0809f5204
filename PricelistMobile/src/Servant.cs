/*
 * Static helper shared by the whole app, with no instances. It holds global state that pages set
 * and read: the current page, the navigation page, the current pricelist, the language code and
 * the controls that pages register, such as btnSendMail and the message labels. Attachments and
 * images are fetched as bytes from ATTACHMENT_URL plus a relative path and saved under the app
 * data folder, keyed by the text after the last '/'. FileExist, ComposeFileName and LoadImage find
 * those files again by the same rule. Other members wrap dialogs, translations, persisted
 * settings, fonts and the rendering of lightly tagged product descriptions into a FormattedString.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using BRAVERO;
using PricelistMobile.Sources;
using PricelistMobile.Sources.Data;
using PricelistMobile.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace PricelistMobile
{
    public class Servant
    {

        /// <summary>
        /// Every field here is public static and not readonly, so any code in the app can reassign
        /// these values at runtime, not only read them.
        /// </summary>
        public static String    SERVICE_PATH = "https://api-server.example/PricelistServices/api";
        /// <summary>
        /// Pages store themselves here. DownloadAndSavePdf shows its error dialog on this page, so
        /// it must be set before a failing PDF download happens.
        /// </summary>
        public static ContentPage oCurrentPage = null;
        public static bool DESIGN_MODE = false;
        public static bool APP_ONLINE = false;
        public static PricelistProductListPage oDetailPage;
        /// <summary>
        /// Keys into Application.Current.Properties, read through GetApplicationSetting and written
        /// through SetApplicationSetting.
        /// </summary>
        public static string SETTING_USER_NAME = "USER_NAME";
        public static string SETTING_USER_PASSWORD = "USER_PASSWORD";
        public static string SETTING_APPLICATION_MODE = "SETTING_APPLICATION_MODE";
        public static string OFFLINE = "offline";
        public static string ONLINE = "online";
        /// <summary>
        /// Prefix joined to the relative path in DownloadFile by plain string concatenation, so it
        /// keeps its trailing '/' and relative paths should not start with one.
        /// </summary>
        public static string ATTACHMENT_URL = "https://docs-server.example/Mirror/Doc/";
        public static int DEFAULT_TIMEOUT = 1800;        
        public static int BUTTON_HEIGHT = 18;
        public static int BUTTON_WIDTH = 18;
        public static int LISTVIEW_NAVIGATION_WIDTH = 250;
        public static int LISTVIEW_NAVIGATION_ROW_HEIGTH = 40;
        public static int LISTVIEW_NAVIGATION_BORDER_WIDTH = 2;
        public static int LISTVIEW_PRODUCT_ROW_HEIGTH = 80;
        public static int LISTVIEW_PRODUCT_ROW_HEIGTH_PHONE = 180;
        public static int PRODUCT_CELL_PADDING = 20;
        public static Thickness PRODUCT_CELL_PADDING_PHONE = new Thickness(5, 10, 5, 20);
        public static int LISTVIEW_PRODUCT_IMAGE_WIDTH = 70;
        public static int LISTVIEW_PRODUCT_IMAGE_HEIGTH = 70;
        public static int LISTVIEW_PRODUCT_IMAGE_WIDTH_PHONE = 80;
        public static int LISTVIEW_PRODUCT_IMAGE_HEIGTH_PHONE = 80;
        public static int PAGE_PRODUCT_IMAGE_WIDTH = 100;
        public static int PAGE_PRODUCT_IMAGE_HEIGTH = 100;
        public static int LISTVIEW_ACCESSORY_ROW_HEIGTH = 50;
        public static int LISTVIEW_ACCESSORY_ROW_HEIGTH_PHONE = 120;
        public static int LISTVIEW_ACCESSORY_IMAGE_WIDTH = 44;
        public static int LISTVIEW_ACCESSORY_IMAGE_HEIGTH = 44;
        public static int PRICELIST_ITEM_NUMBER_FOR_ROW = 3;
        public static int PRICELIST_ITEM_NUMBER_FOR_ROW_PHONE = 1;
        public static int IOS_MAX_PRODUCT_DESCRIPTION_LENGTH = 120;
        public static int IOS_MAX_ACCESSORY_DESCRIPTION_LENGTH = 110;
        public static int FOOD_TYPE = 1;
        public static int LAUNDRY_TYPE = 2;
        /// <summary>
        /// Subfolders of FileSystem.AppDataDirectory: images are written and read under the first,
        /// downloaded PDFs under the second.
        /// </summary>
        public static string IMAGE_FOLDER_NAME = "images";
        public static string PDF_FOLDER_NAME = "pdfs";
        /// <summary>
        /// Guards the check-and-set of bAlreadyTapped in UserDoubleTap.
        /// </summary>
        public static object oLock = new object(); 
        public static Label lblMessage { get; set; }
        public static string sCurrentCurrencySymbol = "";
        public static Label lblMessageDetail { get; set; }
        public static string sCurrentPricelistDescription { get; set; }
        public static bool bPricelistDataCleared = false;
        public static bool bDownloadUpdates = false;
        public static bool bUserLocked { get; set; }
        public static bool bWebServiceCancelled { get; set; }
        public static MasterDetailPage oNavigationPage { get; set; }
        public static PricelistData oCurrentPricelistData { get; set; }
        /// <summary>
        /// Registered by a page. The attachment methods show it when an attachment is added and
        /// hide it when the list is cleared.
        /// </summary>
        public static Button btnSendMail;
        /// <summary>
        /// Language code that GetTranslation matches against each entry's sLanguageCode.
        /// </summary>
        public static string sCurrenteLanguage = "en-SOLTELIX";
        public static List<String> lstLevelForPower { get; set; }

        /// <summary>
        /// Set by the first UserDoubleTap call. Nothing in this class sets it back to false, so
        /// other code must do that to accept taps again.
        /// </summary>
        public static bool bAlreadyTapped = false;
        public static ProgressBar oProgressBar;

        public delegate void DelegateMethodToolBarApplicationItemTapped(string _sButtonId);

        /// <summary>
        /// Strips the path up to the last '/' and checks whether that name exists in the given app
        /// data subfolder. For example, "cat/img/a.png" in folder "images" is checked as
        /// &lt;AppData&gt;/images/a.png. Any exception, such as a null file name, is swallowed and
        /// gives false.
        /// </summary>
        public static bool FileExist(string _sFolderName, string _sFileName)
        {
            try
            {
                String sFileName = _sFileName;
                int iPos = _sFileName.LastIndexOf("/");
                if (iPos != -1)
                {
                    sFileName = _sFileName.Substring(iPos + 1);
                }

                // Resolves paths the same way as ComposeFileName, so a name found here matches the
                // path that ComposeFileName builds for the same input.
                String sPath = FileSystem.AppDataDirectory;
                sFileName = System.IO.Path.Combine(Path.Combine(sPath, _sFolderName), sFileName);          
                if (System.IO.File.Exists(sFileName))
                {
                    return true;
                }
            }
            catch (Exception)
            {

            }
            return false;
        }

        public static object GetApplicationVersion()
        {
            return AppInfo.VersionString;
        }

        /// <summary>
        /// Removes the subfolder and everything in it if it exists. A missing folder does nothing,
        /// and any IO exception is swallowed.
        /// </summary>
        public static bool DeleteFolder(string _sFolderName)
        {
            try
            {                
                String sPath = FileSystem.AppDataDirectory;
                sPath = System.IO.Path.Combine(sPath, _sFolderName);
                if (System.IO.Directory.Exists(sPath))
                {
                    System.IO.Directory.Delete(sPath, true);
                }
            }
            catch (Exception)
            {

            }
            // The return value is false on every path, including a successful delete, so it says
            // nothing about the outcome.
            return false;
        }

        public static bool FolderExist(string _sFolderName)
        {
            String sPath = FileSystem.AppDataDirectory;
            if (System.IO.Directory.Exists(Path.Combine(sPath, _sFolderName)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// CreateDirectory is reached only when the folder is absent. The result is always true,
        /// and exceptions from CreateDirectory are not caught.
        /// </summary>
        public static bool CreateFolder(string _sFolderName)
        {            
            String sPath = FileSystem.AppDataDirectory;
            sPath = System.IO.Path.Combine(sPath, _sFolderName);
            if (!System.IO.Directory.Exists(sPath))
            {
                System.IO.Directory.CreateDirectory(sPath);
            }
            return true;
        }

        /// <summary>
        /// Builds the full local path for a server path: the last '/' segment is joined to
        /// &lt;AppData&gt;/&lt;folder&gt;. For "a/b/c.jpg" with "images" it returns
        /// &lt;AppData&gt;/images/c.jpg. There is no try block here, so a null file name throws.
        /// </summary>
        public static String ComposeFileName(String _sFolderName, string _sFileName)
        {
            String sFileName = _sFileName;
            int iPos = _sFileName.LastIndexOf("/");
            if (iPos != -1)
            {
                sFileName = _sFileName.Substring(iPos + 1);
            }            
            String sPath = FileSystem.AppDataDirectory;
            sFileName = System.IO.Path.Combine(Path.Combine(sPath, _sFolderName), sFileName);
            return sFileName;
        }

        /// <summary>
        /// Reads a cached image from the images folder using the last path segment. A null or empty
        /// path returns a one-byte array, while a missing or unreadable file returns null, so
        /// callers must handle both results.
        /// </summary>
        public static Byte[] LoadImage(String _sPriFilePath)
        {
            if (string.IsNullOrEmpty(_sPriFilePath))
            {
                return new byte[1];
            }           

            String sFileName = _sPriFilePath;
            int iPos = _sPriFilePath.LastIndexOf("/");
            if (iPos != -1)
            {
                sFileName = _sPriFilePath.Substring(iPos + 1);
            }

            String sPath = FileSystem.AppDataDirectory;
            
            try
            {
                return System.IO.File.ReadAllBytes(Path.Combine(Path.Combine(sPath, IMAGE_FOLDER_NAME), sFileName));
            } catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Fetches the file at ATTACHMENT_URL + relative path with a new HttpClient for each call.
        /// Any failure, whether network, HTTP status or bad URL, is swallowed and yields null.
        /// </summary>
        public static async Task<Byte[]> DownloadFile(String _sPriFilePath)
        {
            Byte[] _abFile = null;
            try
            {                
                using (HttpClient _oHttpClient = new HttpClient())
                {
                    _abFile = await _oHttpClient.GetByteArrayAsync(Servant.ATTACHMENT_URL + _sPriFilePath);
                }
            }
            catch (Exception)
            {                
            }
            return _abFile;
        }

        /// <summary>
        /// Downloads a PDF and stores it under the pdfs folder, then returns the full local path.
        /// It returns null when the download yields null or no bytes, and also after an exception,
        /// once the error dialog has been shown.
        /// </summary>
        public static async Task<String> DownloadAndSavePdf(String _sPriFilePath)
        {
            try
            {
                Byte[] abFile = await DownloadFile(_sPriFilePath);

                String sPath = FileSystem.AppDataDirectory;
                if (abFile != null && abFile.Length > 0)
                {
                    // Spaces become underscores only when the path contains a '/'. "docs/My
                    // File.pdf" is saved as My_File.pdf, while "My File.pdf" keeps its space.
                    String sFileName = _sPriFilePath;
                    int iPos = _sPriFilePath.LastIndexOf("/");
                    if (iPos != -1)
                    {
                        sFileName = _sPriFilePath.Substring(iPos + 1);   
                        sFileName = sFileName.Replace(" ", "_");
                    }
                    sPath = Path.Combine(sPath, PDF_FOLDER_NAME);
                    if (!Directory.Exists(sPath))
                    {
                        Directory.CreateDirectory(sPath);
                    }

                    sFileName = System.IO.Path.Combine(sPath, sFileName);

                    // An existing copy is deleted first so that the new bytes fully replace the
                    // old file.
                    if (File.Exists(sFileName))
                    {
                        File.Delete(sFileName);
                    }

                    File.WriteAllBytes(sFileName, abFile);
                
                    return sFileName;
                }
            }
            catch (Exception _oException)
            {
                // Reports the failure on oCurrentPage, using the inner exception's message when
                // there is one. The method then falls through and returns null.
                await ShowMessageError(Servant.oCurrentPage, "Errore DownloadAndSavePdf " + _sPriFilePath  +" "+ Servant.GetErrorMessage(_oException));                
            }
            return null;
        }

        /// <summary>
        /// Same flow as DownloadAndSavePdf but for the images folder. The file name keeps its
        /// spaces, WriteAllBytes overwrites any existing file, and every error is silent and
        /// returns null.
        /// </summary>
        public static async Task<String> DownloadAndSaveImage(String _sPriFilePath)
        {
            Byte[] abImage = null;
            try
            {   
                abImage = await DownloadFile(_sPriFilePath);

                String sPath = FileSystem.AppDataDirectory;

                if (abImage != null && abImage.Length > 0)
                {
                    String sFileName = _sPriFilePath;
                    int iPos = _sPriFilePath.LastIndexOf("/");
                    if (iPos != -1)
                    {
                        sFileName = _sPriFilePath.Substring(iPos + 1);
                    }

                    sPath = Path.Combine(sPath, IMAGE_FOLDER_NAME);
                    if (!Directory.Exists(sPath))
                    {
                        Directory.CreateDirectory(sPath);
                    }
                    sFileName = System.IO.Path.Combine(sPath, sFileName);
                    System.IO.File.WriteAllBytes(sFileName, abImage);
                    return sFileName;
                }
            }
            catch (Exception)
            {
            }                        
            return null;
        }
        /// <summary>
        /// Only stores the symbol in sCurrentCurrencySymbol, which other code reads when it formats
        /// prices.
        /// </summary>
        public static void SetCurrencySymbol(String _sCurSymbol)
        {
            Servant.sCurrentCurrencySymbol = _sCurSymbol;
        }

        /// <summary>
        /// Looks up the entry whose id and language match the text and sCurrenteLanguage, and
        /// returns the input unchanged when there is no entry or its translation is empty. Because
        /// Single is used, two entries with the same id and language make it throw.
        /// </summary>
        public static String GetTranslation(string _sTextToTranslate)
        {
            if (App.lstTranslations.Any(o => o.sTransationId == _sTextToTranslate && o.sLanguageCode == sCurrenteLanguage))
            {
                TranslationData oTranslationData = App.lstTranslations.Single(o => o.sTransationId == _sTextToTranslate && o.sLanguageCode == sCurrenteLanguage);
                if (!string.IsNullOrEmpty(oTranslationData.sTranslatedText))
                {
                    return oTranslationData.sTranslatedText;
                }
            }
            return _sTextToTranslate;
        }

        /// <summary>
        /// Stores the value and persists the properties dictionary. Failures are swallowed and the
        /// result is always true, so it does not signal success.
        /// </summary>
        public static async Task<bool> SetApplicationSetting(string _sKey, string _sValue)
        {
            try
            {
                Application.Current.Properties[_sKey] = _sValue;
                await Application.Current.SavePropertiesAsync();
            }
            catch (Exception)
            {
            }
            return true;
        }

        /// <summary>
        /// A missing key, a value that is not a string (the 'as' cast yields null) and an empty
        /// string all fall back to _sDefaultValue, which is null when omitted.
        /// </summary>
        public static string GetApplicationSetting(string _sKey, string _sDefaultValue=null)
        {
            String sValue = null;
            if (Application.Current.Properties.ContainsKey(_sKey)) {
                sValue = Application.Current.Properties[_sKey] as string;
            }
            if (string.IsNullOrEmpty(sValue))
            {
                sValue = _sDefaultValue;
            }
            return sValue;
        }

        public static string GetUserName()
        {
            return GetApplicationSetting(SETTING_USER_NAME);
        }

        /// <summary>
        /// Builds "First Last" from the locally stored profile, or returns "Undefined" when no
        /// profile exists for the name.
        /// </summary>
        public static async Task<String> GetDisplayUserName(String _sUserName)
        {
            UserProfileData oUserProfile = await App.Database.GetUserProfile(_sUserName);
            if (oUserProfile != null)
            {
                return oUserProfile.sFirstName + " " + oUserProfile.sLastName;
            }
            return "Undefined";
        }

        /// <summary>
        /// The dialog title and button text pass through GetTranslation, and the message text is
        /// shown as given.
        /// </summary>
        public static async Task<bool> ShowMessageInfo(ContentPage _oContenPage, String _sMessageText)
        {
            await _oContenPage.DisplayAlert(GetTranslation("Information"), _sMessageText, GetTranslation("Ok"));
            return true;
        }

        public static async Task<bool> ShowMessageError(ContentPage _oContenPage, String _sMessageText)
        {
            await _oContenPage.DisplayAlert(GetTranslation("Error"), _sMessageText, GetTranslation("Ok"));
            return true;
        }

        /// <summary>
        /// Returns true when the user picks the translated "Yes" button and false for "No".
        /// </summary>
        public static async Task<bool> MakeQuestion(ContentPage _oContenPage, String _sMessageText)
        {            
            return await _oContenPage.DisplayAlert( GetTranslation("Information"), _sMessageText, GetTranslation("Yes"), GetTranslation("No"));            
        }

        /// <summary>
        /// Shows a centered popup with a busy indicator on the given layout. Call HideBusy on the
        /// same layout to dismiss it.
        /// </summary>
        public static void ShowBusy(BRAVEROLayout _oPage, String sMessage)
        {
            _oPage.ShowPopup(new BRAVEROActivityIndicator(sMessage), BRAVEROLayout.BRAVEROPopupLocation.Center, true, false);            
        }

        public static void HideBusy(BRAVEROLayout _oPage)
        {
            _oPage.DismissPopup();
        }

        public static int GetApplicationBrand()
        {
            return App.APPLICATION_BRAND;            
        }
        public static int GetApplicationType()
        {            
            return App.APPLICATION_TYPE;
        }

        public static bool GetBeverage()
        {
            return App.BEVERAGE;
        }

        public static bool GetTherma()
        {
            return App.THERMA;
        }

        /// <summary>
        /// Returns a platform-specific font family only when the brand is 5, and an empty string
        /// for any other brand or an unlisted platform. The style match is exact and
        /// case-sensitive, so "SemiBold" or "light" fall to the regular face. A null style throws
        /// for brand 5.
        /// </summary>
        public static String GetFont(String _sStyle)
        {
            if (GetApplicationBrand() == 5)
            {
                if (_sStyle.Equals("Light"))
                {
                    switch (Device.RuntimePlatform)
                    {
                        case Device.iOS:
                            return "SytavioSans-Light";
                        case Device.Android:
                            return "hurme-2-light.ttf#Sytavio Sans Light";
                        case Device.UWP:
                            return "/Assets/Fonts/hurme-2-light.ttf#Sytavio Sans Light";                        
                    }
                }
                else if (_sStyle.Equals("Semibold"))
                {
                    switch (Device.RuntimePlatform)
                    {
                        case Device.iOS:
                            return "SytavioSans-SemiBold";
                        case Device.Android:
                            return "hurme-2-semibold.ttf#Sytavio Sans SemiBold";
                        case Device.UWP:
                            return "/Assets/Fonts/hurme-2-semibold.ttf#Sytavio Sans SemiBold";
                    }
                }
                else 
                {
                    switch (Device.RuntimePlatform)
                    {
                        case Device.iOS:
                            return "SytavioSans-Regular";
                        case Device.Android:
                            return "hurme-2-regular.ttf#Sytavio Sans Regular";                        
                        case Device.UWP:
                            return "/Assets/Fonts/hurme-2-regular.ttf#Sytavio Sans Regular";
                    }                    
                }                
            }
            return "";
        }

        /// <summary>
        /// Scales a point value by dpi/72 using integer arithmetic, so the fraction is lost before
        /// the conversion to double. On iOS, 10 gives 160*10/72 = 1600/72 = 22, not 22.2. On an
        /// unlisted platform iDpi stays 0 and the result is 0.
        /// </summary>
        public static double CalculateForDevice(int _iNumber)
        {
            int iDpi = 0;
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    iDpi = 160;
                    break;
                case Device.Android:
                    iDpi = 160;
                    break;
                case Device.UWP:
                    iDpi = 140;
                    break;
            }
            return (iDpi * _iNumber) / 72;            
        }

        /// <summary>
        /// Returns false to the first caller and true to every later caller until bAlreadyTapped is
        /// reset. The lock makes the check and the set one step, so two threads cannot both get
        /// false.
        /// </summary>
        public static bool UserDoubleTap()
        {
            lock (oLock)
            {
                if (bAlreadyTapped)
                {
                    return true;
                }
                else
                {
                    bAlreadyTapped = true;
                }
            }
            return false;
        }

        /// <summary>
        /// Copies a document record into an attachment record, saves it to the database and appends
        /// it to the in-memory mail list, creating that list on first use. The send-mail button
        /// becomes visible if a page has registered it. No duplicate check is made, so adding the
        /// same document twice adds two entries.
        /// </summary>
        public static void AddDocumentToAttachmentList(PricelistDocumentData _oPricelistDocumentData)
        {
            // Create main list if it doesn't exist
            if (App.lstMailAttachment == null)
            {
                App.lstMailAttachment = new System.Collections.ObjectModel.ObservableCollection<PricelistAttachmentData>();
            }            

            PricelistAttachmentData oPricelistAttachmentData = new PricelistAttachmentData();
            oPricelistAttachmentData.iId = _oPricelistDocumentData.iId;
            oPricelistAttachmentData.iPricelistId = _oPricelistDocumentData.iPricelistId;
            oPricelistAttachmentData.sIntCode = _oPricelistDocumentData.sIntCode;
            oPricelistAttachmentData.sDocType = _oPricelistDocumentData.sDocType;
            oPricelistAttachmentData.sDocNumber = _oPricelistDocumentData.sDocNumber;
            oPricelistAttachmentData.sDocEdition = _oPricelistDocumentData.sDocEdition;
            oPricelistAttachmentData.sDescription = _oPricelistDocumentData.sDescription;
            oPricelistAttachmentData.iIdFile = _oPricelistDocumentData.iIdFile;
            oPricelistAttachmentData.sFilePath = _oPricelistDocumentData.sFilePath;
            oPricelistAttachmentData.sFilePreviewPath = _oPricelistDocumentData.sFilePreviewPath;
            App.Database.InsertAttachment(oPricelistAttachmentData);
            
            App.lstMailAttachment.Add(oPricelistAttachmentData);
            if (btnSendMail != null)
            {
                btnSendMail.IsVisible = true;
            }
        }

        /// <summary>
        /// Removes every stored attachment and drops the in-memory list. The next
        /// AddDocumentToAttachmentList call then starts a new list, and the registered send-mail
        /// button is hidden.
        /// </summary>
        public static void ClearAttachmentList()
        {
            App.Database.DeleteAllAttachment();
            App.lstMailAttachment = null;
            Servant.btnSendMail.IsVisible = false;
        }

        /// <summary>
        /// Converts a description with limited HTML into spans. Non-breaking spaces and br tags are
        /// turned into a space and a line break, and u, div and span tags are removed. The rest is
        /// split into plain, bold and italic tokens. The description must not be null, since
        /// Replace is called before the try block.
        /// </summary>
        public static FormattedString GetFormattedText(String _sProductDescription)
        {  
            _sProductDescription = _sProductDescription.Replace("&nbsp;", " ");
            _sProductDescription = _sProductDescription.Replace("<u>", "");
            _sProductDescription = _sProductDescription.Replace("</u>", "");
            _sProductDescription = _sProductDescription.Replace("<div>", "");
            _sProductDescription = _sProductDescription.Replace("</div>", "");
            _sProductDescription = _sProductDescription.Replace("<span>", "");
            _sProductDescription = _sProductDescription.Replace("</span>", "");
            _sProductDescription = _sProductDescription.Replace("<br>", Environment.NewLine);
            FormattedString  oFormattedString = new FormattedString();            
            
            List<StringToken> lstStringToken = new List<StringToken>();
            String sProductDescriptionTOken = _sProductDescription;

            try {

                bool bDone = false;

                // Each pass peels one piece off the front of the remaining text. A plain run is
                // cut up to the next start tag, a tagged run up to just past its closing tag, and
                // the loop ends when nothing is left. For "a <b>x</b> c" the tokens are "a " (type
                // 0), "<b>x</b>" (type 1, end 7+4 = 11) and " c" (type 0).
                while (!bDone)
                {                    
                    StringToken oStringToken = new StringToken();
                    int iPosStart = GetPosOfSpecialCharStart(sProductDescriptionTOken);
                    int iPosEnd = -1;
                    if (iPosStart == -1)
                    {                        
                        oStringToken.iType = 0;
                        oStringToken.sText = sProductDescriptionTOken;
                        lstStringToken.Add(oStringToken);
                        sProductDescriptionTOken = string.Empty;
                    } else { 
                        // Text before the tag becomes its own plain token, and a fresh token
                        // object is created for the tagged part that follows.
                        if (iPosStart != 0)
                        {                            
                            oStringToken.iType = 0;
                            oStringToken.sText = sProductDescriptionTOken.Substring(0, iPosStart );
                            lstStringToken.Add(oStringToken);
                            oStringToken = new StringToken();                            
                        }                        

                        sProductDescriptionTOken = sProductDescriptionTOken.Substring(iPosStart);
                        iPosEnd = GetPosOfSpecialCharEnd(sProductDescriptionTOken);
                        // With no closing tag, the rest of the text becomes one final token of the
                        // tag's type.
                        if (iPosEnd == -1)
                        {
                            oStringToken.iType = GetTokenType(sProductDescriptionTOken);
                            oStringToken.sText = sProductDescriptionTOken;
                            lstStringToken.Add(oStringToken);                            
                            sProductDescriptionTOken = string.Empty;
                        } else
                        {
                            oStringToken.iType = GetTokenType(sProductDescriptionTOken);                            
                            oStringToken.sText = sProductDescriptionTOken.Substring(0,iPosEnd);
                            lstStringToken.Add(oStringToken);
                            sProductDescriptionTOken = sProductDescriptionTOken.Substring(iPosEnd);
                        }
                    }

                    if (string.IsNullOrEmpty(sProductDescriptionTOken))
                    {
                        bDone = true;
                    }                    
                }
            }
            catch (Exception)
            {
                // If an exception occurs during splitting, whatever text has not yet been consumed
                // is added as one plain token, so no text is dropped.
                StringToken oToken = new StringToken();
                oToken.iType = 0;
                oToken.sText = sProductDescriptionTOken;
                lstStringToken.Add(oToken);                
            }

            // The token's GetText supplies each span's text. Type 1 is made bold and type 2
            // italic, which are the only non-zero types GetTokenType returns.
            foreach (StringToken oToken in lstStringToken)
            {
                if (oToken.iType == 0)
                {
                    Span oSpan = new Span();
                    oSpan.Text = oToken.GetText();
                    oFormattedString.Spans.Add(oSpan);                    
                } else if (oToken.iType == 1)
                {
                    Span oSpan = new Span();
                    oSpan.Text = oToken.GetText();
                    oSpan.FontAttributes = FontAttributes.Bold;                    
                    oFormattedString.Spans.Add(oSpan);                    
                }
                else if (oToken.iType == 2)
                {
                    Span oSpan = new Span();
                    oSpan.Text = oToken.GetText();
                    oSpan.FontAttributes = FontAttributes.Italic;                    
                    oFormattedString.Spans.Add(oSpan);                    
                }
            }           

            return oFormattedString;
        }

        /// <summary>
        /// Returns 1 if "&lt;b&gt;" appears anywhere in the value, otherwise 2 if "&lt;i&gt;"
        /// appears, otherwise 0. Bold wins when both are present.
        /// </summary>
        private static int GetTokenType(String _sValue)
        {
            int iType = 0;
            if (_sValue.IndexOf("<b>") != -1)
            {
                iType = 1;
            } else
            {
                if (_sValue.IndexOf("<i>") != -1)
                {
                    iType = 2;
                }
            }
            return iType;
        }
            

        /// <summary>
        /// A "&lt;b&gt;" anywhere is chosen before any "&lt;i&gt;". In "x &lt;i&gt;y&lt;/i&gt;
        /// &lt;b&gt;z&lt;/b&gt;" the start is found at the "&lt;b&gt;", so "x &lt;i&gt;y&lt;/i&gt;
        /// " becomes a plain token.
        /// </summary>
        private static int GetPosOfSpecialCharStart(String _sValue)
        {
            int iPos = _sValue.IndexOf("<b>");
            if (iPos == -1)
            {
                iPos = _sValue.IndexOf("<i>");                
            }
            return iPos;
        }

        /// <summary>
        /// Returns the index just past the first "&lt;/b&gt;", or, if there is none, just past the
        /// first "&lt;/i&gt;", or -1. The +4 is the length of either closing tag, which keeps each
        /// end index at 4 or more so the loop always moves forward.
        /// </summary>
        private static int GetPosOfSpecialCharEnd(String _sValue)
        {
            int iPos = _sValue.IndexOf("</b>");
            if (iPos == -1)
            {
                iPos = _sValue.IndexOf("</i>");
                if (iPos != -1)
                {
                    iPos += 4;
                }
            } else
            {
                iPos += 4;
            }            
            return iPos;
        }

        /// <summary>
        /// Prefers the message of the direct inner exception and goes only one level deep. Without
        /// an inner exception it returns the outer message.
        /// </summary>
        public static string GetErrorMessage(Exception _oException)
        {            
            Exception oException = _oException.InnerException;
            if (oException != null)
            {
                return oException.Message;
            }
            return _oException.Message;
        }

        /// <summary>
        /// Wraps a label in a padded ContentView. Both use the same attribute background color, so
        /// the padding area matches the label. The font comes from GetFont("Regular"), which is an
        /// empty string for brands other than 5.
        /// </summary>
        public static ContentView CreateAttributeLabel(String _sText)
        {            
            ContentView oContentView = new ContentView();            
            oContentView.Padding = new Thickness(5, 0, 5, 0);
            oContentView.BackgroundColor = SytavioColor.ATTRIBUTE_BACKGROUND_COLOR;
            Label oAttributeLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Start,                
                FontSize = Device.GetNamedSize(NamedSize.Default, new Label()),
                TextColor = SytavioColor.ATTRIBUTE_TEXT_COLOR,
                BackgroundColor = SytavioColor.ATTRIBUTE_BACKGROUND_COLOR,
                FontFamily = Servant.GetFont("Regular")                
            };
            oAttributeLabel.Text = _sText;
            oContentView.Content = oAttributeLabel;
            return oContentView;
        }

             
    }
}
