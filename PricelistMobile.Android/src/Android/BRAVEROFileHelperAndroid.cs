/*
 * Registers this class with Xamarin.Forms' dependency service as the Android IFileHelper. It
 * builds a file's path in the app data folder, shrinks images to JPEG bytes, and sets or clears
 * the screen's keep-on flag. ResizeImageAsync only runs ResizeImage on a thread-pool thread.
 */
[assembly: Xamarin.Forms.Dependency(typeof(BRAVERO.BRAVEROFileHelperAndroid))]
namespace BRAVERO
{
    using System;
    using System.IO;
    using System.Threading.Tasks;
    using Android.Graphics;
    using Android.Views;
    using PricelistMobile;

    public class BRAVEROFileHelperAndroid : IFileHelper
    {
        public string GetLocalFilePath(string filename)
        {
            return System.IO.Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, filename);
        }

        public byte[] ResizeImage(byte[] _aImageToResize, float _fWidth, float _fHeight)
        {
            Bitmap oOriginalImage = BitmapFactory.DecodeByteArray(_aImageToResize, 0, _aImageToResize.Length);

            // If the bytes cannot be decoded, they come back unchanged, with no error.
            if (oOriginalImage == null)
            {
                return _aImageToResize;
            }

            //the image fits in the specified width and height, never enlarged
            float fRatio = Math.Min(1f, Math.Min(_fWidth / oOriginalImage.Width, _fHeight / oOriginalImage.Height));

            // Example: a 4000x3000 image in an 800x800 box gives a ratio of min(1, 0.2, 0.267) =
            // 0.2, so it becomes 800x600. The int casts truncate, so each side can lose up to a
            // pixel.
            Bitmap oResizedImage = Bitmap.CreateScaledBitmap(oOriginalImage, (int)(oOriginalImage.Width * fRatio), (int)(oOriginalImage.Height * fRatio), true);

            using (MemoryStream oStream = new MemoryStream())
            {
                // The result is a JPEG whatever the input format was, and it is re-encoded even
                // when the ratio is 1.
                oResizedImage.Compress(Bitmap.CompressFormat.Jpeg, 100, oStream);
                return oStream.ToArray();
            }
        }

        public Task<byte[]> ResizeImageAsync(byte[] _aImageToResize, float _fWidth, float _fHeight)
        {
            return Task.Run(() => ResizeImage(_aImageToResize, _fWidth, _fHeight));
        }

        public void SetApplicationStandBy(bool _bEnableStandBy)
        {
            Window oWindow = Xamarin.Essentials.Platform.CurrentActivity.Window;

            // True clears KeepScreenOn so the device may sleep, and false sets it. This needs
            // Xamarin.Essentials to have a current activity.
            if (_bEnableStandBy)
            {
                oWindow.ClearFlags(WindowManagerFlags.KeepScreenOn);
            }
            else
            {
                oWindow.AddFlags(WindowManagerFlags.KeepScreenOn);
            }
        }
    }
}
