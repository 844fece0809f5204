using Android.Graphics;
using BRAVERO;
using Xunit;

namespace PricelistMobile.Tests
{
    // Job 13: the BRAVEROImage renderer decodes the image bytes halved while both halves stay larger than the requested size.
    public class ImageTests
    {
        [Theory]
        [InlineData(80, 40, 1)]
        [InlineData(150, 1000, 1)]
        [InlineData(1600, 1200, 8)]
        public void CalculateInSampleSizeHalvesWhileBothSidesStayLarger(int iWidth, int iHeight, int iSampleSize)
        {
            var oOptions = new BitmapFactory.Options { OutWidth = iWidth, OutHeight = iHeight };

            Assert.Equal(iSampleSize, new BRAVEROImageAndroid().CalculateInSampleSize(oOptions, 100, 60));
        }
    }
}
