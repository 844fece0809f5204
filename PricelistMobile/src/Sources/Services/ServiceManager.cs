/*
 * Logs users in and downloads pricelists from a remote JSON web service into the local app
 * database, with image and PDF files saved to disk when the app runs offline. GetPricelistList
 * sends the ids already stored and asks for either a full list or an update list. For each entry
 * marked for download it calls GetPriceList, which runs six fetch steps in a fixed order:
 * navigation, products, included accessories, optional accessories, documents, translations. Each
 * step posts a request and hands the returned array to a Save method that maps JSON fields to data
 * rows and inserts them. State is shared through static Servant members: the bWebServiceCancelled
 * flag (cleared by GetHttpClient, set on TaskCanceledException), the progress labels and bar, and
 * the current pricelist description. Failures come back as returned message strings rather than
 * thrown exceptions, and an empty or null result means success or cancellation.
 */
using BRAVERO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PricelistMobile.Sources.Data;
using PricelistMobile.Sources.Services.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace PricelistMobile {
    /// <summary>
    /// Has no instance fields. Each call builds its own HttpClient and keeps results only in
    /// App.Database, files under FileSystem.AppDataDirectory and static Servant members, so an
    /// instance can be created wherever it is needed.
    /// </summary>
    public class ServiceManager {
        /// <summary>
        /// Returns null when the login is accepted and the profile is stored, and also null when
        /// the request is cancelled or times out. It returns the server's sMessage when the return
        /// code is not OK, and a text prefixed with the method name for any other exception.
        /// Callers must read Servant.bWebServiceCancelled to tell success from cancellation.
        /// </summary>
        public async Task<string> DoLogin(string _sUserName, string _sPassword) {
            try {
                // Only the user name is trimmed; the password is sent exactly as typed. A null
                // user name throws here and ends in the general catch below as an error message.
                _sUserName = _sUserName.Trim();

                LoginModel _oLoginModel = new LoginModel();
                _oLoginModel.sUserName = _sUserName;
                _oLoginModel.sPassword = _sPassword;

                // Uses a fixed 30 second timeout instead of Servant.DEFAULT_TIMEOUT. GetHttpClient
                // also clears bWebServiceCancelled, so the flag afterwards describes only this
                // request.
                HttpClient _oHttpClient = GetHttpClient(30);
                HttpContent _oContent = new StringContent(JsonConvert.SerializeObject(_oLoginModel), Encoding.UTF8, "application/json");
                String sUrl = Servant.SERVICE_PATH + "/Login/ValidateUser";
                HttpResponseMessage _oHttpMessage = await _oHttpClient.PostAsync(sUrl, _oContent);
                String json = await _oHttpMessage.Content.ReadAsStringAsync();
                // A body that is not JSON, such as an HTML error page, makes JObject.Parse throw,
                // and the general catch turns that into the returned error text.
                JObject joResponse = JObject.Parse(json);

                // The service wraps its payload in a top-level "Response" object that carries
                // sReturnCode, sMessage and the data fields.
                JToken _oServiceResponse = joResponse["Response"];
                if (_oServiceResponse != null) {
                    String _sServiceResponse = _oServiceResponse["sReturnCode"].ToString();

                    // bLocked is optional. When present it is stored before the return code is
                    // checked, so the locked state is recorded for rejected logins too.
                    if (_oServiceResponse["bLocked"] != null) {
                        Servant.bUserLocked = Convert.ToBoolean(_oServiceResponse["bLocked"].ToString());
                    }

                    // Only the exact, case-sensitive text "OK" counts as success. Any other code,
                    // such as "ok" or "ERROR", takes the sMessage branch.
                    if (!string.IsNullOrEmpty(_sServiceResponse) && _sServiceResponse == "OK") {
                        UserProfileData _oUserProfileData = new UserProfileData();
                        _oUserProfileData.sUserName = _oServiceResponse["sUserName"].ToString();
                        _oUserProfileData.sFirstName = _oServiceResponse["sFirstName"].ToString();
                        _oUserProfileData.sLastName = _oServiceResponse["sLastName"].ToString();
                        _oUserProfileData.sMail = _oServiceResponse["sMail"].ToString();
                        _oUserProfileData.sLanguageCode = _oServiceResponse["sLanguage"].ToString();

                        // The profile is saved before returning. GetPriceList later reads it back
                        // through GetUserProfile to get the language code and user name for the
                        // translation download.
                        await App.Database.SaveUserProfile(_oUserProfileData);

                        // Null rather than an empty string is the success value for this method.
                        return null;
                    } else {
                        String _sMessage = _oServiceResponse["sMessage"].ToString();
                        return _sMessage;
                    }
                } else {
                    return _oServiceResponse.ToString();
                }
            } catch (TaskCanceledException) {
                Servant.bWebServiceCancelled = true;
                return null;
            } catch (Exception _oException) {
                // Any other failure, including a missing field read by ToString on a null token,
                // is reported with the method name in front of Servant.GetErrorMessage.
                return "ServiceManager.DoLogin " + Servant.GetErrorMessage(_oException);
            }
        }

        /// <summary>
        /// Returns an empty string when every listed pricelist was handled or the work was
        /// cancelled. Otherwise it returns the first error or server message.
        /// Servant.bDownloadUpdates decides between a full reload and an incremental update.
        /// </summary>
        public async Task<string> GetPricelistList(BRAVEROLayout _oPage, string _sUserName, Int32 _iBrand, Int32 _iType, Boolean _bBeverage, Boolean _bTherma, CancellationTokenSource _oCancellationTokenSource) {
            // Stays empty unless the service answers with a non-OK code or a download step fails,
            // and becomes the return value on the normal path.
            string _sMessage = string.Empty;
            RequestPricelistListModel _oRequestPricelistListModel = new RequestPricelistListModel();
            _oRequestPricelistListModel.sUserName = _sUserName;
            _oRequestPricelistListModel.iBrand = _iBrand;
            _oRequestPricelistListModel.iType = _iType;
            _oRequestPricelistListModel.bBeverage = _bBeverage;
            _oRequestPricelistListModel.bTherma = _bTherma;

            try {
                // The ids of every pricelist already stored are sent to the service. An empty
                // local table sends an empty array.
                List<PricelistData> lstPriceLists = await App.Database.GetPricelists();
                // The array is sized to the local row count and filled in database order. For
                // example, stored ids 12 and 15 give ["12","15"].
                _oRequestPricelistListModel.asPricelistId = new string[lstPriceLists.Count];
                int iPriceListCounter = 0;
                foreach (var _oItem in lstPriceLists) {
                    _oRequestPricelistListModel.asPricelistId[iPriceListCounter] = _oItem.iPricelistId.ToString();
                    iPriceListCounter++;
                }

                // Also clears bWebServiceCancelled before this request starts.
                HttpClient _oHttpClient = GetHttpClient(Servant.DEFAULT_TIMEOUT);

                HttpContent _oContent = new StringContent(JsonConvert.SerializeObject(_oRequestPricelistListModel), Encoding.UTF8, "application/json");
                string sUrl = string.Empty;
                // Update mode asks only for changes against the sent ids. Full mode also wipes the
                // local table and the file folders further down.
                if (Servant.bDownloadUpdates) {
                    sUrl = Servant.SERVICE_PATH + "/Pricelist/GetUpdatePricelistList";
                } else {
                    sUrl = Servant.SERVICE_PATH + "/Pricelist/GetPricelistList";
                }

                // The caller's token can abort this post, and the client timeout can also end it
                // as a TaskCanceledException.
                HttpResponseMessage _oHttpMessage = await _oHttpClient.PostAsync(sUrl, _oContent, _oCancellationTokenSource.Token);

                String json = await _oHttpMessage.Content.ReadAsStringAsync();
                JObject joResponse = JObject.Parse(json);

                // Without a top-level Response, the whole JSON text is returned as the message. A
                // non-empty result always means the caller should stop.
                if (joResponse["Response"] == null) {
                    return joResponse.ToString();
                }

                // Response is re-parsed as a JObject. If it is not an object, Parse throws and the
                // general catch reports it.
                JObject _oServiceResponse = JObject.Parse(joResponse["Response"].ToString());
                if (_oServiceResponse != null) {
                    String _sServiceResponse = _oServiceResponse["sReturnCode"].ToString();
                    if (!string.IsNullOrEmpty(_sServiceResponse) && _sServiceResponse == "OK") {
                        // An empty lstPricelists produces a user-facing message that ends with the
                        // user name, and nothing is cleared or downloaded.
                        JToken[] _lstJsonPriceLists = _oServiceResponse["lstPricelists"].ToArray();
                        if (_lstJsonPriceLists == null || _lstJsonPriceLists.Length == 0) {
                            return Servant.GetTranslation("No pricelist not found for user:") + " " + _sUserName;
                        }


                        // Only a full download clears every stored pricelist and recreates the
                        // image and PDF folders. In update mode existing rows and files stay, and
                        // only the listed pricelists are replaced or removed.
                        if (!Servant.bDownloadUpdates) {
                            App.Database.ClearPricelistTable();
                            CreateFolders();
                        }

                        // The index advances only after a successful download, while the total
                        // counts every entry. For entries download, delete, download the labels
                        // read 1/3, 2/3, 2/3.
                        int _iCurrentIndex = 1;
                        foreach (var _oPriceList in _lstJsonPriceLists) {
                            JObject _oJsonPriceList = (JObject)_oPriceList;
                            // iUpdateType 1 means download or replace this pricelist. Any other
                            // value deletes the local pricelist with the given iPricelistId.
                            if (Convert.ToInt32(_oJsonPriceList["iUpdateType"].ToString()) == 1) {
                                // The description is kept in Servant so that every download step
                                // and Save method can put it in front of its own progress detail
                                // text.
                                Servant.sCurrentPricelistDescription = " " + _oJsonPriceList["sDescription"].ToString() + " ";
                                Servant.lblMessage.Text = Servant.GetTranslation("Download Pricelist " + string.Format("{0}/{1}", _iCurrentIndex, _lstJsonPriceLists.Count()));
                                Servant.lblMessageDetail.Text = Servant.sCurrentPricelistDescription;
                                // GetPriceList returns empty on success and on cancellation. The
                                // first non-empty message ends the loop and is returned at once,
                                // before the HideBusy call at the end.
                                _sMessage = await GetPriceList(_oJsonPriceList, _oCancellationTokenSource);
                                if (!string.IsNullOrEmpty(_sMessage)) {
                                    return _sMessage;
                                }
                                _iCurrentIndex++;
                            } else {
                                // Deletion shows the same index as the next download would, and
                                // clears the detail label.
                                Servant.sCurrentPricelistDescription = " " + _oJsonPriceList["sDescription"].ToString() + " ";
                                Servant.lblMessage.Text = Servant.GetTranslation("Deleting Pricelist " + string.Format("{0}/{1}", _iCurrentIndex, _lstJsonPriceLists.Count()));
                                Servant.lblMessageDetail.Text = "";
                                Int32 _iPricelistIdToDelete = Convert.ToInt32(_oJsonPriceList["iPricelistId"].ToString());
                                // Removes only the rows for this one id, and no files are deleted
                                // here.
                                App.Database.ClearPricelistTable(_iPricelistIdToDelete);
                            }
                        }
                    } else {
                        // A non-OK code keeps the server message and falls through to HideBusy and
                        // the final return.
                        _sMessage = _oServiceResponse["sMessage"].ToString();
                    }
                } else {
                    return _oServiceResponse.ToString();
                }
            } catch (TaskCanceledException) {
                Servant.bWebServiceCancelled = true;
            }
            catch (Exception _oException) {
                // An exception returns before the busy indicator is hidden.
                return "ServiceManager.GetPricelist " + Servant.GetErrorMessage(_oException);
            }

            // Reached only on the OK path, the non-OK path and the cancellation path.
            Servant.HideBusy(_oPage);
            return _sMessage;
        }

        /// <summary>
        /// Sends the same request as GetPricelistList, but always to the update endpoint, and
        /// stores nothing. It returns true only when the service answers OK with at least one
        /// pricelist entry, whether for download or delete. Missing Response, non-OK codes,
        /// cancellation and exceptions all give false, so false cannot tell "no updates" apart from
        /// "request failed".
        /// </summary>
        public async Task<Boolean> GetUpdates(BRAVEROLayout _oPage, string _sUserName, Int32 _iBrand, Int32 _iType, Boolean _bBeverage, Boolean _bTherma, CancellationTokenSource _oCancellationTokenSource) {
            RequestPricelistListModel _oRequestPricelistListModel = new RequestPricelistListModel();
            _oRequestPricelistListModel.sUserName = _sUserName;
            _oRequestPricelistListModel.iBrand = _iBrand;
            _oRequestPricelistListModel.iType = _iType;
            _oRequestPricelistListModel.bBeverage = _bBeverage;
            _oRequestPricelistListModel.bTherma = _bTherma;

            try {
                // Sends the ids of the stored pricelists so the service can decide which ones
                // changed, exactly as GetPricelistList does.
                List<PricelistData> lstPriceLists = await App.Database.GetPricelists();
                _oRequestPricelistListModel.asPricelistId = new string[lstPriceLists.Count];
                int iPriceListCounter = 0;
                foreach (var _oItem in lstPriceLists) {
                    _oRequestPricelistListModel.asPricelistId[iPriceListCounter] = _oItem.iPricelistId.ToString();
                    iPriceListCounter++;
                }

                HttpClient _oHttpClient = GetHttpClient(Servant.DEFAULT_TIMEOUT);

                HttpContent _oContent = new StringContent(JsonConvert.SerializeObject(_oRequestPricelistListModel), Encoding.UTF8, "application/json");
                String sUrl = Servant.SERVICE_PATH + "/Pricelist/GetUpdatePricelistList";

                HttpResponseMessage _oHttpMessage = await _oHttpClient.PostAsync(sUrl, _oContent, _oCancellationTokenSource.Token);

                String json = await _oHttpMessage.Content.ReadAsStringAsync();
                JObject joResponse = JObject.Parse(json);

                // A reply without a Response object counts as "no updates".
                if (joResponse["Response"] == null) {
                    return false;
                }

                JObject _oServiceResponse = JObject.Parse(joResponse["Response"].ToString());
                if (_oServiceResponse != null) {
                    String _sServiceResponse = _oServiceResponse["sReturnCode"].ToString();
                    // Every path below ends in a boolean. Only "OK" together with a non-empty list
                    // yields true.
                    if (!string.IsNullOrEmpty(_sServiceResponse)) {
                        if (_sServiceResponse == "OK") {
                            JToken[] _lstJsonPriceLists = _oServiceResponse["lstPricelists"].ToArray();
                            if (_lstJsonPriceLists == null || _lstJsonPriceLists.Length == 0) {
                                return false;
                            }

                            return true;
                        } else {
                            return false;
                        }
                    } else {
                        return false;
                    }
                } else {
                    return false;
                }
            } catch (TaskCanceledException) {
                // Cancellation or timeout also sets the shared flag before returning false.
                Servant.bWebServiceCancelled = true;
                return false;
            }
            catch (Exception) {
                return false;
            }
        }

        /// <summary>
        /// Builds the pricelist header from its JSON entry and removes any stored rows for that id.
        /// It then runs the six fetch steps in order; each step runs only while the previous ones
        /// returned empty and no cancellation was recorded. The header row is inserted last, only
        /// after every step succeeded, so a half-downloaded pricelist has detail rows but no
        /// header. The returned text is the first step's error, or empty.
        /// </summary>
        private async Task<String> GetPriceList(JObject _oJsonPriceList, CancellationTokenSource _oCancellationTokenSource) {
            UserProfileData _oUserProfileData = new UserProfileData();
            // Replaces the freshly created object with the profile that DoLogin stored. Its
            // language code and user name feed the translation step.
            _oUserProfileData = await App.Database.GetUserProfile(Servant.GetUserName());

            PricelistData _oPricelistData = new PricelistData();
            _oPricelistData.iPricelistId = Convert.ToInt32(_oJsonPriceList["iPricelistId"].ToString());
            _oPricelistData.iBrand = Convert.ToInt32(_oJsonPriceList["iBrand"].ToString());
            _oPricelistData.sLanguageCode = _oJsonPriceList["sLanguageCode"].ToString();
            _oPricelistData.sDescription = _oJsonPriceList["sDescription"].ToString();
            _oPricelistData.sCountryCode = _oJsonPriceList["sCountryCode"].ToString();
            _oPricelistData.iYear = Convert.ToInt32(_oJsonPriceList["iYear"].ToString());
            _oPricelistData.iType = Convert.ToInt32(_oJsonPriceList["iType"].ToString());
            _oPricelistData.sCurSymbol = _oJsonPriceList["sCurSymbol"].ToString();
            _oPricelistData.sLevelStandardPower = _oJsonPriceList["sLevelStandardPower"].ToString();
            // Both view flags are optional in the JSON. Absent ones keep the default value of
            // PricelistData.
            if (_oJsonPriceList["bViewPNCLaundry"] != null) {
                _oPricelistData.bViewPNCLaundry = Convert.ToBoolean(_oJsonPriceList["bViewPNCLaundry"].ToString());
            }
            if (_oJsonPriceList["bViewPowerLaundry"] != null) {
                _oPricelistData.bViewPowerLaundry = Convert.ToBoolean(_oJsonPriceList["bViewPowerLaundry"].ToString());
            }

            // Clearing this id first means a re-download replaces earlier rows instead of adding
            // duplicates.
            App.Database.ClearPricelistTable(_oPricelistData.iPricelistId);

            string _sMessage = string.Empty;
            // Each step starts its request through GetHttpClient, which clears
            // bWebServiceCancelled. The flag tested after a step therefore reflects that step's
            // own requests and downloads.
            _sMessage = await GetPricelistNavigation(_oPricelistData.iPricelistId, _oCancellationTokenSource);
            // The bar is set after each attempted step whatever its result, moving through 0.1,
            // 0.2, 0.4, 0.6, 0.8 and 1.
            Servant.oProgressBar.Progress = 0.1;
            if (string.IsNullOrEmpty(_sMessage) && !Servant.bWebServiceCancelled) {
                _sMessage = await GetPricelistProducts(_oPricelistData.iPricelistId, _oCancellationTokenSource);
                Servant.oProgressBar.Progress = 0.2;
            }

            if (string.IsNullOrEmpty(_sMessage) && !Servant.bWebServiceCancelled) {
                _sMessage = await GetPricelistIncludedAccessories(_oPricelistData.iPricelistId, _oCancellationTokenSource);
                Servant.oProgressBar.Progress = 0.4;
            }

            if (string.IsNullOrEmpty(_sMessage) && !Servant.bWebServiceCancelled) {
                _sMessage = await GetPricelistOptionalAccessories(_oPricelistData.iPricelistId, _oCancellationTokenSource);
                Servant.oProgressBar.Progress = 0.6;
            }
            if (string.IsNullOrEmpty(_sMessage) && !Servant.bWebServiceCancelled) {
                _sMessage = await GetPricelistDocuments(_oPricelistData.iPricelistId, _oCancellationTokenSource);
                Servant.oProgressBar.Progress = 0.8;
            }

            if (string.IsNullOrEmpty(_sMessage) && !Servant.bWebServiceCancelled) {
                // Translations are requested for this pricelist's brand and type, combined with
                // the logged-in user's language code and user name.
                _sMessage = await GetTranslations(_oPricelistData.iBrand, _oUserProfileData.sLanguageCode, _oUserProfileData.sUserName, _oPricelistData.iType, _oCancellationTokenSource);
                Servant.oProgressBar.Progress = 1;
            }

            if (string.IsNullOrEmpty(_sMessage) && !Servant.bWebServiceCancelled) {
                // The header row is written last, so it marks a complete download.
                await App.Database.InsertPricelist(_oPricelistData);
            }
            return _sMessage;
        }
        /// <summary>
        /// Deletes the image and PDF folders if they exist and creates them empty. It returns true
        /// in every case, and the caller ignores the value.
        /// </summary>
        private Boolean CreateFolders() {
            if (Servant.FolderExist(Servant.IMAGE_FOLDER_NAME)) {
                Servant.DeleteFolder(Servant.IMAGE_FOLDER_NAME);
            }
            Servant.CreateFolder(Servant.IMAGE_FOLDER_NAME);

            if (Servant.FolderExist(Servant.PDF_FOLDER_NAME)) {
                Servant.DeleteFolder(Servant.PDF_FOLDER_NAME);
            }
            Servant.CreateFolder(Servant.PDF_FOLDER_NAME);
            return true;
        }

        /// <summary>
        /// Posts the pricelist id and saves the lstNavigation array. It returns empty on success
        /// and on cancellation, leaving the flag for GetPriceList to check. The boolean from
        /// SavePriceListNavigation is not used, so a save stopped by the token still returns empty
        /// here.
        /// </summary>
        private async Task<String> GetPricelistNavigation(Int32 _iPricelistId, CancellationTokenSource oCancellationTokenSource) {
            try {
                Servant.lblMessageDetail.Text = Servant.sCurrentPricelistDescription + Servant.GetTranslation(" Downloading Navigation ");

                HttpClient _oHttpClient = GetHttpClient(Servant.DEFAULT_TIMEOUT);
                RequestPricelistModel _oRequestPricelistModel = new RequestPricelistModel();
                _oRequestPricelistModel.iPricelistId = _iPricelistId;
                HttpContent _oContent = new StringContent(JsonConvert.SerializeObject(_oRequestPricelistModel), Encoding.UTF8, "application/json");
                String sUrl = Servant.SERVICE_PATH + "/Pricelist/GetPricelistNavigation";
                // Posts with the caller's token, so cancelling stops the navigation request as
                // well as the save loop.
                HttpResponseMessage _oHttpMessage = await _oHttpClient.PostAsync(sUrl, _oContent, oCancellationTokenSource.Token);

                String json = await _oHttpMessage.Content.ReadAsStringAsync();
                JObject joResponse = JObject.Parse(json);

                // The Response token is used directly here, without the re-parse that
                // GetPricelistList performs.
                JToken _oServiceResponse = joResponse["Response"];
                if (_oServiceResponse != null) {
                    String _sServiceResponse = _oServiceResponse["sReturnCode"].ToString();
                    // Only the exact text "OK" leads to saving. Any other code returns the
                    // server's sMessage to GetPriceList, which skips the remaining steps.
                    if (!string.IsNullOrEmpty(_sServiceResponse) && _sServiceResponse == "OK") {
                        JToken[] _lstJsonNavigation = _oServiceResponse["lstNavigation"].ToArray();
                        await SavePriceListNavigation(_lstJsonNavigation, oCancellationTokenSource);
                        return string.Empty;
                    } else {
                        return _oServiceResponse["sMessage"].ToString();
                    }
                } else {
                    return _oServiceResponse.ToString();
                }
            } catch (TaskCanceledException) {
                Servant.bWebServiceCancelled = true;
                // The empty return lets GetPriceList continue its checks, where the set flag stops
                // the later steps.
                return string.Empty;
            }
            catch (Exception _oException) {
                return "ServiceManager.GetPricelistNavigation " + Servant.GetErrorMessage(_oException);
            }
        }
        /// <summary>
        /// Same request and response pattern as the navigation step, reading the lstProducts array
        /// and saving it through SavePriceListProducts.
        /// </summary>
        private async Task<String> GetPricelistProducts(Int32 _iPricelistId, CancellationTokenSource oCancellationTokenSource) {
            try {
                Servant.lblMessageDetail.Text = Servant.sCurrentPricelistDescription + Servant.GetTranslation(" Downloading Product ");

                HttpClient _oHttpClient = GetHttpClient(Servant.DEFAULT_TIMEOUT);
                RequestPricelistModel _oRequestPricelistModel = new RequestPricelistModel();
                _oRequestPricelistModel.iPricelistId = _iPricelistId;
                HttpContent _oContent = new StringContent(JsonConvert.SerializeObject(_oRequestPricelistModel), Encoding.UTF8, "application/json");
                String sUrl = Servant.SERVICE_PATH + "/Pricelist/GetPricelistProducts";
                HttpResponseMessage _oHttpMessage = await _oHttpClient.PostAsync(sUrl, _oContent, oCancellationTokenSource.Token);

                String json = await _oHttpMessage.Content.ReadAsStringAsync();
                JObject joResponse = JObject.Parse(json);

                JToken _oServiceResponse = joResponse["Response"];
                if (_oServiceResponse != null) {
                    String _sServiceResponse = _oServiceResponse["sReturnCode"].ToString();
                    if (!string.IsNullOrEmpty(_sServiceResponse) && _sServiceResponse == "OK") {
                        // The product array drives SavePriceListProducts, which may also download
                        // one image per product when the app is offline.
                        JToken[] _lstJsonProducts = _oServiceResponse["lstProducts"].ToArray();
                        await SavePriceListProducts(_lstJsonProducts, oCancellationTokenSource);
                        return string.Empty;
                    } else {
                        return _oServiceResponse["sMessage"].ToString();
                    }
                } else {
                    return _oServiceResponse.ToString();
                }
            } catch (TaskCanceledException) {
                Servant.bWebServiceCancelled = true;
                return string.Empty;
            }
            catch (Exception _oException) {
                return "ServiceManager.GetPricelistProducts " + Servant.GetErrorMessage(_oException);
            }
        }
        /// <summary>
        /// Same pattern, reading lstIncludedAccessories. Included and optional accessories share
        /// SavePriceListAccessories, and each row's bOptional comes from the item's own JSON, not
        /// from which endpoint answered.
        /// </summary>
        private async Task<string> GetPricelistIncludedAccessories(Int32 _iPricelistId, CancellationTokenSource _oCancellationTokenSource) {
            try {
                Servant.lblMessageDetail.Text = Servant.sCurrentPricelistDescription + Servant.GetTranslation(" Downloading Included Accessories ");

                HttpClient _oHttpClient = GetHttpClient(Servant.DEFAULT_TIMEOUT);
                RequestPricelistModel _oRequestPricelistModel = new RequestPricelistModel();
                _oRequestPricelistModel.iPricelistId = _iPricelistId;
                HttpContent _oContent = new StringContent(JsonConvert.SerializeObject(_oRequestPricelistModel), Encoding.UTF8, "application/json");
                String sUrl = Servant.SERVICE_PATH + "/Pricelist/GetPricelistIncludedAccessories";
                HttpResponseMessage _oHttpMessage = await _oHttpClient.PostAsync(sUrl, _oContent, _oCancellationTokenSource.Token);

                String json = await _oHttpMessage.Content.ReadAsStringAsync();
                JObject joResponse = JObject.Parse(json);

                JToken _oServiceResponse = joResponse["Response"];
                if (_oServiceResponse != null) {
                    String _sServiceResponse = _oServiceResponse["sReturnCode"].ToString();
                    if (!string.IsNullOrEmpty(_sServiceResponse) && _sServiceResponse == "OK") {
                        JToken[] _lstJsonIncludedAccessories = _oServiceResponse["lstIncludedAccessories"].ToArray();
                        await SavePriceListAccessories(_lstJsonIncludedAccessories, _oCancellationTokenSource);
                        return string.Empty;
                    } else {
                        return _oServiceResponse["sMessage"].ToString();
                    }
                } else {
                    return _oServiceResponse.ToString();
                }
            } catch (TaskCanceledException) {
                Servant.bWebServiceCancelled = true;
                return string.Empty;
            }
            catch (Exception _oException) {
                return "ServiceManager.GetPricelistIncludedAccessories " + Servant.GetErrorMessage(_oException);
            }
        }
        /// <summary>
        /// Same pattern as the included accessories, against the optional accessories endpoint.
        /// </summary>
        private async Task<String> GetPricelistOptionalAccessories(Int32 _iPricelistId, CancellationTokenSource _oCancellationTokenSource) {
            try {
                Servant.lblMessageDetail.Text = Servant.sCurrentPricelistDescription + Servant.GetTranslation(" Downloading Optional Accessories ");

                HttpClient _oHttpClient = GetHttpClient(Servant.DEFAULT_TIMEOUT);
                RequestPricelistModel _oRequestPricelistModel = new RequestPricelistModel();
                _oRequestPricelistModel.iPricelistId = _iPricelistId;
                HttpContent _oContent = new StringContent(JsonConvert.SerializeObject(_oRequestPricelistModel), Encoding.UTF8, "application/json");
                String sUrl = Servant.SERVICE_PATH + "/Pricelist/GetPricelistOptionalAccessories";
                HttpResponseMessage _oHttpMessage = await _oHttpClient.PostAsync(sUrl, _oContent, _oCancellationTokenSource.Token);

                String json = await _oHttpMessage.Content.ReadAsStringAsync();
                JObject joResponse = JObject.Parse(json);

                JToken _oServiceResponse = joResponse["Response"];
                if (_oServiceResponse != null) {
                    String _sServiceResponse = _oServiceResponse["sReturnCode"].ToString();
                    if (!string.IsNullOrEmpty(_sServiceResponse) && _sServiceResponse == "OK") {
                        // The key "lstOptioanlAccessories" is read exactly as written, so it has
                        // to match the service's JSON field name character for character.
                        JToken[] _lstJsonOptionalAccessories = _oServiceResponse["lstOptioanlAccessories"].ToArray();
                        await SavePriceListAccessories(_lstJsonOptionalAccessories, _oCancellationTokenSource);
                        return string.Empty;
                    } else {
                        return _oServiceResponse["sMessage"].ToString();
                    }
                } else {
                    return _oServiceResponse.ToString();
                }
            } catch (TaskCanceledException) {
                Servant.bWebServiceCancelled = true;
                return string.Empty;
            }
            catch (Exception _oException) {
                return "ServiceManager.GetPricelistOptionalAccessories " + Servant.GetErrorMessage(_oException);
            }
        }
        /// <summary>
        /// Same pattern, reading lstDocuments and passing them to SavePriceListDocuments, which may
        /// download a PDF and a preview image per document.
        /// </summary>
        private async Task<String> GetPricelistDocuments(Int32 _iPricelistId, CancellationTokenSource _oCancellationTokenSource) {
            try {
                Servant.lblMessageDetail.Text = Servant.sCurrentPricelistDescription + Servant.GetTranslation(" Downloading Documents ");

                HttpClient _oHttpClient = GetHttpClient(Servant.DEFAULT_TIMEOUT);
                RequestPricelistModel _oRequestPricelistModel = new RequestPricelistModel();
                _oRequestPricelistModel.iPricelistId = _iPricelistId;
                HttpContent _oContent = new StringContent(JsonConvert.SerializeObject(_oRequestPricelistModel), Encoding.UTF8, "application/json");
                String sUrl = Servant.SERVICE_PATH + "/Pricelist/GetPricelistDocuments";
                HttpResponseMessage _oHttpMessage = await _oHttpClient.PostAsync(sUrl, _oContent, _oCancellationTokenSource.Token);

                String json = await _oHttpMessage.Content.ReadAsStringAsync();
                JObject joResponse = JObject.Parse(json);

                JToken _oServiceResponse = joResponse["Response"];
                if (_oServiceResponse != null) {
                    String _sServiceResponse = _oServiceResponse["sReturnCode"].ToString();
                    if (!string.IsNullOrEmpty(_sServiceResponse) && _sServiceResponse == "OK") {
                        JToken[] _lstDocuments = _oServiceResponse["lstDocuments"].ToArray();
                        await SavePriceListDocuments(_lstDocuments, _oCancellationTokenSource);
                        return string.Empty;
                    } else {
                        return _oServiceResponse["sMessage"].ToString();
                    }
                } else {
                    return _oServiceResponse.ToString();
                }
            } catch (TaskCanceledException) {
                Servant.bWebServiceCancelled = true;
                return string.Empty;
            }
            catch (Exception _oException) {
                return "ServiceManager.GetPricelistOptionalAccessories " + Servant.GetErrorMessage(_oException);
            }
        }
        /// <summary>
        /// Posts brand, language code, user name and type to the translation endpoint and stores
        /// the lstTranslation array. Cancellation returns empty with the flag set, like the other
        /// steps.
        /// </summary>
        private async Task<String> GetTranslations(Int32 _iBrand, string _sLanguageCode, string _sUserName, Int32 _iType, CancellationTokenSource oCancellationTokenSource) {
            try {
                Servant.lblMessageDetail.Text = Servant.sCurrentPricelistDescription + Servant.GetTranslation(" Downloading Translations ");

                HttpClient _oHttpClient = GetHttpClient(Servant.DEFAULT_TIMEOUT);
                RequestTranslationModel _oRequestTranslationModel = new RequestTranslationModel();
                _oRequestTranslationModel.iBrand = _iBrand;
                _oRequestTranslationModel.slanguageCode = _sLanguageCode;
                _oRequestTranslationModel.sUserName = _sUserName;
                _oRequestTranslationModel.iType = _iType;
                HttpContent _oContent = new StringContent(JsonConvert.SerializeObject(_oRequestTranslationModel), Encoding.UTF8, "application/json");
                String sUrl = Servant.SERVICE_PATH + "/Utility/GetTranslations";
                HttpResponseMessage _oHttpMessage = await _oHttpClient.PostAsync(sUrl, _oContent, oCancellationTokenSource.Token);

                String json = await _oHttpMessage.Content.ReadAsStringAsync();
                JObject joResponse = JObject.Parse(json);

                JToken _oServiceResponse = joResponse["Response"];
                if (_oServiceResponse != null) {
                    String _sServiceResponse = _oServiceResponse["sReturnCode"].ToString();
                    if (!string.IsNullOrEmpty(_sServiceResponse) && _sServiceResponse == "OK") {
                        JToken[] _lstTranslations = _oServiceResponse["lstTranslation"].ToArray();
                        // SaveTranslations takes no token, so once the response has arrived the
                        // whole list is stored even if cancellation is requested meanwhile.
                        await SaveTranslations(_lstTranslations);
                        return string.Empty;
                    } else {
                        return _oServiceResponse["sMessage"].ToString();
                    }
                } else {
                    return _oServiceResponse.ToString();
                }
            } catch (TaskCanceledException) {
                Servant.bWebServiceCancelled = true;
                return string.Empty;
            }
            catch (Exception _oException) {
                return "ServiceManager.GetTranslation " + Servant.GetErrorMessage(_oException);
            }
        }

        /// <summary>
        /// Posts the log entry and ignores the response content and status. It returns empty after
        /// a sent request and after a cancellation. Because it goes through GetHttpClient, a call
        /// made during a download clears bWebServiceCancelled.
        /// </summary>
        public async Task<string> WriteLog(LogModel _oLogModel) {
            try {
                HttpClient _oHttpClient = GetHttpClient(Servant.DEFAULT_TIMEOUT);
                HttpContent _oContent = new StringContent(JsonConvert.SerializeObject(_oLogModel), Encoding.UTF8, "application/json");
                String sUrl = Servant.SERVICE_PATH + "/Utility/WriteLog";
                // No cancellation token is passed, so only the client timeout can cancel this
                // post.
                HttpResponseMessage _oHttpMessage = await _oHttpClient.PostAsync(sUrl, _oContent);
            } catch (TaskCanceledException) {
                Servant.bWebServiceCancelled = true;
            }
            catch (Exception _oException) {
                return "ServiceManager.GetPricelistOptionalAccessories " + Servant.GetErrorMessage(_oException);
            }
            return string.Empty;
        }

        /// <summary>
        /// Maps each navigation node to a row. An attribute row is added when the node carries a
        /// non-empty attribute object. In offline mode the special page PDFs are downloaded and
        /// their paths replaced by local ones. Returns false when the token is cancelled after a
        /// node has been written, and true otherwise, including for a null or empty array.
        /// </summary>
        private async Task<Boolean> SavePriceListNavigation(JToken[] _lstJsonNavigation, CancellationTokenSource _oCancellationTokenSource) {
            if (_lstJsonNavigation != null) {
                if (_lstJsonNavigation.Length > 0) {
                    int _iCounter = 1;
                    foreach (var _oJsonNavigation in _lstJsonNavigation) {
                        JObject _oNavigation = (JObject)_oJsonNavigation;
                        // The detail label shows the position, for example "Saving Navigation
                        // 3/40" for the third of 40 nodes.
                        Servant.lblMessageDetail.Text = Servant.sCurrentPricelistDescription + Servant.GetTranslation(" Saving Navigation ") + string.Format("{0}/{1}", _iCounter, _lstJsonNavigation.Count());
                        PricelistNavigationData _oPricelistNavigationData = new PricelistNavigationData();
                        _oPricelistNavigationData.iPriceListId = Convert.ToInt32(_oNavigation["iPriceListId"].ToString());
                        _oPricelistNavigationData.iNavigationCode = Convert.ToInt32(_oNavigation["iNavigationCode"].ToString());
                        _oPricelistNavigationData.iBrand = Convert.ToInt32(_oNavigation["iBrand"].ToString());
                        _oPricelistNavigationData.sLevel1 = _oNavigation["sLevel1"].ToString();
                        _oPricelistNavigationData.sLevel2 = _oNavigation["sLevel2"].ToString();
                        _oPricelistNavigationData.sLevel3 = _oNavigation["sLevel3"].ToString();
                        _oPricelistNavigationData.sLevel4 = _oNavigation["sLevel4"].ToString();
                        _oPricelistNavigationData.iNavigationOrder = Convert.ToInt32(_oNavigation["iNavigationOrder"].ToString());
                        _oPricelistNavigationData.iNodeType = Convert.ToInt32(_oNavigation["iNodeType"].ToString());
                        _oPricelistNavigationData.sNavigationDescription = _oNavigation["sNavigationDescription"].ToString();
                        _oPricelistNavigationData.sLanguageCode = _oNavigation["sLanguageCode"].ToString();
                        _oPricelistNavigationData.sDescription = _oNavigation["sDescription"].ToString();
                        _oPricelistNavigationData.sCountryCode = _oNavigation["sCountryCode"].ToString();

                        var _oJsonNavigationAttribute = _oNavigation["oPricelistNavigationNodeAttribute"];

                        // An empty attribute object {} has no values and produces no attribute
                        // row; the navigation row is still inserted.
                        if (_oJsonNavigationAttribute.HasValues) {
                            PricelistNavigationAttributeData _oPricelistNavigationAttributeData = new PricelistNavigationAttributeData();
                            _oPricelistNavigationAttributeData.iPricelistId = Convert.ToInt32(_oJsonNavigationAttribute["iPricelistId"].ToString());
                            _oPricelistNavigationAttributeData.iNavigationCode = Convert.ToInt32(_oJsonNavigationAttribute["iNavigationCode"].ToString());
                            _oPricelistNavigationAttributeData.sBeforeText = _oJsonNavigationAttribute["sBeforeText"].ToString();
                            _oPricelistNavigationAttributeData.sAfterText = _oJsonNavigationAttribute["sAfterText"].ToString();
                            _oPricelistNavigationAttributeData.sBeforeSpecialPageFileName = _oJsonNavigationAttribute["sBeforeSpecialPageFileName"].ToString();
                            // The property and JSON key are both spelled
                            // "sAfterScecialPageFileName", and the read relies on that exact key.
                            _oPricelistNavigationAttributeData.sAfterScecialPageFileName = _oJsonNavigationAttribute["sAfterScecialPageFileName"].ToString();
                            _oPricelistNavigationAttributeData.bPrintEnergeticClass = Convert.ToBoolean(_oJsonNavigationAttribute["bPrintEnergeticClass"].ToString());
                            _oPricelistNavigationAttributeData.bNewPageBefore = Convert.ToBoolean(_oJsonNavigationAttribute["bNewPageBefore"].ToString());
                            _oPricelistNavigationAttributeData.sTitleText = _oJsonNavigationAttribute["sTitleText"].ToString();

                            // Offline mode stores local file paths for special pages. Online mode
                            // keeps the paths exactly as the service sent them.
                            if (!Servant.APP_ONLINE) {
                                if (!string.IsNullOrEmpty(_oPricelistNavigationAttributeData.sBeforeSpecialPageFileName)) {
                                    // DownloadSpecialPages returns the local path even when the
                                    // download fails, so the stored name always points into the
                                    // PDF folder here.
                                    _oPricelistNavigationAttributeData.sBeforeSpecialPageFileName = await DownloadSpecialPages(Servant.PDF_FOLDER_NAME, _oPricelistNavigationAttributeData.sBeforeSpecialPageFileName);
                                }

                                if (!string.IsNullOrEmpty(_oPricelistNavigationAttributeData.sAfterScecialPageFileName)) {
                                    _oPricelistNavigationAttributeData.sAfterScecialPageFileName = await DownloadSpecialPages(Servant.PDF_FOLDER_NAME, _oPricelistNavigationAttributeData.sAfterScecialPageFileName);
                                }
                            }
                            // The attribute row is written before its navigation row.
                            await App.Database.InsertPricelistNavigationAttribute(_oPricelistNavigationAttributeData);
                        }
                        await App.Database.InsertPricelistNavigation(_oPricelistNavigationData);
                        // Cancellation is checked only after the current node's rows are written,
                        // so no node is left half-stored.
                        if (_oCancellationTokenSource.IsCancellationRequested) {
                            return false;
                        }
                        _iCounter++;
                    }
                }
            }

            return true;
        }
        /// <summary>
        /// Maps each product, and its optional attribute object, to rows. In offline mode it
        /// downloads the product image into the image folder while keeping the remote sPriFilePath
        /// in the row. Returns false if an image download was cancelled or the token was cancelled
        /// after an insert, and true otherwise.
        /// </summary>
        private async Task<Boolean> SavePriceListProducts(JToken[] _lstJsonProducts, CancellationTokenSource _oCancellationTokenSource) {
            if (_lstJsonProducts != null) {
                if (_lstJsonProducts.Length > 0) {
                    int _iCounter = 1;
                    foreach (var _oJsonProduct in _lstJsonProducts) {
                        JObject _oJsonProductItem = (JObject)_oJsonProduct;
                        Servant.lblMessageDetail.Text = Servant.sCurrentPricelistDescription + Servant.GetTranslation(" Saving Products ") + string.Format("{0}/{1}", _iCounter, _lstJsonProducts.Count());
                        PricelistProductData _oPricelistProductData = new PricelistProductData();
                        _oPricelistProductData.iPriceListId = Convert.ToInt32(_oJsonProductItem["iPriceListId"].ToString());
                        _oPricelistProductData.iLevel = Convert.ToInt32(_oJsonProductItem["iLevel"].ToString());
                        _oPricelistProductData.sIntCode = _oJsonProductItem["sIntCode"].ToString();
                        _oPricelistProductData.iBrand = Convert.ToInt32(_oJsonProductItem["iBrand"].ToString());
                        _oPricelistProductData.sProductDescription = _oJsonProductItem["sProductDescription"].ToString();
                        _oPricelistProductData.iProductOrder = Convert.ToInt32(_oJsonProductItem["iProductOrder"].ToString());
                        _oPricelistProductData.sDescription = _oJsonProductItem["sDescription"].ToString();
                        _oPricelistProductData.fPrice = (float)Convert.ToDouble(_oJsonProductItem["fPrice"].ToString());
                        _oPricelistProductData.sPNC = _oJsonProductItem["sPNC"].ToString();
                        _oPricelistProductData.sShortProductDescription = _oJsonProductItem["sShortProductDescription"].ToString();
                        _oPricelistProductData.sCommModel = _oJsonProductItem["sCommModel"].ToString();
                        _oPricelistProductData.sFactModel = _oJsonProductItem["sFactModel"].ToString();
                        _oPricelistProductData.sPriFilePath = _oJsonProductItem["sPriFilePath"].ToString();
                        _oPricelistProductData.iNodeType = Convert.ToInt32(_oJsonProductItem["iNodeType"].ToString());
                        _oPricelistProductData.bConnectable = Convert.ToBoolean(_oJsonProductItem["bConnectable"].ToString());
                        _oPricelistProductData.bQualifiesForIndustry40 = Convert.ToBoolean(_oJsonProductItem["bQualifiesForIndustry40"].ToString());
                        _oPricelistProductData.iModelOrder = Convert.ToInt32(_oJsonProductItem["iModelOrder"].ToString());

                        if (!Servant.APP_ONLINE && !string.IsNullOrEmpty(_oPricelistProductData.sPriFilePath)) {
                            // The image is saved under the last segment of the remote path. Code
                            // that shows it must rebuild the local name the same way from
                            // sPriFilePath.
                            await DownloadImage(Servant.IMAGE_FOLDER_NAME, _oPricelistProductData.sPriFilePath, _oCancellationTokenSource);
                            // DownloadImage sets the flag on cancellation or timeout. The loop
                            // then stops before this product is inserted, and earlier products
                            // stay stored.
                            if (Servant.bWebServiceCancelled) {
                                return false;
                            }
                        }

                        var _oJsonProductAttribute = _oJsonProductItem["oPricelistProductAttributeModel"];

                        // Unlike the navigation attribute, a missing attribute token is also
                        // accepted here and simply yields no attribute row.
                        if (_oJsonProductAttribute != null && _oJsonProductAttribute.HasValues) {
                            PricelistProductAttributeData _oPricelistProductAttributeData = new PricelistProductAttributeData();
                            _oPricelistProductAttributeData.iPriceListId = Convert.ToInt32(_oJsonProductAttribute["iPriceListId"].ToString());
                            _oPricelistProductAttributeData.sIntCode = _oJsonProductAttribute["sIntCode"].ToString();
                            _oPricelistProductAttributeData.iBrand = Convert.ToInt32(_oJsonProductAttribute["iBrand"].ToString());
                            _oPricelistProductAttributeData.fHeight = (float)Convert.ToDouble(_oJsonProductAttribute["fHeight"].ToString());
                            _oPricelistProductAttributeData.fWidth = (float)Convert.ToDouble(_oJsonProductAttribute["fWidth"].ToString());
                            _oPricelistProductAttributeData.fDepth = (float)Convert.ToDouble(_oJsonProductAttribute["fDepth"].ToString());
                            _oPricelistProductAttributeData.sVoltage = _oJsonProductAttribute["sVoltage"].ToString();
                            _oPricelistProductAttributeData.sPhases = _oJsonProductAttribute["sPhases"].ToString();
                            _oPricelistProductAttributeData.sFrequency = _oJsonProductAttribute["sFrequency"].ToString();
                            _oPricelistProductAttributeData.fWeightNet = (float)Convert.ToDouble(_oJsonProductAttribute["fWeightNet"].ToString());
                            _oPricelistProductAttributeData.fWeightEurope = (float)Convert.ToDouble(_oJsonProductAttribute["fWeightEurope"].ToString());
                            _oPricelistProductAttributeData.fVolumeEurope = (float)Convert.ToDouble(_oJsonProductAttribute["fVolumeEurope"].ToString());
                            _oPricelistProductAttributeData.fPowerGas = (float)Convert.ToDouble(_oJsonProductAttribute["fPowerGas"].ToString());
                            _oPricelistProductAttributeData.sHACCP = _oJsonProductAttribute["sHACCP"].ToString();
                            _oPricelistProductAttributeData.fPowerElek = (float)Convert.ToDouble(_oJsonProductAttribute["fPowerElek"].ToString());
                            _oPricelistProductAttributeData.sEnergyClass = _oJsonProductAttribute["sEnergyClass"].ToString();
                            _oPricelistProductAttributeData.fEnergyConsYear = (float)Convert.ToDouble(_oJsonProductAttribute["fEnergyConsYear"].ToString());
                            _oPricelistProductAttributeData.sWorkingConditions = _oJsonProductAttribute["sWorkingConditions"].ToString();
                            _oPricelistProductAttributeData.fNetCap = (float)Convert.ToDouble(_oJsonProductAttribute["fNetCap"].ToString());
                            _oPricelistProductAttributeData.fPowerSTDElek = (float)Convert.ToDouble(_oJsonProductAttribute["fPowerSTDElek"].ToString());
                            // The attribute row is written before its product row.
                            await App.Database.InsertPricelistProductAttribute(_oPricelistProductAttributeData);
                        }
                        await App.Database.InsertPricelistProduct(_oPricelistProductData);
                        if (_oCancellationTokenSource.IsCancellationRequested) {
                            return false;
                        }
                        _iCounter++;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Shared by included and optional accessories. Each item becomes one row, and in offline
        /// mode the accessory image is downloaded the same way as product images. Returns false on
        /// a cancelled image download or a cancelled token, and true otherwise.
        /// </summary>
        private async Task<Boolean> SavePriceListAccessories(JToken[] _lstAccessories, CancellationTokenSource _oCancellationTokenSource) {
            if (_lstAccessories != null) {
                if (_lstAccessories.Length > 0) {
                    int _iCounter = 1;
                    foreach (var _oAccessory in _lstAccessories) {
                        JObject _oAccessoryItem = (JObject)_oAccessory;
                        Servant.lblMessageDetail.Text = Servant.sCurrentPricelistDescription + Servant.GetTranslation(" Saving Accessories ") + string.Format("{0}/{1}", _iCounter, _lstAccessories.Count());
                        PricelistProductAccessoryData _oPricelistProductAccessoryData = new PricelistProductAccessoryData();
                        _oPricelistProductAccessoryData.iPriceListId = Convert.ToInt32(_oAccessoryItem["iPriceListId"].ToString());
                        _oPricelistProductAccessoryData.sIntCode = _oAccessoryItem["sIntCode"].ToString();
                        _oPricelistProductAccessoryData.sAccessory = _oAccessoryItem["sAccessory"].ToString();

                        // Only the text "false", in any letter case, gives false. A JSON false
                        // prints as "False" and matches, while any other text, such as "0", counts
                        // as optional.
                        if (_oAccessoryItem["bOptional"].ToString().Equals("false", StringComparison.CurrentCultureIgnoreCase)) {
                            _oPricelistProductAccessoryData.bOptional = false;
                        } else {
                            _oPricelistProductAccessoryData.bOptional = true;
                        }

                        _oPricelistProductAccessoryData.iQty = Convert.ToInt32(_oAccessoryItem["iQty"].ToString());
                        _oPricelistProductAccessoryData.fPrice = (float)Convert.ToDouble(_oAccessoryItem["fPrice"].ToString());
                        _oPricelistProductAccessoryData.sAccessoryDescription = _oAccessoryItem["sAccessoryDescription"].ToString();
                        _oPricelistProductAccessoryData.sDescription = _oAccessoryItem["sDescription"].ToString();
                        _oPricelistProductAccessoryData.iBrand = Convert.ToInt32(_oAccessoryItem["iBrand"].ToString());
                        _oPricelistProductAccessoryData.sPriFilePath = _oAccessoryItem["sPriFilePath"].ToString();
                        if (!Servant.APP_ONLINE && !string.IsNullOrEmpty(_oPricelistProductAccessoryData.sPriFilePath)) {
                            await DownloadImage(Servant.IMAGE_FOLDER_NAME, _oPricelistProductAccessoryData.sPriFilePath, _oCancellationTokenSource);
                            if (Servant.bWebServiceCancelled) {
                                return false;
                            }
                        }
                        await App.Database.InsertPricelistProductAccessory(_oPricelistProductAccessoryData);
                        // The counter is advanced before the cancellation check here. That only
                        // changes the label text, not which rows are stored.
                        _iCounter++;
                        if (_oCancellationTokenSource.IsCancellationRequested) {
                            return false;
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Maps each document to a row. In offline mode the document file is downloaded into the
        /// PDF folder and sFilePath replaced by the local path, while the preview image is
        /// downloaded but sFilePreviewPath keeps the remote path. Returns false on a cancelled
        /// preview download or a cancelled token, and true otherwise.
        /// </summary>
        private async Task<Boolean> SavePriceListDocuments(JToken[] _lstDocuments, CancellationTokenSource _oCancellationTokenSource) {
            if (_lstDocuments != null) {
                if (_lstDocuments.Length > 0) {
                    int _iCounter = 1;
                    foreach (var _oJsonDocument in _lstDocuments) {
                        JObject _oDocument = (JObject)_oJsonDocument;
                        Servant.lblMessageDetail.Text = Servant.sCurrentPricelistDescription + Servant.GetTranslation(" Saving Documents ") + string.Format("{0}/{1}", _iCounter, _lstDocuments.Count());
                        PricelistDocumentData _oPricelistDocumentData = new PricelistDocumentData();
                        _oPricelistDocumentData.iPricelistId = Convert.ToInt32(_oDocument["iPricelistId"].ToString());
                        _oPricelistDocumentData.sIntCode = _oDocument["sIntCode"].ToString();
                        _oPricelistDocumentData.sDocType = _oDocument["sDocType"].ToString();
                        _oPricelistDocumentData.sDocNumber = _oDocument["sDocNumber"].ToString();
                        _oPricelistDocumentData.sDocEdition = _oDocument["sDocEdition"].ToString();
                        _oPricelistDocumentData.sDescription = _oDocument["sDescription"].ToString();
                        _oPricelistDocumentData.iIdFile = Convert.ToInt32(_oDocument["iIdFile"].ToString());
                        _oPricelistDocumentData.sFilePath = _oDocument["sFilePath"].ToString();
                        _oPricelistDocumentData.sFilePreviewPath = _oDocument["sFilePreviewPath"].ToString();

                        if (!Servant.APP_ONLINE && !string.IsNullOrEmpty(_oPricelistDocumentData.sFilePath)) {
                            // DownloadAttachment returns the local path whether or not the file
                            // was written. The flag is checked only after the preview download
                            // below.
                            _oPricelistDocumentData.sFilePath = await DownloadAttachment(Servant.PDF_FOLDER_NAME, _oPricelistDocumentData.sFilePath, _oCancellationTokenSource);
                        }

                        if (!Servant.APP_ONLINE && !string.IsNullOrEmpty(_oPricelistDocumentData.sFilePreviewPath)) {
                            await DownloadImage(Servant.IMAGE_FOLDER_NAME, _oPricelistDocumentData.sFilePreviewPath, _oCancellationTokenSource);
                            if (Servant.bWebServiceCancelled) {
                                return false;
                            }
                        }

                        // The row is written only after both files were handled, so a cancellation
                        // during the preview download leaves this document out.
                        await App.Database.InsertPricelistDocument(_oPricelistDocumentData);
                        if (_oCancellationTokenSource.IsCancellationRequested) {
                            return false;
                        }
                        _iCounter++;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Passes each translation to DeleteTranslation and then InsertTranslation, so a
        /// translation that arrives again replaces the stored one. It then reloads
        /// App.lstTranslations from the database, even when the array was null or empty. It always
        /// returns true.
        /// </summary>
        private async Task<Boolean> SaveTranslations(JToken[] _lstTranslations) {
            if (_lstTranslations != null) {
                if (_lstTranslations.Length > 0) {
                    int _iCounter = 1;
                    foreach (var _oJsonTranslation in _lstTranslations) {
                        JObject _oTranslation = (JObject)_oJsonTranslation;
                        Servant.lblMessageDetail.Text = Servant.sCurrentPricelistDescription + Servant.GetTranslation(" Saving Translations ") + string.Format("{0}/{1}", _iCounter, _lstTranslations.Count());
                        TranslationData _oTranslationData = new TranslationData();
                        // The JSON key sTranslationId fills the property spelled sTransationId.
                        _oTranslationData.sTransationId = _oTranslation["sTranslationId"].ToString();
                        _oTranslationData.sTranslatedText = _oTranslation["sTranslatedText"].ToString();
                        _oTranslationData.sLanguageCode = _oTranslation["sLanguageCode"].ToString();

                        await App.Database.DeleteTranslation(_oTranslationData);
                        await App.Database.InsertTranslation(_oTranslationData);
                        _iCounter++;
                    }
                }
            }
            // Refreshes the in-memory list that the app's translation lookup reads, so newly saved
            // texts take effect right away.
            App.lstTranslations = await App.Database.GetTranslations();
            return true;
        }

        /// <summary>
        /// Saves the remote image under the last segment of its path inside the given folder. For
        /// example "img/prod/a1.jpg" becomes AppDataDirectory/folder/a1.jpg. It returns false only
        /// when that file already exists and true after any download attempt. A path without "/"
        /// leaves the name empty, so the target becomes the folder path itself.
        /// </summary>
        private async Task<Boolean> DownloadImage(string _sFolderImage, string _sPriFilePath, CancellationTokenSource _oCancellationTokenSource) {
            string _sLocalImageName = "";
            int iPosition = _sPriFilePath.LastIndexOf("/");
            if (iPosition != -1) {
                _sLocalImageName = _sPriFilePath.Substring(iPosition + 1);
            }
            string sDataDirectory = FileSystem.AppDataDirectory;
            sDataDirectory = Path.Combine(sDataDirectory, _sFolderImage);
            _sLocalImageName = Path.Combine(sDataDirectory, _sLocalImageName);

            // An existing file is never downloaded again, so images sharing a file name in
            // different remote folders end up as one local file.
            if (File.Exists(_sLocalImageName)) {
                return false;
            }

            try {
                // A new HttpClient is built here rather than through GetHttpClient. The shared
                // flag is not cleared, and HttpClient's default timeout applies.
                using (HttpClient _oHttpClient = new HttpClient()) {
                    // The remote path is appended to Servant.ATTACHMENT_URL to form the full
                    // address.
                    using (HttpResponseMessage httpResponse = await _oHttpClient.GetAsync(Servant.ATTACHMENT_URL + _sPriFilePath, _oCancellationTokenSource.Token)) {
                        // Non-200 responses and a token cancelled after the response arrived write
                        // nothing and still return true.
                        if (httpResponse.StatusCode == HttpStatusCode.OK && !_oCancellationTokenSource.IsCancellationRequested) {
                            byte[] imageData = await httpResponse.Content.ReadAsByteArrayAsync();

                            // UWP uses the asynchronous resizer and other platforms the
                            // synchronous one. Both receive 768 for each dimension through the
                            // IFileHelper dependency service.
                            if (Device.RuntimePlatform == "UWP") {
                                imageData = await DependencyService.Get<IFileHelper>().ResizeImageAsync(imageData, 768f, 768f);
                            } else {
                                imageData = DependencyService.Get<IFileHelper>().ResizeImage(imageData, 768f, 768f);
                            }

                            // A null or empty result from the resizer leaves no file on disk.
                            if (imageData != null) {
                                if (imageData.Length > 0) {
                                    File.WriteAllBytes(_sLocalImageName, imageData);
                                }
                            }
                        }
                    }
                }
            } catch (TaskCanceledException) {
                // The flag set here is what the Save methods check right after calling this
                // method.
                Servant.bWebServiceCancelled = true;
                return true;
            }
            catch (Exception) {
                // Other errors, such as a write or resize failure, are swallowed and reported as
                // true.
                return true;
            }
            return true;
        }
        /// <summary>
        /// Like DownloadImage, but without resizing and with spaces in the file name turned into
        /// underscores. "docs/User Manual.pdf" is saved as User_Manual.pdf, while the request still
        /// uses the original path. It returns the local path in every case, including when the file
        /// already exists and when the download fails.
        /// </summary>
        private async Task<String> DownloadAttachment(string _sFolderAttachment, string _sPriFilePath, CancellationTokenSource _oCancellationTokenSource) {
            string _sLocalAttachmentName = "";
            int iPosition = _sPriFilePath.LastIndexOf("/");
            if (iPosition != -1) {
                _sLocalAttachmentName = _sPriFilePath.Substring(iPosition + 1);
                _sLocalAttachmentName = _sLocalAttachmentName.Replace(" ", "_");
            }
            string sDataDirectory = FileSystem.AppDataDirectory;
            sDataDirectory = Path.Combine(sDataDirectory, _sFolderAttachment);
            _sLocalAttachmentName = Path.Combine(sDataDirectory, _sLocalAttachmentName);

            // An existing local copy is returned without contacting the server.
            if (File.Exists(_sLocalAttachmentName)) {
                return _sLocalAttachmentName;
            }

            try {
                using (HttpClient _oHttpClient = new HttpClient()) {
                    using (HttpResponseMessage httpResponse = await _oHttpClient.GetAsync(Servant.ATTACHMENT_URL + _sPriFilePath, _oCancellationTokenSource.Token)) {
                        // Only a 200 response with an unreset token writes bytes. Other outcomes
                        // still return the local path.
                        if (httpResponse.StatusCode == HttpStatusCode.OK && !_oCancellationTokenSource.IsCancellationRequested) {
                            byte[] _byteAttachmentData = await httpResponse.Content.ReadAsByteArrayAsync();
                            if (_byteAttachmentData != null) {
                                if (_byteAttachmentData.Length > 0) {
                                    File.WriteAllBytes(_sLocalAttachmentName, _byteAttachmentData);
                                }
                            }
                        }
                    }
                }
            } catch (TaskCanceledException) {
                // Cancellation sets the shared flag but still returns the local path, which
                // SavePriceListDocuments stores.
                Servant.bWebServiceCancelled = true;
                return _sLocalAttachmentName;
            }
            catch (Exception) {
                return _sLocalAttachmentName;
            }
            return _sLocalAttachmentName;
        }
        /// <summary>
        /// Stores a special page PDF under its last path segment, with spaces replaced by
        /// underscores. It uses the given path as the full URL, without Servant.ATTACHMENT_URL. It
        /// takes no cancellation token and returns the local path whatever happens.
        /// </summary>
        public async Task<String> DownloadSpecialPages(string _sFolderAttachment, string _sPriFilePath) {
            string _sLocalAttachmentName = "";
            int iPosition = _sPriFilePath.LastIndexOf("/");
            if (iPosition != -1) {
                _sLocalAttachmentName = _sPriFilePath.Substring(iPosition + 1);
                _sLocalAttachmentName = _sLocalAttachmentName.Replace(" ", "_");
            }
            string sDataDirectory = FileSystem.AppDataDirectory;
            sDataDirectory = Path.Combine(sDataDirectory, _sFolderAttachment);
            _sLocalAttachmentName = Path.Combine(sDataDirectory, _sLocalAttachmentName);

            // An existing local copy is reused without contacting the server.
            if (File.Exists(_sLocalAttachmentName)) {
                return _sLocalAttachmentName;
            }

            try {
                using (HttpClient _oHttpClient = new HttpClient()) {
                    // GetByteArrayAsync throws on a non-success status. The general catch then
                    // returns the local path without writing a file.
                    byte[] _byteAttachmentData = await _oHttpClient.GetByteArrayAsync(_sPriFilePath);
                    if (_byteAttachmentData != null) {
                        if (_byteAttachmentData.Length > 0) {
                            File.WriteAllBytes(_sLocalAttachmentName, _byteAttachmentData);
                        }
                    }
                }
            } catch (TaskCanceledException) {
                // Only HttpClient's timeout can raise this, because no token is given to the
                // request.
                Servant.bWebServiceCancelled = true;
                return _sLocalAttachmentName;
            }
            catch (Exception) {
                return _sLocalAttachmentName;
            }
            return _sLocalAttachmentName;
        }

        /// <summary>
        /// Creates the client used for the service posts with a timeout in whole seconds. For
        /// example, 30 gives a 30 second limit.
        /// </summary>
        private HttpClient GetHttpClient(Int32 _iConfigTimeoutHttpConnection = -1) {
            // Every service request made through this helper clears a cancellation recorded by an
            // earlier request, so the flag describes only the most recent one.
            Servant.bWebServiceCancelled = false;
            HttpClient _oHttpClient = new HttpClient();
            _oHttpClient.Timeout = new TimeSpan(0, 0, _iConfigTimeoutHttpConnection);
            return _oHttpClient;
        }
    }
}
