/*
 * Builds a fixed-size tile for one price list, with a preview image above its centered name.
 * Tapping either the image or the name pushes a MainPage built from the same PricelistData onto
 * this view's navigation stack. InitializeView sets the tile size, SetupForDevice narrows it on
 * phones, and Resize writes the base size again.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

using PricelistMobile.Sources.Data;
using PricelistMobile.Views;

namespace PricelistMobile.Sources.UserInterface
{
    public class UIPricelistItem : ContentView
    {
        private StackLayout stlContainer;

        /// <summary>
        /// The default instance is replaced by the constructor argument before InitializeView reads
        /// sDescription from it.
        /// </summary>
        private PricelistData oPricelistData = new PricelistData();

        public UIPricelistItem(PricelistData _oPricelistData)
        {
            oPricelistData = _oPricelistData;
            this.InitializeView();
        }

        private void InitializeView()
        {
            this.WidthRequest = 324;
            this.HeightRequest = 380;

            this.BackgroundColor = Color.White;

            this.stlContainer = new StackLayout();
            stlContainer.HorizontalOptions = LayoutOptions.FillAndExpand;
            stlContainer.VerticalOptions = LayoutOptions.FillAndExpand;
            stlContainer.Padding = new Thickness(10);

            // Aggiungo la gestione del tap sull'oggetto in modo da aprire il listino selezionato.
            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            // One recognizer is shared by the image and the label, so both trigger the same
            // navigation.
            tapGestureRecognizer.Tapped += async (s, e) => {
                // Display Pricelist view
                await OnTapPricelistItem();
            };

            Image oImage = new Image();
            oImage.VerticalOptions = LayoutOptions.StartAndExpand;
            oImage.HorizontalOptions = LayoutOptions.CenterAndExpand;
            oImage.Source = ImageSource.FromResource("PricelistMobile.Images.preview_listino.png", typeof(App));
            oImage.Aspect = Aspect.AspectFit;
            // The image takes three quarters of the tile height: 380 / 4 * 3 gives 285.
            oImage.HeightRequest = this.HeightRequest / 4 * 3;
            oImage.GestureRecognizers.Add(tapGestureRecognizer);
            stlContainer.Children.Add(oImage);

            // Aggiungo la label con il nome del listino
            Label lblDescription = new Label();
            lblDescription.FontFamily = Servant.GetFont("Semibold");
            lblDescription.FontSize = Device.GetNamedSize(NamedSize.Large, new Label());
            lblDescription.HorizontalOptions = LayoutOptions.CenterAndExpand;
            lblDescription.VerticalOptions = LayoutOptions.CenterAndExpand;
            lblDescription.HorizontalTextAlignment = TextAlignment.Center;
            lblDescription.VerticalTextAlignment = TextAlignment.Center;
            lblDescription.TextColor = SytavioColor.PRIMARY_TEXT_COLOR;
            lblDescription.Text = oPricelistData.sDescription;
            lblDescription.GestureRecognizers.Add(tapGestureRecognizer);
            stlContainer.Children.Add(lblDescription);

            if (Servant.DESIGN_MODE)
            {
                BackgroundColor = Color.Yellow;
                stlContainer.BackgroundColor = Color.SaddleBrown;
                lblDescription.BackgroundColor = Color.PaleVioletRed;
            }

            // Aggiungo il tutto alla view principale
            this.Content = stlContainer;

            // Runs after the size above is set, so on phones the width from SetupForDevice
            // overrides the 324 default.
            this.LocalizeInterface();
            this.SetupForDevice();
        }

        private void LocalizeInterface()
        {

        }

        private void SetupForDevice()
        {
            if (Device.Idiom == TargetIdiom.Phone)
            {
                this.WidthRequest = 300;
            }
        }

        /// <summary>
        /// Returns true once the push completes. The tap handler awaits it and ignores the result.
        /// </summary>
        private async Task<bool> OnTapPricelistItem()
        {
            await this.Navigation.PushAsync(new MainPage(oPricelistData));

            return true;
        }

        public void Resize()
        {
            // Writes the same values InitializeView set before SetupForDevice ran.
            this.WidthRequest = 324;
            this.HeightRequest = 380;
        }
    }
}
