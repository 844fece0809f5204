/*
 * Builds a busy overlay: a translucent dark view holding a running white spinner above a centered
 * white label. The label shows the passed message or a default. Both constructors call Initialize
 * first because it creates the label they then write to.
 */
using Xamarin.Forms;

namespace BRAVERO
{
    public class BRAVEROActivityIndicator : ContentView
    {
        Label lblMessage;

        public BRAVEROActivityIndicator()
        {
            Initialize();

            lblMessage.Text = "Waiting...";
        }

        public BRAVEROActivityIndicator(string _sMessage)
        {
            Initialize();
            lblMessage.Text = _sMessage;
        }

        private void Initialize()
        {
            WidthRequest = 3000;
            // The dark backdrop has partial alpha (95 of 255), so content behind it stays faintly
            // visible.
            BackgroundColor = Color.FromRgba(37, 37, 37, 95);

            StackLayout stackLayout = new StackLayout { Padding = 20 };
            ActivityIndicator activityIndicator = new ActivityIndicator { IsRunning = true, Scale = 1, Color = Color.White };
            stackLayout.Children.Add(activityIndicator);

            lblMessage = new Label();
            lblMessage.TextColor = Color.White;
            lblMessage.HorizontalOptions = LayoutOptions.Center;
            lblMessage.FontFamily = PricelistMobile.Servant.GetFont("Regular");
            stackLayout.Children.Add(lblMessage);

            Content = stackLayout;
        }
    }
}
