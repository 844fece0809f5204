using System;
using System.Linq;
using PricelistMobile;
using Xamarin.Forms;
using Xunit;

namespace PricelistMobile.Tests
{
    public class ServantTests
    {
        [Fact]
        public void GetFormattedTextMakesBoldAndItalicSpans()
        {
            FormattedString oText = Servant.GetFormattedText("Oven <b>Gas</b>&nbsp;model<br><i>new</i>");

            Assert.Equal("Oven Gas model" + Environment.NewLine + "new", oText.ToString());
            Assert.Equal(FontAttributes.Bold, oText.Spans.Single(s => s.Text == "Gas").FontAttributes);
            Assert.Equal(FontAttributes.Italic, oText.Spans.Single(s => s.Text == "new").FontAttributes);
            Assert.Equal(FontAttributes.None, oText.Spans.First().FontAttributes);
        }
    }
}
