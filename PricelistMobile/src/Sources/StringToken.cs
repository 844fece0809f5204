/*
 * Holds one piece of text with a numeric type, and GetText strips bold and italic tags only for
 * types 1 and 2.
 */
using System;
namespace PricelistMobile.Sources
{
	public class StringToken
	{
		public int iType { get; set; }
		public string sText { get; set; }
		public string sTextRemain { get; set; }

		public StringToken()
		{
			iType = -1;
			sText = string.Empty;
		}

		public string GetText()
		{
			if (iType == 0)
			{
				return sText;
			}
			else if (iType == 1 || iType == 2)
			{
				// The stripped and trimmed text is written back into sText, so later calls return
				// it already stripped.
				sText = sText.Replace("<b>", "");
				sText = sText.Replace("</b>", "");
				sText = sText.Replace("<i>", "");
				sText = sText.Replace("</i>", "");
				sText = sText.Trim();
			}

			return sText;
		}
	}
}
