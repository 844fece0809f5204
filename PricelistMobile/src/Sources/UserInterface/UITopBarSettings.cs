/*
 * Adds a back button and a title to the shared top bar: InitializeView builds the base view,
 * appends an embedded back image to oStackLayout, and then calls SetTitle with sTitle.
 */
using Xamarin.Forms;

namespace PricelistMobile.Sources.UserInterface
{
	public class UITopBarSettings : UITopBar
	{
		public UITopBarSettings()
		{
            
		}

        /// <summary>
        /// Passes the title on to the base constructor; the parameterless constructor passes no
        /// title.
        /// </summary>
        public UITopBarSettings(string _sTitle) : base(_sTitle)
        {
            
        }
        public override void InitializeView()
        {
            base.InitializeView();

			// Create Image button Back in Top Bar
			Image oImageBack = new Image();
			// With typeof(App) the image is looked up among the embedded resources of App's
			// assembly, so the name must match the full resource name.
			oImageBack.Source = ImageSource.FromResource("PricelistMobile.Images.Button.btnBack.png", typeof(App));
			oImageBack.HeightRequest = Servant.CalculateForDevice(Servant.BUTTON_HEIGHT);
			oImageBack.WidthRequest = Servant.CalculateForDevice(Servant.BUTTON_WIDTH);
			oImageBack.Aspect = Aspect.AspectFit;

			TapGestureRecognizer gestureTapBack = new TapGestureRecognizer();
			gestureTapBack.Tapped += (s, e) =>
			{
				// The null check stops a tap from throwing when no delegate has been assigned; the
				// delegate is read at tap time.
				if (oMethodDelegate != null) oMethodDelegate("BACK");
			};

			oImageBack.GestureRecognizers.Add(gestureTapBack);

			oStackLayout.Children.Add(oImageBack);
            
            // Set Title
            SetTitle(sTitle);
        }
    }
}
