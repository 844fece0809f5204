/*
 * Wraps a RelativeLayout that holds a base view filling the whole area and at most one popup above
 * it. The public ShowPopup turns a named location into X and Y constraints. It passes them to a
 * private overload that first dismisses any current popup. That overload then optionally adds a
 * full-size dimming layer, which can close the popup on tap, and adds the popup last so it sits on
 * top. DismissPopup removes both and restores input. Most computed positions depend on the popup's
 * WidthRequest and HeightRequest rather than its measured size.
 */
using Xamarin.Forms;

namespace BRAVERO
{
    // A container which allows displaying additional content as an overlay above the existing content
    [ContentProperty("Content1")]
    public class BRAVEROLayout : ContentView
    {
        public enum BRAVEROPopupLocation { Top, Bottom, Center, Left, Right };
        /// <summary>
        /// Base view, kept so the setter can remove the previous one before adding its replacement.
        /// </summary>
        View oContent;
        /// <summary>
        /// Current popup; null means none is shown, which IsPopupActive reports.
        /// </summary>
        View oPopup;
        RelativeLayout oLayout; // Layout to overlay popup content
        ContentView oLayer; // Background layer (to absorb input)


        public BRAVEROLayout()
        {
            // The RelativeLayout is the ContentView's only child, so base view, layer and popup
            // all live in oLayout.
            Content = oLayout = new RelativeLayout(); // Create place for popup stuff
        }

        public View Content1 // Set base content
        {
            get
            {
                return oContent;
            }
            set
            {
                if(oContent != null)
                    oLayout.Children.Remove(oContent);
                oContent = value;
                // The bounds lambda reads this view's Width and Height at layout time, so the base
                // view follows resizes. Children added later draw above earlier ones, so setting
                // Content1 while a popup is shown puts the base view over the popup.
                oLayout.Children.Add(oContent, () => new Rectangle(0, 0, Width, Height));
            }
        }

        public bool IsPopupActive // true, if displaying popup content
        {
            get { return(oPopup != null); }
        }

        public void ShowPopup(View popupView, BRAVEROPopupLocation _oBRAVEROPopupLocation = BRAVEROPopupLocation.Top, bool _bBackgroundLayer = true, bool _bCloseOnTap = false) // Display popup content
        {
            Constraint o_popupPositionOnY = null;
            Constraint o_popupPositionOnX = null;

            // Each case sets either Y alone or both X and Y; an X left null later means center
            // horizontally.
            switch (_oBRAVEROPopupLocation)
            {
                case BRAVEROPopupLocation.Bottom:
                    o_popupPositionOnY = Constraint.RelativeToParent((p) =>
                                        {
                                            // For example, Height 800 and HeightRequest 200 give Y
                                            // = 600, so the popup's bottom edge meets the layout's
                                            // bottom.
                                            return (Height - popupView.HeightRequest);
                                        });
                    break;

                case BRAVEROPopupLocation.Top:
                    // This is a constant taken once at call time: 80 on iOS, 0 elsewhere.
                    o_popupPositionOnY = Constraint.Constant(GetTop());
                    break;

                case BRAVEROPopupLocation.Center:
                    o_popupPositionOnY = Constraint.RelativeToParent((p) =>
                    {
                        // For example, Height 800 and HeightRequest 200 give Y = 300, which
                        // centers the popup vertically.
                        return ((Height - popupView.HeightRequest) / 2);
                    });
                    break;


                case BRAVEROPopupLocation.Left:
                    // Left pins the popup to the top-left corner.
                    o_popupPositionOnX = Constraint.Constant(0);
                    o_popupPositionOnY = Constraint.Constant(0);
                    break;

                case BRAVEROPopupLocation.Right:
                    // For example, on iOS Width 400 and WidthRequest 150 give X = 400 - 150 - 10 =
                    // 240, leaving a 10-unit right gap; on other platforms X = 250.
                    o_popupPositionOnX = Constraint.RelativeToParent((p) => { return (Width - popupView.WidthRequest - GetRightX()); });
                    o_popupPositionOnY = Constraint.Constant(0);
                    break;
            }

            // Top, Bottom and Center leave X unset, so the popup is centered horizontally: Width
            // 400 and WidthRequest 150 give X = 125.
            if (o_popupPositionOnX == null)
            {
                ShowPopup(popupView, Constraint.RelativeToParent((p) =>
                {
                    return ((Width - popupView.WidthRequest) / 2);
                }), o_popupPositionOnY, null, null, _bBackgroundLayer, _bCloseOnTap);
                return;
            }
            ShowPopup(popupView, o_popupPositionOnX, o_popupPositionOnY, null, null, _bBackgroundLayer, _bCloseOnTap);
        }

        /// <summary>
        /// Right inset used by the Right location: 10 on iOS, 0 on other platforms.
        /// </summary>
        double GetRightX()
        {
            double d_result;
            if(Device.RuntimePlatform == Device.iOS)
            {
                d_result = 10.0;
            }
            else
            {
                d_result = 0.0;
            }

            return d_result;
        }

        /// <summary>
        /// Top offset used by the Top location: 80 on iOS, 0 on other platforms.
        /// </summary>
        double GetTop()
        {
            double d_result;
            if (Device.RuntimePlatform == Device.iOS)
            {
                d_result = 80.0;
            }
            else
            {
                d_result = 0.0;
            }

            return d_result;
        }

        /// <summary>
        /// The public ShowPopup always passes null width and height constraints, so the popup's
        /// size comes from its own measurement.
        /// </summary>
        void ShowPopup(View popupView, Constraint xConstraint, Constraint yConstraint, Constraint widthConstraint = null, Constraint heightConstraint = null, bool _bBackgroundLayer = true, bool _bCloseOnTap = false) // Display popup content
        {
            // Clearing first keeps at most one popup and one layer in the layout.
            DismissPopup();
            oPopup = popupView;

            // The layer stays null when no background is requested, so DismissPopup skips it.
            oLayer = null;
            if (_bBackgroundLayer)
            {
                oLayer = new ContentView();
                oLayer.BackgroundColor = Color.FromHex("66000000"); // semi-transparent background  

                if (_bCloseOnTap)
                {
                    TapGestureRecognizer oTapGestureRecognizer = new TapGestureRecognizer();
                    // A tap on the dimmed area clears both popup and layer. Without _bCloseOnTap,
                    // the layer still absorbs taps but nothing dismisses the popup.
                    oTapGestureRecognizer.Tapped += (sender, args) =>
                    {
                        DismissPopup();
                    };
                    oLayer.GestureRecognizers.Add(oTapGestureRecognizer);
                }

                // The layer is added before the popup, so it sits between the base view and the
                // popup and covers the whole parent.
                oLayout.Children.Add(oLayer,
                    Constraint.Constant(0),
                    Constraint.Constant(0),
                    Constraint.RelativeToParent((parent) =>
                    {
                        return parent.Width;
                    }),
                    Constraint.RelativeToParent((parent) =>
                    {
                        return parent.Height;
                    })
                );
            }
            oLayout.Children.Add(oPopup, xConstraint, yConstraint, widthConstraint, heightConstraint);
            // Forces an immediate layout pass so the new children are positioned from their
            // constraints.
            oLayout.ForceLayout();
        }


        public void DismissPopup() // Clear popup content
        {
            if (oLayer != null)
            {
                oLayout.Children.Remove(oLayer);
                oLayer = null;
            }
            if (oPopup != null)
            {
                oLayout.Children.Remove(oPopup);
                oPopup = null;
            }
            // Input is restored on the layout and, when present, the base view, whatever their
            // earlier state.
            oLayout.InputTransparent = false; // Back to normal input reception
            if(oContent != null)
            {
                oContent.InputTransparent = false;
            }
        }
    }
}
