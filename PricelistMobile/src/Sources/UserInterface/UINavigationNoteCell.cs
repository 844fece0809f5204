/*
 * Builds a list-view row that shows one centered note taken from a PricelistProductListModel. The
 * constructor picks a phone or tablet layout by device idiom; each layout creates the container
 * and the label. Only after that is the container assigned as the cell's View. The note text is
 * written when the cell appears, and on iOS the row height is also reset whenever the binding
 * context changes.
 */
using Xamarin.Forms;

using PricelistMobile.Sources.Model;

namespace PricelistMobile.Sources.UserInterface
{
    public class UINavigationNoteCell : ViewCell
    {
        private StackLayout stlCellContainer;
        private Label lblDescription;

        PricelistProductListModel oProductlistModel;

        public UINavigationNoteCell()
        {
            // Must run before the View assignment below, because the container is only created
            // inside CreatePhoneCell or CreateTabletCell.
            this.InitializeView();

            View = stlCellContainer;
        }

        private void InitializeView()
        {
            if (Device.Idiom != TargetIdiom.Phone)
            {
                this.CreateTabletCell();
            } else {
                this.CreatePhoneCell();
            }

            // Both layouts share this background, so it is applied after either one has built the
            // container.
            stlCellContainer.BackgroundColor = Color.FromHex("eeeeee");

            if (Servant.DESIGN_MODE)
            {
                this.lblDescription.BackgroundColor = Color.Bisque;
            }
        }

        private void CreatePhoneCell()
        {
            // The phone layout uses an explicit vertical stack with a padding of 10, and centers
            // the text inside the label as well as the label in the row.
            stlCellContainer = new StackLayout();
            stlCellContainer.Orientation = StackOrientation.Vertical;
            stlCellContainer.Padding = 10;
            stlCellContainer.HorizontalOptions = LayoutOptions.FillAndExpand;
            stlCellContainer.VerticalOptions = LayoutOptions.FillAndExpand;

            lblDescription = new Label();
            lblDescription.HorizontalOptions = LayoutOptions.CenterAndExpand;
            lblDescription.VerticalOptions = LayoutOptions.CenterAndExpand;
            lblDescription.FontSize = Device.GetNamedSize(NamedSize.Default, new Label());
            lblDescription.TextColor = SytavioColor.PRIMARY_TEXT_COLOR;
            lblDescription.FontFamily = Servant.GetFont("Regular");
            lblDescription.HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Center;
            lblDescription.VerticalTextAlignment = Xamarin.Forms.TextAlignment.Center;
            stlCellContainer.Children.Add(lblDescription);
        }

        private void CreateTabletCell()
        {
            // No orientation or text alignment is set here, so the stack keeps its default
            // orientation and only the label's own position is centered.
            stlCellContainer = new StackLayout();
            stlCellContainer.Padding = Servant.PRODUCT_CELL_PADDING;
            stlCellContainer.HorizontalOptions = LayoutOptions.FillAndExpand;
            stlCellContainer.VerticalOptions = LayoutOptions.FillAndExpand;

            lblDescription = new Label();
            lblDescription.HorizontalOptions = LayoutOptions.CenterAndExpand;
            lblDescription.VerticalOptions = LayoutOptions.CenterAndExpand;
            lblDescription.FontSize = Device.GetNamedSize(NamedSize.Default,new Label());
            lblDescription.TextColor = SytavioColor.PRIMARY_TEXT_COLOR;
            lblDescription.FontFamily = Servant.GetFont("Regular");
            stlCellContainer.Children.Add(lblDescription);
        }

        protected override void OnBindingContextChanged()
        {
            oProductlistModel = (PricelistProductListModel)BindingContext;
            base.OnBindingContextChanged();

            // On iOS the phone product row height is applied on every idiom. ForceUpdateSize then
            // makes the list re-measure the row after the change.
            if (Device.RuntimePlatform == "iOS")
            {
                this.Height = (int)Servant.CalculateForDevice(Servant.LISTVIEW_PRODUCT_ROW_HEIGTH_PHONE);
                this.ForceUpdateSize();
            }
        }

        protected override void OnAppearing()
        {
            if (oProductlistModel != null)
            {
                // sBeforeText is used when it is non-empty; otherwise sAfterText is used, even if
                // that is empty too.
                var sDescription = string.IsNullOrEmpty(oProductlistModel.sBeforeText) ? oProductlistModel.sAfterText : oProductlistModel.sBeforeText;
                lblDescription.FormattedText = Servant.GetFormattedText(sDescription);
            }
        }
    }
}
