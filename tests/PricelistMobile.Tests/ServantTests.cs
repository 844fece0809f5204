/*
 * Servant's text formatting and the product cell, called directly in the test process without the
 * device.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using PricelistMobile;
using PricelistMobile.Sources.Model;
using PricelistMobile.Sources.UserInterface;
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

            // The non-breaking space entity becomes a plain space and <br> a line break; the
            // string is the span texts joined.
            Assert.Equal("Oven Gas model" + Environment.NewLine + "new", oText.ToString());
            Assert.Equal(FontAttributes.Bold, oText.Spans.Single(s => s.Text == "Gas").FontAttributes);
            Assert.Equal(FontAttributes.Italic, oText.Spans.Single(s => s.Text == "new").FontAttributes);
            // The first span, the text before any tag, has no attributes.
            Assert.Equal(FontAttributes.None, oText.Spans.First().FontAttributes);

            // A tag that is not closed makes the rest of the text bold.
            Task<FormattedString> oUnclosed = Task.Run(() => Servant.GetFormattedText("Range <b>4 burners"));
            // The call runs on a task with a 10-second limit, so a call that never returns on the
            // unclosed tag fails the test instead of stopping the run.
            Assert.True(oUnclosed.Wait(TimeSpan.FromSeconds(10)));
            Assert.Equal(FontAttributes.Bold, oUnclosed.Result.Spans.Single(s => s.Text == "4 burners").FontAttributes);
        }

        // A list that unhooks a product row sets the cell's binding context back to null.
        [Fact]
        public void ProductCellTakesTheNullContextOfAnUnhookedRow()
        {
            var oCell = new UIProductCell { BindingContext = new PricelistProductListModel() };

            // Record.Exception gives null when setting the context throws nothing.
            Assert.Null(Record.Exception(() => oCell.BindingContext = null));
        }
    }
}
