/*
 * Settings screen that switches the app between online and offline mode, clears stored pricelist
 * data, clears the image and PDF folders, and shows the app version. InitializeView builds every
 * button hidden. OnAppearing then sets their visibility and the mode button's text from the static
 * Servant.APP_ONLINE flag. The mode handler calls OnAppearing itself so the screen reflects the
 * new mode at once. Each destructive action first asks for confirmation. The handlers write shared
 * static state in Servant (APP_ONLINE, bPricelistDataCleared) that other pages can read.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using PricelistMobile.Sources;
using PricelistMobile.Sources.UserInterface;

namespace PricelistMobile.Views {
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class PricelistSettingsPage : ContentPage {
  
    #region Attributes

    private UITopBarSettings oUITopBarSettings;

    private Button btnApplicationMode;

    private Button btnClearData;

    private Button btnClearCache;

    private Label lblApplicationVersion;

    #endregion

    public PricelistSettingsPage() {

      InitializeComponent();

      InitializeView();
    }

    private void InitializeView() {
      
      NavigationPage.SetHasNavigationBar(this, false);

      // Adding Logo, Title and Menu
      this.oUITopBarSettings = new UITopBarSettings(Servant.GetTranslation(@"Settings"));
      this.oUITopBarSettings.oMethodDelegate = OnToolBarClicked;

      // Setup body
      this.oBody.BackgroundColor = SytavioColor.BACKGROUND_GRAY;
      this.oBody.Children.Add(this.oUITopBarSettings);

      // EndAndExpand pushes this stack, with its buttons and version label, to the bottom of oBody
      // below the top bar.
      StackLayout lytBottomBody = new StackLayout();
      lytBottomBody.VerticalOptions = LayoutOptions.EndAndExpand;
      lytBottomBody.Padding  = 50;
      
      #region Configure button to change application mode (offline/online)

      // No text is set here; OnAppearing sets it to match the current mode.
      this.btnApplicationMode = new Button();
      this.btnApplicationMode.HorizontalOptions = LayoutOptions.CenterAndExpand;
      this.btnApplicationMode.BackgroundColor  = SytavioColor.SECONDARY_BUTTON;
      this.btnApplicationMode.TextColor        = Color.White;
      this.btnApplicationMode.FontFamily       = Servant.GetFont(@"Regular");
      this.btnApplicationMode.WidthRequest     = Servant.CalculateForDevice(150);      
      this.btnApplicationMode.Clicked          += BtnApplicationMode_Clicked;
      // All three buttons start hidden and OnAppearing decides which to show.
      this.btnApplicationMode.IsVisible = false;

      lytBottomBody.Children.Add(this.btnApplicationMode);
      // The stack is added to oBody before its other children; they still appear because they are
      // added to the stack itself.
      this.oBody.Children.Add(lytBottomBody);

      #endregion

      #region Configure button to clear all pricelist data

      this.btnClearData = new Button();
      this.btnClearData.Text             = Servant.GetTranslation(@"Clear pricelists data");
      this.btnClearData.HorizontalOptions = LayoutOptions.CenterAndExpand;
      this.btnClearData.BackgroundColor  = SytavioColor.SECONDARY_BUTTON;
      this.btnClearData.TextColor        = Color.White;
      this.btnClearData.FontFamily       = Servant.GetFont(@"Regular");
      this.btnClearData.WidthRequest     = Servant.CalculateForDevice(150);      
      this.btnClearData.Clicked          += BtnClearData_Clicked;
      this.btnClearData.IsVisible = false;

      lytBottomBody.Children.Add(this.btnClearData);

      #endregion

      #region Configure button to clear all documents cache

      this.btnClearCache = new Button();
      this.btnClearCache.Text             = Servant.GetTranslation(@"Clear documents cache");
      this.btnClearCache.HorizontalOptions = LayoutOptions.CenterAndExpand;
      this.btnClearCache.BackgroundColor  = SytavioColor.SECONDARY_BUTTON;
      this.btnClearCache.TextColor        = Color.White;
      this.btnClearCache.FontFamily       = Servant.GetFont(@"Regular");
      this.btnClearCache.WidthRequest     = Servant.CalculateForDevice(150);      
      this.btnClearCache.Clicked          += BtnClearCache_Clicked;
      this.btnClearCache.IsVisible = false;

      lytBottomBody.Children.Add(this.btnClearCache);
      #endregion

      #region Configure label for application version

      this.lblApplicationVersion = new Label();
      // Unlike the button texts, this label is not passed through translation.
      this.lblApplicationVersion.Text          = String.Format(@"Version {0}", Servant.GetApplicationVersion());
      this.lblApplicationVersion.FontFamily    = Servant.GetFont(@"Regular");
      this.lblApplicationVersion.HorizontalOptions  = LayoutOptions.Center;

      lytBottomBody.Children.Add(this.lblApplicationVersion);

      #endregion

      LocalizeInterface();

      #region Design mode

      if (Servant.DESIGN_MODE) {
        this.oPage.BackgroundColor = Color.Yellow;
        this.oBody.BackgroundColor = Color.Green;
      }

      #endregion

      SetupForDevice();
    }

    /// <summary>
    /// Online shows the offline switch plus both clear buttons. Offline shows the online switch and
    /// the data button but hides the cache button. Either way the data button ends up visible.
    /// </summary>
    protected override void OnAppearing() {

      Servant.oCurrentPage = this;

      this.btnApplicationMode.IsVisible = true;

      // Online is the only state in which the cache button is shown.
      if (Servant.APP_ONLINE == true){ // is online, so can make the other operations
        this.btnApplicationMode.Text      = Servant.GetTranslation(@"Put application in offline mode");
        this.btnClearCache.IsVisible = true;
        this.btnClearData.IsVisible = true;
      }
      else {
        this.btnApplicationMode.Text      = Servant.GetTranslation(@"Put application in online mode");
        this.btnClearCache.IsVisible = false;
        this.btnClearData.IsVisible = true;
      }
    }

    /// <summary>
    /// After confirmation, flips the mode. Going offline also empties the pricelist table, sets the
    /// cleared flag and deletes both document folders. Going online only changes the flag and the
    /// stored setting, and clears nothing.
    /// </summary>
    private async void BtnApplicationMode_Clicked(object sender, EventArgs e) {

      if (await Servant.MakeQuestion(this, Servant.GetTranslation(@"Are you sure?"))) {

        if (Servant.APP_ONLINE == true) { // going to offline

          Servant.APP_ONLINE = false;
          // Persists the mode so it is not kept only in the in-memory flag.
          await Servant.SetApplicationSetting(Servant.SETTING_APPLICATION_MODE, Servant.OFFLINE);
          App.Database.ClearPricelistTable();
          Servant.bPricelistDataCleared = true;

          Servant.DeleteFolder(Servant.IMAGE_FOLDER_NAME);
          Servant.DeleteFolder(Servant.PDF_FOLDER_NAME);

          await Servant.ShowMessageInfo(this, @"Application now is in offline mode");

          // Called directly to refresh the button text and visibility for the mode just set.
          this.OnAppearing();

        }
        else { // going to online
          Servant.APP_ONLINE = true;
          await Servant.SetApplicationSetting(Servant.SETTING_APPLICATION_MODE, Servant.ONLINE);
          await Servant.ShowMessageInfo(this, @"Application now is in online mode");
          this.OnAppearing();
        }
      }
    }

    /// <summary>
    /// Deletes only the image and PDF folders; the pricelist table is left as is.
    /// </summary>
    private async void BtnClearCache_Clicked(object sender, EventArgs e) {

      if (await Servant.MakeQuestion(this, Servant.GetTranslation(@"Are you sure?"))) {
        Servant.DeleteFolder(Servant.IMAGE_FOLDER_NAME);
        Servant.DeleteFolder(Servant.PDF_FOLDER_NAME);
      }
    }

    private async void BtnClearData_Clicked(object sender, EventArgs e) {

      if (await Servant.MakeQuestion(this, Servant.GetTranslation(@"Are you sure?"))) {
        App.Database.ClearPricelistTable();
        // Raised after the table is emptied, so code reading the flag can tell the stored
        // pricelists are gone.
        Servant.bPricelistDataCleared = true;

        // When online, clearing data keeps the cached documents, which have their own button. When
        // offline there is no cache button, so the folders are removed here.
        if (!Servant.APP_ONLINE) {
          Servant.DeleteFolder(Servant.IMAGE_FOLDER_NAME);
          Servant.DeleteFolder(Servant.PDF_FOLDER_NAME);
        }
      }
    }

    private void SetupForDevice() {
    }

    private void LocalizeInterface() {
    }

    private async void OnToolBarClicked(string _sButtonId) {

      if (Servant.UserDoubleTap()) {
        return;
      }

      if (_sButtonId == "BACK") {
        // Only pops this page; unlike the search result page, it does not touch IsPresented on the
        // navigation page.
        await Navigation.PopAsync();
      }

      // Reset after every handled tap, whatever the button id.
      Servant.bAlreadyTapped = false;
    }

    private void ContentPage_SizeChanged(object sender, EventArgs e) {
      // Keeps the body matching the page size each time the page is resized.
      this.oBody.WidthRequest  = this.oPage.Width;
      this.oBody.HeightRequest = this.oPage.Height;
    }
  }
}
