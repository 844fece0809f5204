/*
 * Builds a horizontal list-view row with a narrow colored strip followed by a title label, filled
 * from a PricelistNavigationData. The layout is built once in the constructor. When the binding
 * context changes, the cell stores the item and sets its row height. When the cell appears, it
 * colors the strip by node type and writes the title.
 */
using Xamarin.Forms;

using PricelistMobile.Sources.Data;

namespace PricelistMobile.Sources.UserInterface
{
    public class UINavigationCell : ViewCell
    {
        /// <summary>
        /// Created at declaration so the constructor can set its properties and InitializeView can
        /// add children to it before it becomes the cell's View.
        /// </summary>
        StackLayout stlCellContainer = new StackLayout();
        Label lblTitle;
        ContentView oBorder;

        PricelistNavigationData oPricelistNavigationData;

        public UINavigationCell()
        {
            stlCellContainer.Orientation = StackOrientation.Horizontal;
            stlCellContainer.WidthRequest = Servant.LISTVIEW_NAVIGATION_WIDTH;
            stlCellContainer.Padding = new Thickness(5, 2, 2, 5);
            stlCellContainer.Spacing = 10;

            this.InitializeView();

            stlCellContainer.BackgroundColor = Color.White;

            View = stlCellContainer;
        }

        private void InitializeView()
        {
            // The border is added first, so it sits to the left of the title in the horizontal
            // stack.
            oBorder = new ContentView();
            oBorder.WidthRequest = Servant.CalculateForDevice(Servant.LISTVIEW_NAVIGATION_BORDER_WIDTH);
            oBorder.VerticalOptions = LayoutOptions.FillAndExpand;
            stlCellContainer.Children.Add(oBorder);

            lblTitle = new Label();
            lblTitle.HorizontalTextAlignment = TextAlignment.Start;
            lblTitle.VerticalTextAlignment = TextAlignment.Center;
            lblTitle.HorizontalOptions = LayoutOptions.StartAndExpand;
            lblTitle.FontSize = Device.GetNamedSize(NamedSize.Small, new Label());
            lblTitle.TextColor = SytavioColor.PRIMARY_TEXT_COLOR;
            lblTitle.FontFamily = Servant.GetFont("Regular");
            stlCellContainer.Children.Add(lblTitle);
        }

        protected override void OnBindingContextChanged()
        {
            // A context of another type throws here. A null context leaves the field null, which
            // OnAppearing checks before using it.
            oPricelistNavigationData = (PricelistNavigationData)BindingContext;
            base.OnBindingContextChanged();

            this.Height = (int)Servant.CalculateForDevice(Servant.LISTVIEW_NAVIGATION_ROW_HEIGTH);
        }

        protected override void OnAppearing()
        {
            if (oPricelistNavigationData != null)
            {
                // Food and laundry nodes get their own strip colors, and any other node type falls
                // back to the attribute background color.
                if (oPricelistNavigationData.iNodeType == Servant.FOOD_TYPE)
                {
                    oBorder.BackgroundColor = SytavioColor.FOOD_COLOR;
                } else if (oPricelistNavigationData.iNodeType == Servant.LAUNDRY_TYPE) {
                    oBorder.BackgroundColor = SytavioColor.LAUNDRY_COLOR;
                } else {
                    oBorder.BackgroundColor = SytavioColor.ATTRIBUTE_BACKGROUND_COLOR;
                }

                // Falls back to sNavigationDescription when sDescription is null or empty.
                lblTitle.Text = string.IsNullOrEmpty(oPricelistNavigationData.sDescription) ? oPricelistNavigationData.sNavigationDescription : oPricelistNavigationData.sDescription;
            }
        }
    }
}
