/*
 * Shows the products of one pricelist that match a search text as a list, and opens a product page
 * when a row is picked. The constructor stores the pricelist id and the search text before
 * building the view, because the top bar title is built from the text. The database search runs on
 * the first OnAppearing only, so coming back from a pushed product page keeps the results already
 * shown. A selection fetches the product's navigation level from the database, pushes the product
 * page, then clears the list selection.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using PricelistMobile.Sources;
using PricelistMobile.Sources.Data;
using PricelistMobile.Sources.UserInterface;

namespace PricelistMobile.Views {
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class PricelistSearchResultPage : ContentPage {
  
    #region Attributes

    private UITopBarPricelistProduct oUITopBarPricelistProduct;

    /// <summary>
    /// Fixed at construction and used for both the title and the query.
    /// </summary>
    private string sValueToSearch;
    private int    iPricelistId;
    private ListView livResults;

    /// <summary>
    /// Guards the search so only the first appearance queries the database.
    /// </summary>
    private Boolean bFirstTime = true;

    #endregion

    public PricelistSearchResultPage(int _iPricelistId, string _sValueToSearch) {

      // Must be assigned before InitializeView, which reads sValueToSearch for the title.
      this.iPricelistId   = _iPricelistId;
      this.sValueToSearch = _sValueToSearch;

      InitializeComponent();
      InitializeView();
    }

    private void InitializeView() {

      NavigationPage.SetHasNavigationBar(this, false);

      this.oUITopBarPricelistProduct = new UITopBarPricelistProduct();
      // The whole string, search text included, goes through translation.
      this.oUITopBarPricelistProduct.SetTitle(Servant.GetTranslation(@"Search Result: " + this.sValueToSearch));
      this.oUITopBarPricelistProduct.oMethodDelegate = OnToolBarClicked;

      // Setup body
      this.oBody.Spacing = 0;
      this.oBody.BackgroundColor = Color.White;
      this.oBody.Children.Add(this.oUITopBarPricelistProduct);

      CreateListView();

      LocalizeInterface();
    }

    private void CreateListView() {

      #region Creating Listview

      #region Removing existing Listview

      // Stops a second list view from being stacked in oBody if this method runs again.
      if (this.livResults != null) {
        this.oBody.Children.Remove(this.livResults);
      }

      #endregion

      this.livResults = new ListView();
      this.livResults.ItemTemplate      = new DataTemplate(typeof(UISearchProductCell));
      this.livResults.SeparatorVisibility = SeparatorVisibility.Default;
      this.livResults.HasUnevenRows     = true;
      // The device-scaled width is cast to int, so any fraction is dropped.
      this.livResults.WidthRequest      = (int) Servant.CalculateForDevice(Servant.LISTVIEW_NAVIGATION_WIDTH);
      this.livResults.ItemSelected      += OnSelection;
      this.livResults.BackgroundColor       = Color.White;

      this.oBody.Children.Add(this.livResults);

      #endregion

      #region Design mode

      if (Servant.DESIGN_MODE) {
        this.livResults.BackgroundColor = Color.Yellow;
      }

      #endregion

    }

    public async void OnSelection(object sender, SelectedItemChangedEventArgs e) {

      // Setting SelectedItem to null at the end fires ItemSelected again with a null item, and
      // this return ends that second call.
      if (e.SelectedItem == null) {
        return;
      }

      PricelistProductData _oPricelistProductData = (PricelistProductData) e.SelectedItem;

      if (_oPricelistProductData != null) {
        // The navigation level is looked up by the product's own pricelist id and level, and the
        // product page receives both objects.
        PricelistNavigationData _oPricelistNavigationData = await App.Database.GetNavigationLevel(_oPricelistProductData.iPriceListId, _oPricelistProductData.iLevel);
        await Navigation.PushAsync(new PricelistProductPage(_oPricelistNavigationData, _oPricelistProductData));
      }

      ((ListView)sender).SelectedItem = null;
    }

    private async void OnToolBarClicked(string _sButtonId) {

      if (Servant.UserDoubleTap()) {
        return;
      }

      // For BACK, sets IsPresented on the shared navigation page and then pops this page.
      if (_sButtonId == "BACK") {
        Servant.oNavigationPage.IsPresented = true;
        await Navigation.PopAsync();

      }

      // Reset after every handled tap, including ids other than BACK.
      Servant.bAlreadyTapped = false;
    }

    private void LocalizeInterface() {
    }

    protected override async void OnAppearing() {

      base.OnAppearing();

      Servant.oCurrentPage = this;

      if (bFirstTime == true) {

        List<PricelistProductData> _lstPricelistProductData = await App.Database.SearchProduct(this.iPricelistId, this.sValueToSearch);

        // With no match the error is shown, but the empty list is still assigned below, so the
        // page shows an empty list.
        if (_lstPricelistProductData.Count == 0) {
          await Servant.ShowMessageError(this, Servant.GetTranslation(@"No Product found"));
        }

        this.livResults.ItemsSource = _lstPricelistProductData;
      }

      bFirstTime = false;
    }

    private void ContentPage_SizeChanged(object sender, EventArgs e) {
      this.oBody.WidthRequest  = this.oPage.Width;
      this.oBody.HeightRequest = this.oPage.Height;
    }
  }
}
