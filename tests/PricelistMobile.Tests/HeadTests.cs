using System.IO;
using System.Xml.Linq;
using Android;
using Android.Graphics;
using BRAVERO;
using Handset;
using SkiaSharp;
using Xunit;

namespace PricelistMobile.Tests
{
    // The head's BRAVEROImage renderer and application version, in-process on the device's platform.
    public class HeadTests
    {
        // The renderer that the device makes for a shown BRAVEROImage with a requested size decodes the bytes into its image
        // view with the sample size of CalculateInSampleSize; bytes that hold no image, or none, leave it not decoded.
        [Fact]
        public void ShownBRAVEROImageDecodesItsBytesToFitTheRequestedSize()
        {
            var oImage = new BRAVEROImage { WidthRequest = 100, HeightRequest = 60 };
            var oRenderer = Assert.IsType<BRAVEROImageAndroid>(Program.Render(oImage));

            // Three bytes that hold no image are set first, so the flag is seen to turn true only
            // with a real PNG.
            oImage.ImageBytes = new byte[] { 1, 2, 3 };
            Assert.False(oImage.bIsDecoded);
            using (var oBitmap = new SKBitmap(1600, 1200))
                oImage.ImageBytes = oBitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray();
            Assert.True(oImage.bIsDecoded);
            // 1600x1200 with a sample size of 8 decodes to 200x150, the same numbers as the last
            // theory case.
            Assert.Equal((200, 150), (oRenderer.Control.oBitmap.Width, oRenderer.Control.oBitmap.Height));

            oImage.ImageBytes = null;
            Assert.False(oImage.bIsDecoded);
        }

        /// <summary>
        /// The requested size is 100x60. An image at or below it keeps 1. 150x1000 keeps 1, as half
        /// its width is under 100. 1600x1200 gets 8, because 16 would make the width 100, no longer
        /// larger.
        /// </summary>
        [Theory]
        [InlineData(80, 40, 1)]
        [InlineData(150, 1000, 1)]
        [InlineData(1600, 1200, 8)]
        public void CalculateInSampleSizeHalvesWhileBothSidesStayLarger(int iWidth, int iHeight, int iSampleSize)
        {
            var oOptions = new BitmapFactory.Options { OutWidth = iWidth, OutHeight = iHeight };

            Assert.Equal(iSampleSize, new BRAVEROImageAndroid().CalculateInSampleSize(oOptions, 100, 60));
        }

        // The version from the app's package is the versionName of its manifest, which Settings shows too.
        [Fact]
        public void ApplicationVersionIsTheVersionNameOfTheManifest()
        {
            Phone.sAppDir = Path.GetDirectoryName(typeof(BRAVEROApplicationVersionAndroid).Assembly.Location);
            XElement oManifest = XDocument.Load(Path.Combine(DeviceRunner.Root, "PricelistMobile.Android", "Properties", "AndroidManifest.xml")).Root;

            Assert.Equal((string)oManifest.Attribute(Phone.A + "versionName"), new BRAVEROApplicationVersionAndroid().GetApplicationVersion());
        }
    }
}
