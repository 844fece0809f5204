/*
 * Shows the user's pricelists, or a prompt to download them, and handles downloading and update
 * checks. Which view appears depends on the local database count and the shared flag
 * Servant.bDownloadUpdates. OnAppearing rebuilds the body only on first display or after
 * Servant.bPricelistDataCleared is set. When pricelists exist, it starts a 30-second timer whose
 * CheckUpdates calls reveal a banner when the service reports updates. Both the prompt's button
 * and the banner's button lead to DoSyncronization, which shows progress controls, runs a
 * cancellable download through ServiceManager.GetPricelistList and then picks the next view from
 * the outcome. ShowNoPricelistMessage must run before DoSyncronization, because DoSyncronization
 * hides btnSyncronize and adds its controls to oStackLayoutMessage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PricelistMobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PricelistListPage : ContentPage
    {
        /// <summary>
        /// Top bar created once in InitializeView. Its delegate routes toolbar taps to
        /// OnToolBarClicked, and DoSyncronization hides its buttons while a download runs.
        /// </summary>
        private Sources.UserInterface.UITopBarPricelistList oUITopBarPricelistList;
        /// <summary>
        /// Created by ShowNoPricelistMessage and hidden by DoSyncronization, so the prompt must be
        /// built before a download starts.
        /// </summary>
        private Button btnSyncronize;
        private Button btnCancelSyncronization;
        /// <summary>
        /// Holds the prompt and, during a download, the progress controls. Each
        /// ShowNoPricelistMessage call replaces it, and ClearView removes only the instance this
        /// field currently points to.
        /// </summary>
        private StackLayout oStackLayoutMessage;
        /// <summary>
        /// Stays null until ShowPricelistList first runs, which is why ClearView and
        /// ContentPage_SizeChanged check it for null.
        /// </summary>
        private Sources.UserInterface.UIPricelistList oUIPricelistList;

        #region Class Methods
        /// <summary>
        /// Set true in InitializeView and cleared at the end of the first OnAppearing rebuild.
        /// Returning from a pushed page, such as settings, therefore keeps the existing view.
        /// </summary>
        bool bFirstTime;
        /// <summary>
        /// Replaced at the start of each DoSyncronization. OnButtonCancelSyncronization cancels it,
        /// which signals the download that received it.
        /// </summary>
        CancellationTokenSource oCancellationTokenSource;
        /// <summary>
        /// The updates banner and its label and button are created by ShowPricelistList and stay
        /// hidden until CheckUpdates finds updates.
        /// </summary>
        private StackLayout stlMessageContainer;
        private Label lblMessage;
        private Button btnSyncronizeUpdate;

        /// <summary>
        /// InitializeComponent has to run first, because InitializeView adds children to oBody and
        /// reads oPage from the XAML.
        /// </summary>
        public PricelistListPage()
        {
            InitializeComponent();

            InitializeView();
        }

        private void SetupForDevice()
        {
            switch (Device.Idiom)
            {
                case TargetIdiom.Phone:
                    break;
                case TargetIdiom.Tablet:
                    break;
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // OnButtonCancelSyncronization shows its confirmation on Servant.oCurrentPage, so this
            // page registers itself each time it appears.
            Servant.oCurrentPage = this;

            // On any other appearance the body built earlier is left untouched.
            if (bFirstTime == true || Servant.bPricelistDataCleared == true)
            {
                // Removes whatever prompt, banner or list an earlier pass left, so views are never
                // stacked twice.
                ClearView();

                //Get the number of Pricelist downloaded from database
                int iNumberPricelistDownloaded = await App.Database.CountPricelist();

                // An empty database, or an update download still pending, shows the download
                // prompt. For example, a count of 3 with bDownloadUpdates false shows the list and
                // starts the update timer.
                if (iNumberPricelistDownloaded == 0 || Servant.bDownloadUpdates == true)
                {
                    ShowNoPricelistMessage();
                }
                else
                {
                    //Check if there are updates
                    Device.StartTimer(TimeSpan.FromSeconds(30), () =>
                    {
                        // Device.StartTimer runs its callback on the main thread. StartNew with an
                        // async lambda does not wait for CheckUpdates, so the check runs in the
                        // background and the tick returns at once.
                        Task.Factory.StartNew(async () =>
                        {
                            await CheckUpdates();
                        });
                        return Parent == Application.Current.MainPage; // True = Repeat again while the page is on the app's navigation stack, False = Stop the timer
                    });

                    // The timer's first tick comes 30 seconds after it starts, while the banner
                    // that CheckUpdates shows is created here.
                    await ShowPricelistList();
                }

                // Both flags are reset, so later appearances skip the rebuild until data is
                // cleared again.
                bFirstTime = false;
                Servant.bPricelistDataCleared = false;
            } //if (bFirstTime == true || Servant.bPricelistDataCleared == true)
        }

        /// <summary>
        /// The top bar is never removed here, so it stays the first child of oBody.
        /// </summary>
        private void ClearView()
        {
            if (oStackLayoutMessage != null)
                oBody.Children.Remove(oStackLayoutMessage);

            if (stlMessageContainer != null)
                oBody.Children.Remove(stlMessageContainer);
            
            if (oUIPricelistList != null)
                oBody.Children.Remove(oUIPricelistList);
        }

        /// <summary>
        /// Does nothing while an update download is pending or the database is empty. It returns
        /// true in every case.
        /// </summary>
        private async Task<bool> CheckUpdates()
        {
            if (Servant.bDownloadUpdates == false)
            {
                //Get the number of Pricelist downloaded from database
                int iNumberPricelistDownloaded = await App.Database.CountPricelist();
                if (iNumberPricelistDownloaded > 0)
                {
                    ServiceManager serviceManager = new ServiceManager();
                    CancellationTokenSource oCancellationTokenSource = new CancellationTokenSource();
                    bool bHasNewUpdates = await serviceManager.GetUpdates(oPage, Servant.GetUserName(), Servant.GetApplicationBrand(), Servant.GetApplicationType(), Servant.GetBeverage(), Servant.GetTherma(), oCancellationTokenSource);

                    // This method may run on a thread-pool task, so changes to the banner are
                    // marshalled to the main thread.
                    if (bHasNewUpdates == true)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            //Visually Show a message for the user saying that there are updates
                            lblMessage.Text = "You have some updates";
                            stlMessageContainer.IsVisible = true;
                        });
                    }
                }//if (iNumberPricelistDownloaded > 0)
            }

            return true;
        }

        /// <summary>
        /// Each call builds a new hidden banner and a new list from the database and replaces the
        /// fields. The banner is added before the list, so it sits directly below the top bar.
        /// </summary>
        private async Task<bool> ShowPricelistList()
        {
            #region Create visual controls to show "Updates" message on the page
            stlMessageContainer = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.FromHex("b93639"),
                Padding = new Thickness(10),
                Spacing = 10,
                IsVisible = false,
            };

            lblMessage = new Label()
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
                TextColor = Color.White,
                FontFamily = Servant.GetFont("Regular"),
            };
            stlMessageContainer.Children.Add(lblMessage);

            btnSyncronizeUpdate = new Button
            {
                Text = Servant.GetTranslation("Download Update"),
                BackgroundColor = Sources.SytavioColor.PRIMARY_TEXT_COLOR,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 200,
                FontFamily = Servant.GetFont("Regular"),
            };
            btnSyncronizeUpdate.Clicked += OnButtonSyncronizeUpdate;
            stlMessageContainer.Children.Add(btnSyncronizeUpdate);

            oBody.Children.Add(stlMessageContainer);
            #endregion

            // The list control receives the page and every pricelist currently stored in the
            // database.
            oUIPricelistList = new Sources.UserInterface.UIPricelistList(oPage, await App.Database.GetPricelists());
            oBody.Children.Add(oUIPricelistList);

            return true;
        }

        /// <summary>
        /// Setting bDownloadUpdates before DoSyncronization makes its result branches return to the
        /// list rather than the empty prompt. ShowNoPricelistMessage runs first because
        /// DoSyncronization needs btnSyncronize and oStackLayoutMessage.
        /// </summary>
        private async void OnButtonSyncronizeUpdate(object sender, EventArgs e)
        {
            if (await Servant.MakeQuestion(this, Servant.GetTranslation("Are you sure?")))
            {
                ClearView();

                Servant.bDownloadUpdates = true;
                ShowNoPricelistMessage();

                await DoSyncronization();
            } //if (await Servant.MakeQuestion(this, Servant.GetTranslation("Are you sure?")))
        }

        /// <summary>
        /// Builds the centred prompt with two empty labels and a Syncronize button. The labels are
        /// stored on Servant, where DoSyncronization sets the main label's text.
        /// </summary>
        private void ShowNoPricelistMessage()
        {
            oStackLayoutMessage = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = App.dScreenWidth,
                Padding = new Thickness(50, 0, 50, 0),
                Spacing = 20,
            };

            Servant.lblMessage = new Label();
            Servant.lblMessage.HorizontalTextAlignment = TextAlignment.Center;
            Servant.lblMessage.VerticalTextAlignment = TextAlignment.Center;
            Servant.lblMessage.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));
            Servant.lblMessage.TextColor = Sources.SytavioColor.PRIMARY_TEXT_COLOR;
            Servant.lblMessage.FontFamily = Servant.GetFont("Regular");
            Servant.lblMessage.Text = "";
            oStackLayoutMessage.Children.Add(Servant.lblMessage);

            Servant.lblMessageDetail = new Label();
            Servant.lblMessageDetail.HorizontalTextAlignment = TextAlignment.Center;
            Servant.lblMessageDetail.VerticalTextAlignment = TextAlignment.Center;
            Servant.lblMessageDetail.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
            Servant.lblMessageDetail.TextColor = Sources.SytavioColor.PRIMARY_TEXT_COLOR;
            Servant.lblMessageDetail.FontFamily = Servant.GetFont("Regular");
            Servant.lblMessageDetail.Text = "";
            oStackLayoutMessage.Children.Add(Servant.lblMessageDetail);

            btnSyncronize = new Button
            {
                Text = Servant.GetTranslation("Syncronize"),
                BackgroundColor = Sources.SytavioColor.PRIMARY_TEXT_COLOR,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 200,
                FontFamily = Servant.GetFont("Regular"),
            };
            btnSyncronize.Clicked += OnButtonSyncronize;
            oStackLayoutMessage.Children.Add(btnSyncronize);

            oBody.Children.Add(oStackLayoutMessage);

            // Design mode tints the labels to make their bounds visible.
            if (Servant.DESIGN_MODE == true)
            {
                Servant.lblMessage.BackgroundColor = Color.Green;
                Servant.lblMessageDetail.BackgroundColor = Color.Green;
            }
        }

        /// <summary>
        /// Servant.UserDoubleTap filters out repeated taps. Servant.bAlreadyTapped is cleared only
        /// after any confirmation or navigation has finished awaiting.
        /// </summary>
        private async void OnToolBarClicked(string _sButtonId)
        {
            if (Servant.UserDoubleTap()) return;

            if (_sButtonId == "LOGOFF")
            {
                // After the user confirms, PopAsync pops the current page off the navigation
                // stack.
                if (await Servant.MakeQuestion(this, Servant.GetTranslation("Are you sure to logoff?")))
                    await Navigation.PopAsync();
            }

            if (_sButtonId == "SETTINGS")
            {
                await Navigation.PushAsync(new PricelistSettingsPage());
            }

            Servant.bAlreadyTapped = false;
        }
        
        /// <summary>
        /// Asks for confirmation before DoSyncronization.
        /// </summary>
        private async void OnButtonSyncronize(object sender, EventArgs e)
        {
            if (await Servant.MakeQuestion(this, Servant.GetTranslation("Are you sure?")))
            {
                await DoSyncronization();
            } //if (await Servant.MakeQuestion(this, Servant.GetTranslation("Are you sure?")))
        }

        /// <summary>
        /// Swaps the Syncronize button for an activity indicator, a progress bar and a Cancel
        /// button. It then awaits the download and rebuilds the body according to the result. It
        /// always returns true.
        /// </summary>
        private async Task<bool> DoSyncronization()
        {
            oCancellationTokenSource = new CancellationTokenSource();
            Servant.lblMessage.Text = Servant.GetTranslation("Download Pricelist ...");

            // Hiding these buttons blocks a second download and toolbar navigation until the call
            // returns.
            btnSyncronize.IsVisible = false;
            oUITopBarPricelistList.ShowButtons(false);

            ActivityIndicator oActivityIndicator = new ActivityIndicator();
            oActivityIndicator.IsRunning = true;
            oActivityIndicator.Scale = 1;
            oActivityIndicator.Color = Sources.SytavioColor.PRIMARY_TEXT_COLOR;
            oStackLayoutMessage.Children.Add(oActivityIndicator);

            // The progress bar is stored on Servant and starts at 0.
            Servant.oProgressBar = new ProgressBar();
            Servant.oProgressBar.WidthRequest = 200;
            Servant.oProgressBar.Progress = 0;
            oStackLayoutMessage.Children.Add(Servant.oProgressBar);

            btnCancelSyncronization = new Button
            {
                Text = Servant.GetTranslation("Cancel"),
                BackgroundColor = Sources.SytavioColor.PRIMARY_TEXT_COLOR,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 200,
                FontFamily = Servant.GetFont("Regular"),
            };
            btnCancelSyncronization.Clicked += OnButtonCancelSyncronization;
            oStackLayoutMessage.Children.Add(btnCancelSyncronization);

            //Redisable the Stand By
            Xamarin.Forms.DependencyService.Get<IFileHelper>().SetApplicationStandBy(false);

            ServiceManager oServiceManager = new ServiceManager();
            // The returned string carries the error message, and null or empty means success.
            // Cancellation is reported separately through Servant.bWebServiceCancelled.
            string sMessage = await oServiceManager.GetPricelistList(oPage, Servant.GetUserName(), Servant.GetApplicationBrand(), Servant.GetApplicationType(), Servant.GetBeverage(), Servant.GetTherma(), oCancellationTokenSource);

            oUITopBarPricelistList.ShowButtons(true);

            //Re-Enable the Stand By
            Xamarin.Forms.DependencyService.Get<IFileHelper>().SetApplicationStandBy(true);

            oUITopBarPricelistList.SetTitleText(Servant.GetTranslation("My Pricelist"));

            // Removes oStackLayoutMessage together with the progress controls added to it above.
            ClearView();

            // A cancelled first download returns to the prompt. A cancelled update download shows
            // the existing list and calls CheckUpdates at once, so the banner reappears without
            // waiting for the timer. In every branch bDownloadUpdates ends false.
            if (Servant.bWebServiceCancelled == true)
            {
                if (Servant.bDownloadUpdates == false)
                {
                    Servant.bDownloadUpdates = false;

                    ShowNoPricelistMessage();
                }
                else
                {
                    Servant.bDownloadUpdates = false;

                    await ShowPricelistList();
                    await CheckUpdates();
                }
            }
            else if (string.IsNullOrEmpty(sMessage) == false)
            {
                if (Servant.bDownloadUpdates == false)
                {
                    Servant.bDownloadUpdates = false;

                    await Servant.ShowMessageError(this, Servant.GetTranslation(sMessage));
                    ShowNoPricelistMessage();
                }
                else
                {
                    Servant.bDownloadUpdates = false;
                    await Servant.ShowMessageError(this, Servant.GetTranslation(sMessage));
                    
                    oBody.Children.Remove(btnSyncronize);
                    await ShowPricelistList();
                }
            }
            else
            {
                // On success, an info message is shown before the refreshed list is built from the
                // database.
                Servant.bDownloadUpdates = false;
                await Servant.ShowMessageInfo(this, Servant.GetTranslation("Pricelist received with success."));

                oBody.Children.Remove(btnSyncronize);
                oBody.Children.Remove(oStackLayoutMessage);
                oBody.Children.Remove(btnSyncronize);
                oBody.Children.Remove(Servant.lblMessage);
                oBody.Children.Remove(Servant.lblMessageDetail);
                await ShowPricelistList();
            }

            return true;
        }
        #region Utils Methods
        /// <summary>
        /// The confirmation is shown on Servant.oCurrentPage, and Cancel signals the token source
        /// that DoSyncronization passed to GetPricelistList.
        /// </summary>
        private async void OnButtonCancelSyncronization(object sender, EventArgs e)
        {
            if (await Servant.MakeQuestion(Servant.oCurrentPage, Servant.GetTranslation("Are you sure?")))
            {
                oCancellationTokenSource.Cancel();
            }
        }

        /// <summary>
        /// Runs once from the constructor. It hides the navigation bar and adds the top bar as the
        /// first child of oBody, ahead of everything OnAppearing adds later.
        /// </summary>
        private void InitializeView()
        {
            bFirstTime = true;

            NavigationPage.SetHasNavigationBar(this, false);

            oUITopBarPricelistList = new Sources.UserInterface.UITopBarPricelistList(Servant.GetTranslation("My Pricelist"));
            oUITopBarPricelistList.oMethodDelegate = OnToolBarClicked;

            oBody.Spacing = 0;
            oBody.BackgroundColor = Sources.SytavioColor.BACKGROUND_GRAY;

            oBody.Children.Add(oUITopBarPricelistList);

            LocalizeInterface();

            if (Servant.DESIGN_MODE == true)
            {
                oPage.BackgroundColor = Color.Yellow;
            }

            SetupForDevice();
        }

        private void LocalizeInterface()
        {
        }

        /// <summary>
        /// Keeps oBody the same size as the page, then resizes the top bar and, once it exists, the
        /// list.
        /// </summary>
        private void ContentPage_SizeChanged(object sender, EventArgs e)
        {
            oBody.WidthRequest = oPage.Width;
            oBody.HeightRequest = oPage.Height;

            oUITopBarPricelistList.Resize();

            if (oUIPricelistList != null)
                oUIPricelistList.Resize();
        }
        #endregion
        #endregion
    }
}
