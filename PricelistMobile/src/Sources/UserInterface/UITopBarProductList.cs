/*
 * Adds a menu button to the shared top bar: once the base view is built, an embedded menu image is
 * appended to oStackLayout and a tap on it sends a command string.
 */
using Xamarin.Forms;

namespace PricelistMobile.Sources.UserInterface
{
	public class UITopBarProductList : UITopBar
	{
		public UITopBarProductList()
		{
            
		}

        public override void InitializeView()
        {
            base.InitializeView();

			// Create Image button Menu in Top Bar
			Image oImageMenu = new Image();
			oImageMenu.Source = ImageSource.FromResource("PricelistMobile.Images.Button.btnMenu.png", typeof(App));
			oImageMenu.HeightRequest = Servant.CalculateForDevice(Servant.BUTTON_HEIGHT);
			oImageMenu.WidthRequest = Servant.CalculateForDevice(Servant.BUTTON_WIDTH);
			oImageMenu.Aspect = Aspect.AspectFit;

			TapGestureRecognizer gestureTapMenu = new TapGestureRecognizer();
			gestureTapMenu.Tapped += (s, e) =>
			{
				// oMethodDelegate is read at tap time, so a delegate assigned after InitializeView
				// is still called; with none set, the tap does nothing.
				if (oMethodDelegate != null) oMethodDelegate("SHOW_HIDE_MASTER");
			};

			oImageMenu.GestureRecognizers.Add(gestureTapMenu);
			
            oStackLayout.Children.Add(oImageMenu);
        }
    }
}
