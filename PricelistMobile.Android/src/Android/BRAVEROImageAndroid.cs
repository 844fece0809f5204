/*
 * Shows BRAVEROImage byte content in the native Android image view while keeping the decoded
 * bitmap small. When the element has bytes and a positive width or height request, the renderer
 * first reads only the image bounds. It then picks a power-of-two sample size from those bounds,
 * decodes the reduced bitmap into the control and sets bIsDecoded. With no bytes, the flag is
 * cleared.
 */
[assembly: global::Xamarin.Forms.ExportRenderer(typeof(global::BRAVERO.BRAVEROImage), typeof(global::BRAVERO.BRAVEROImageAndroid))]
namespace BRAVERO
{
    public class BRAVEROImageAndroid : Xamarin.Forms.Platform.Android.ImageRenderer
    {
        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Xamarin.Forms.Image> e)
        {
            base.OnElementChanged(e);
        }

        /// <summary>
        /// Runs for every element property change, not only ImageBytes, so the bytes are decoded
        /// again each time a property changes.
        /// </summary>
        protected override async void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            var view = (BRAVEROImage)sender;

            if (view.ImageBytes != null)
            {
                // Any decode or display exception is swallowed, which leaves the shown bitmap and
                // bIsDecoded as they were.
                try
                {
                    if (view.WidthRequest > 0 || view.HeightRequest > 0)
                    {
                        Android.Graphics.BitmapFactory.Options decodeOptions = new Android.Graphics.BitmapFactory.Options();
                        //we are actually just trying to get the image attributes but not the actual image.
                        decodeOptions.InJustDecodeBounds = true;

                        byte[] bByte = view.ImageBytes;

                        // Returns no bitmap here; it only fills OutWidth and OutHeight for
                        // CalculateInSampleSize.
                        Android.Graphics.BitmapFactory.DecodeByteArray(bByte, 0, bByte.Length, decodeOptions);

                        // Casting truncates fractional requests, so 150.7 becomes 150.
                        int widthOfView = (int)view.WidthRequest;
                        int heightOfView = (int)view.HeightRequest;

                        decodeOptions.InSampleSize = this.CalculateInSampleSize(decodeOptions, widthOfView, heightOfView);
                        decodeOptions.InPurgeable = true;
                        decodeOptions.InJustDecodeBounds = false;

                        //we get the scaled image which fits in the specified width and height
                        Android.Graphics.Bitmap btmp = Android.Graphics.BitmapFactory.DecodeByteArray(bByte, 0, bByte.Length, decodeOptions);
                        this.Control.SetImageBitmap(btmp);

                        // Releases only the managed wrapper; the image view keeps its own
                        // reference to the native bitmap.
                        btmp.Dispose();

                        view.bIsDecoded = true;
                    }

                }
                catch
                { }
            }
            else
            {
                view.bIsDecoded = false;
            }

        }

        /// <summary>
        /// Doubles the sample size while both halved dimensions, divided by it, still exceed the
        /// request. For a 4000x3000 image and a 500x400 request, the halves are 2000x1500. Sizes 1
        /// and 2 both still exceed the request, but at size 4, 2000/4 = 500 is not above 500. So 4
        /// is returned and the bitmap decodes at 1000x750.
        /// </summary>
        public int CalculateInSampleSize(Android.Graphics.BitmapFactory.Options options, int reqWidth, int reqHeight)
        {
            int InSampleSize = 1;
            int height = options.OutHeight;
            int width = options.OutWidth;

            if (height > reqHeight || width > reqWidth)
            {
                int halfHeight = height / 2;
                int halfWidth = width / 2;

                while ((halfHeight / InSampleSize) > reqHeight && (halfWidth / InSampleSize) > reqWidth)
                {
                    InSampleSize *= 2;
                }
            }
            return InSampleSize;
        }
    }
}
