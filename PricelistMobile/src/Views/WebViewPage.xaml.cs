/*
 * Shows one pricelist document in a CustomWebView under a custom top bar. The top bar is built in
 * the constructor. On the first OnAppearing the page uses the local copy of the file if it exists,
 * otherwise it downloads it first, then adds the web view pointing at the resulting path. The top
 * bar's BACK button pops this page.
 */
using System;

using PricelistMobile.Sources;
using PricelistMobile.Sources.Data;
using PricelistMobile.Sources.UserInterface;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PricelistMobile.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class WebViewPage : ContentPage
	{
		UITopBarWebView oUITopBarWebView = null;
		bool bFirstTime = false;

		CustomWebView oCustomWebView = null;
		PricelistDocumentData oPricelistDocumentData = null;

		public WebViewPage(PricelistDocumentData _oPricelistDocumentData)
		{
			this.oPricelistDocumentData = _oPricelistDocumentData;

			InitializeComponent();
			InitializeView();
		}

		void InitializeView()
		{
			// Set here and cleared at the end of the first OnAppearing, so a return to this page
			// does not download again or add a second web view.
			bFirstTime = true;
			NavigationPage.SetHasNavigationBar(this, false);
			oUITopBarWebView = new UITopBarWebView(Servant.GetTranslation("View Document") ?? "");
			oUITopBarWebView.oMethodDelegate = OnToolBarClicked;

			oBody.Spacing = 0;
			oBody.BackgroundColor = SytavioColor.BACKGROUND_GRAY;

			oBody.Children.Add(oUITopBarWebView);

			LocalizeInterface();

			// In design mode the page and body get loud colours so their bounds are visible.
			if (Servant.DESIGN_MODE == true)
			{
                oPage.BackgroundColor = Color.Yellow;
				oBody.BackgroundColor = Color.Green;
			}

			SetupForDevice();
		}

		void OWebView_Navigated(object sender, WebNavigatedEventArgs e)
		{
			Servant.HideBusy(oPage);
		}

		/// <summary>
		/// Shows the busy overlay while a navigation runs; OWebView_Navigated hides it again.
		/// </summary>
		void OWebView_Navigating(object sender, WebNavigatingEventArgs e)
		{
			Servant.ShowBusy(oPage, Servant.GetTranslation("Downloading Document..."));
		}

		void SetupForDevice()
		{
		}

        void LocalizeInterface()
        {
        }

		async void OnToolBarClicked(string _sButtonId)
		{
			// A tap that UserDoubleTap reports as repeated is dropped before any navigation
			// happens.
			if (Servant.UserDoubleTap() == true) return;

			if (_sButtonId == "BACK")
			{
				await Navigation.PopAsync();
			}

			// Cleared after the pop completes, so the next tap is accepted.
			Servant.bAlreadyTapped = false;
		}

		/// <summary>
		/// Keeps the body sized to the page whenever the page size changes.
		/// </summary>
		void ContentPage_SizeChanged(object sender, System.EventArgs e)
        {
            oBody.WidthRequest = oPage.Width;
            oBody.HeightRequest = oPage.Height;
        }

		protected async override void OnAppearing()
		{
			base.OnAppearing();

			Servant.oCurrentPage = this;

			if (bFirstTime == true)
			{
				string sFilePath = string.Empty;

				if (Servant.FileExist(Servant.PDF_FOLDER_NAME, oPricelistDocumentData.sFilePath) == false)
				{
					Servant.ShowBusy(oPage, Servant.GetTranslation("Downloading Document..."));
                    sFilePath = await Servant.DownloadAndSavePdf(oPricelistDocumentData.sFilePath);
				}
				else
				{
                    Servant.ShowBusy(oPage, Servant.GetTranslation("Opening Document..."));
                    sFilePath = Servant.ComposeFileName(Servant.PDF_FOLDER_NAME, oPricelistDocumentData.sFilePath);
				}

				// On UWP only the part after the last backslash is kept, so "docs\\a.pdf" becomes
				// "a.pdf"; a path without a backslash is unchanged.
				if (Device.RuntimePlatform == "UWP")
				{
					int iPos = sFilePath.LastIndexOf("\\");
					if (iPos != -1) sFilePath = sFilePath.Substring(iPos + 1);
				}

                Servant.HideBusy(oPage);

				oCustomWebView = new CustomWebView();
				oCustomWebView.HorizontalOptions = LayoutOptions.FillAndExpand;
				oCustomWebView.VerticalOptions = LayoutOptions.FillAndExpand;

				// With a null or empty path no web view is added, and the page shows only the top
				// bar.
				if (string.IsNullOrEmpty(sFilePath) == false)
				{
					oCustomWebView.Uri = sFilePath;
                    oBody.Children.Add(oCustomWebView);
				}

				if (Servant.DESIGN_MODE == true)
				{
					oCustomWebView.BackgroundColor = Color.Red;
				}
			}

			// Cleared on every appearance, so only the first appearance builds the web view.
			bFirstTime = false;
		}
	}
}
