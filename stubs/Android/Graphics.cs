// Stand-in for Android.Graphics (Mono.Android): BitmapFactory and Bitmap, decoding and scaling real bytes with SkiaSharp.
using System;
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
    public class BitmapFactory
    {
        public class Options
        {
            public bool InJustDecodeBounds { get; set; }
            public int InSampleSize { get; set; }
            public bool InPurgeable { get; set; }
            public int OutWidth { get; set; }
            public int OutHeight { get; set; }
        }

        // Null when the bytes hold no image, or when only the bounds are asked (then OutWidth / OutHeight are the image's).
        // InSampleSize, rounded down to a power of 2 as Android does, divides the decoded size.
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length, Options opts = null)
        {
            using (SKCodec codec = SKCodec.Create(new MemoryStream(data, offset, length)))
            {
                if (codec == null)
                    return null;
                if (opts != null && opts.InJustDecodeBounds)
                {
                    opts.OutWidth = codec.Info.Width;
                    opts.OutHeight = codec.Info.Height;
                    return null;
                }
                SKBitmap bitmap = SKBitmap.Decode(codec);
                int sample = 1;
                while (opts != null && sample * 2 <= opts.InSampleSize)
                    sample *= 2;
                if (sample > 1)
                    bitmap = bitmap.Resize(bitmap.Info.WithSize(Math.Max(1, bitmap.Width / sample), Math.Max(1, bitmap.Height / sample)), SKFilterQuality.Medium);
                if (opts != null)
                {
                    opts.OutWidth = bitmap.Width;
                    opts.OutHeight = bitmap.Height;
                }
                return new Bitmap(bitmap);
            }
        }
    }

    public class Bitmap : IDisposable
    {
        public enum CompressFormat { Jpeg, Png }

        readonly SKBitmap bitmap;

        internal Bitmap(SKBitmap bitmap)
        {
            this.bitmap = bitmap;
        }

        public int Width => bitmap.Width;
        public int Height => bitmap.Height;

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            return new Bitmap(src.bitmap.Resize(src.bitmap.Info.WithSize(dstWidth, dstHeight), filter ? SKFilterQuality.High : SKFilterQuality.None));
        }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            using (SKData data = bitmap.Encode(format == CompressFormat.Jpeg ? SKEncodedImageFormat.Jpeg : SKEncodedImageFormat.Png, quality))
                data.SaveTo(stream);
            return true;
        }

        // Lets go of the managed peer only: a view that shows the bitmap keeps it.
        public void Dispose()
        {
        }
    }
}
