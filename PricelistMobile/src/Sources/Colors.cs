/*
 * Supplies the app's colour palette as static read-only properties whose values depend on the
 * number returned by Servant.GetApplicationBrand. Each getter compares that number against a fixed
 * set of brand ids (1, 3, 7, 57 and 61 in the longest chains) and returns the matching colour, or
 * a default when none matches. Nothing is cached, so the brand is read again on every access. A
 * colour already assigned to a view keeps its old value if the brand later changes, while the next
 * read returns the new one. A new brand needs a branch in every property where it should differ
 * from the default.
 */
using Xamarin.Forms;

namespace PricelistMobile.Sources
{
	/// <summary>
	/// Each property builds a new Color value from RGB bytes or a hex string on every read, and
	/// because Color is a struct each caller gets its own copy.
	/// </summary>
	public static class SytavioColor
	{
		/// <summary>
		/// Unlike the other properties, this one returns the same colour for every brand.
		/// </summary>
		public static Color ORCHID
		{
			get
			{
				Servant.GetApplicationBrand();

				return Color.FromRgb(205, 85, 153);
			}
		}

		public static Color SECONDARY_BUTTON
		{
			get 
            {
                // GetApplicationBrand is called again for each comparison, so one read of this
                // property can call it up to five times before it reaches the default branch.
                if (Servant.GetApplicationBrand() == 1) 
                {
                    return Color.FromRgb(6, 23, 28);
                }
                else if (Servant.GetApplicationBrand() == 3) 
                {
                    return Color.FromRgb(77, 77, 79);
                }
                else if (Servant.GetApplicationBrand() == 7) 
                {
                    return Color.FromRgb(148, 207, 182);
                }
                else if (Servant.GetApplicationBrand() == 57) 
                {
                    return Color.FromRgb(79, 140, 168);
                }
                else if (Servant.GetApplicationBrand() == 61) 
                {
                    return Color.FromRgb(7, 81, 131);
                }
                else 
                {
                    // Any brand id not listed above, such as 0 or 2, gets 0,154,191.
                    return Color.FromRgb(0, 154, 191);
                }
			}
		}

		public static Color FOOD_COLOR
		{
			get
			{ 
                // Brands 3, 7, 57 and 61 get the same colours as SECONDARY_BUTTON here, while
                // brand 1 gets 255,223,0 instead of 6,23,28.
                if (Servant.GetApplicationBrand() == 1) 
                {
                    return Color.FromRgb(255, 223, 0);
                }
                else if (Servant.GetApplicationBrand() == 3) 
                {
                    return Color.FromRgb(77, 77, 79);
                }
                else if (Servant.GetApplicationBrand() == 7) 
                {
                    return Color.FromRgb(148, 207, 182);
                }
                else if (Servant.GetApplicationBrand() == 57) 
                {
                    return Color.FromRgb(79, 140, 168);
                }
                else if (Servant.GetApplicationBrand() == 61)
                {
                    return Color.FromRgb(7, 81, 131);
                }
                else 
				{
							return Color.FromHex("EB6852");
				}
			}
		}

        public static Color LAUNDRY_COLOR
        {
            get
            {
                // The values match FOOD_COLOR for brands 1, 3, 7, 57 and 61, so the two properties
                // differ only in the default used for unlisted brands.
                if (Servant.GetApplicationBrand() == 1) 
                {
                    return Color.FromRgb(255, 223, 0);
                }
                else if (Servant.GetApplicationBrand() == 3) 
                {
                    return Color.FromRgb(77, 77, 79);
                }
                else if (Servant.GetApplicationBrand() == 7) 
                {
                    return Color.FromRgb(148, 207, 182);
                }
                else if (Servant.GetApplicationBrand() == 57) 
                {
                    return Color.FromRgb(79, 140, 168);
                }
                else if (Servant.GetApplicationBrand() == 61) 
                {
                    return Color.FromRgb(7, 81, 131);
                }
				else
				{
					return Color.FromHex("2ACBD3");
				}
            }
        }

		public static Color BACKGROUND_GRAY
		{
			get
			{ 
                // Only brands 1 and 3 have their own value here; brands 7, 57 and 61 fall through
                // to the default, so brand 61, for example, gets eff3f8.
                if (Servant.GetApplicationBrand() == 1) 
                {
                    return Color.FromHex("ffffff");
                }
                else if (Servant.GetApplicationBrand() == 3) 
                {
                    return Color.FromRgb(235, 237, 239);
                }
                else 
                {
					return Color.FromHex("eff3f8");
                }               
			}
		}

		public static Color PRIMARY_TEXT_COLOR
		{
			get 
            {
                // Brands 3, 7 and 57 all get black, while brand 61 has no branch here and falls to
                // the default 40,30,80.
                if (Servant.GetApplicationBrand() == 1) 
                {
                    return Color.FromRgb(6, 23, 28);
                }
                else if (Servant.GetApplicationBrand() == 3) 
                {
                    return Color.FromRgb(0, 0, 0);
                }
                else if (Servant.GetApplicationBrand() == 7) 
                {
                    return Color.FromRgb(0, 0, 0);
                }
                else if (Servant.GetApplicationBrand() == 57) 
                {
                    return Color.FromRgb(0, 0, 0);
                }
                else 
                {
                    return Color.FromRgb(40, 30, 80);
                }
			}
		}

		public static Color SYNCRONYZE_BACKGROUND_COLOR
		{
			get 
            {
                // Brands 57 and 61 share 7,81,131, and brand 3 gets black.
                if (Servant.GetApplicationBrand() == 1) 
                {
                    return Color.FromRgb(6, 23, 28);
                }
                else if (Servant.GetApplicationBrand() == 3) 
                {
                    return Color.FromRgb(0, 0, 0);
                }
                else if (Servant.GetApplicationBrand() == 7) 
                {
                    return Color.FromRgb(0, 86, 100);
                }
                else if (Servant.GetApplicationBrand() == 57) 
                {
                    return Color.FromRgb(7, 81, 131);
                }
                else if (Servant.GetApplicationBrand() == 61) 
                {
                    return Color.FromRgb(7, 81, 131);
                }
                else 
                {
					return Color.FromRgb(40, 30, 80);
				}
			}
		}

        public static Color LOGIN_BUTTON_TEXT_COLOR
        {
            get
            {
                // Brands 1 and 3 have no branch here, so they get the default white along with
                // unlisted brands.
                if (Servant.GetApplicationBrand() == 7) 
                {
                    return Color.FromRgb(0, 86, 100);
                }
                else if (Servant.GetApplicationBrand() == 57) 
                {
                    return Color.FromRgb(0, 0, 0);
                }
                else if (Servant.GetApplicationBrand() == 61) 
                {
                    return Color.FromRgb(0, 0, 0);
                }
				else 
				{
					return Color.FromRgb(255, 255, 255);
				}
            }
        }

		public static Color TOP_BAR_COLOR
		{
			get 
            {
                // For every brand, including the default, this returns the same colours as
                // ATTRIBUTE_BACKGROUND_COLOR, and a change to one branch here is not carried over
                // to that property.
                if (Servant.GetApplicationBrand() == 1) 
                {
                    return Color.FromRgb(6, 23, 28);
                }
                else if (Servant.GetApplicationBrand() == 3) 
                {
                    return Color.FromRgb(238, 28, 37);
                }
                else if (Servant.GetApplicationBrand() == 7) 
                {
                    return Color.FromRgb(0, 86, 100);
                }
                else if (Servant.GetApplicationBrand() == 57) 
                {
                    return Color.FromRgb(7, 81, 131);
                }
                else if (Servant.GetApplicationBrand() == 61) 
                {
                    return Color.FromRgb(7, 81, 131);
                }
                else 
                {
                    return Color.FromRgb(40, 30, 80);
                }
			}
		}

        public static Color TITLE_TEXT_COLOR
        {
            get
            {
                // Brands 57 and 61 have no branch here and fall to the default white, the same
                // value brand 3 gets.
                if (Servant.GetApplicationBrand() == 1) 
                {
                    return Color.FromRgb(6, 23, 28);
                }
                else if (Servant.GetApplicationBrand() == 3) 
                {
                    return Color.FromRgb(255, 255, 255);
                }
                else if (Servant.GetApplicationBrand() == 7) 
                {
                    return Color.FromRgb(0, 86, 100);
                }
				else
				{
					return Color.FromRgb(255, 255, 255);
				}
            }
        }

        public static Color INPUT_TEXT_COLOR
		{
            get 
            {
                // Only brand 1 differs here; every other brand, listed elsewhere or not, gets
                // black.
                if (Servant.GetApplicationBrand() == 1) 
                {
                    return Color.FromRgb(6, 23, 28);
                }
                else
				{
					return Color.FromRgb(0, 0, 0);
				}
            }
		}

        public static Color LOGIN_LABEL_TEXTCOLOR
        {
            get
            {
				// Brand 3 and unlisted brands get white, brands 57 and 61 get black, and brand 7
				// gets 148,207,182.
				if (Servant.GetApplicationBrand() == 1)
				{
					return Color.FromRgb(6, 23, 28);
				}
				else if (Servant.GetApplicationBrand() == 3)
				{
                    return Color.FromRgb(255, 255, 255);
				}
				else if (Servant.GetApplicationBrand() == 7)
				{
                    return Color.FromRgb(148, 207, 182);
				}
                else if (Servant.GetApplicationBrand() == 57) 
                {
                    return Color.FromRgb(0, 0, 0);
                }
                else if (Servant.GetApplicationBrand() == 61) 
                {
					return Color.FromRgb(0, 0, 0);
				}
				else
				{
					return Color.FromRgb(255, 255, 255);
				}
            }
        }

		public static Color ATTRIBUTE_TEXT_COLOR
		{
			// The value is always white and does not read the brand at all.
			get 
			{ 
                return Color.FromRgb(255, 255, 255);
			}
		}

		public static Color ATTRIBUTE_BACKGROUND_COLOR
		{
			get 
            {
                if (Servant.GetApplicationBrand() == 1) 
                {
                    return Color.FromRgb(6, 23, 28);
                }
                else if (Servant.GetApplicationBrand() == 3) 
                {
                    return Color.FromRgb(238, 28, 37);
                }
                else if (Servant.GetApplicationBrand() == 7) 
                {
                    return Color.FromRgb(0, 86, 100);
                }
                else if (Servant.GetApplicationBrand() == 57) 
                {
                    return Color.FromRgb(7, 81, 131);
                }
                else if (Servant.GetApplicationBrand() == 61) 
                {
                    return Color.FromRgb(7, 81, 131);
                }
                else 
                {
                    return Color.FromRgb(40, 30, 80);
                }
			}
		}
	}
}
