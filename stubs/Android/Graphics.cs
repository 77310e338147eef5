// Stand-in for the Android.Graphics bitmap types MediaService.RotateImage calls; SkiaSharp does the work.
using SkiaSharp;

namespace Android.Graphics;

public static class BitmapFactory
{
    public class Options
    {
        public bool InPurgeable { get; set; }
    }

    /// <summary>
    /// Opts is ignored here, unlike on Android; data that cannot be decoded gives null, as it does
    /// on Android.
    /// </summary>
    public static Bitmap DecodeByteArray(byte[] data, int offset, int length, Options opts) =>
        SKBitmap.Decode(new ReadOnlySpan<byte>(data, offset, length)) is { } bitmap ? new Bitmap(bitmap) : null;
}

public class Matrix
{
    internal float Degrees;

    /// <summary>
    /// Keeps only a summed angle, unlike Android's Matrix, which composes a full transform.
    /// </summary>
    public bool PostRotate(float degrees)
    {
        Degrees += degrees;
        return true;
    }
}

public class Bitmap
{
    readonly SKBitmap _bitmap;

    internal Bitmap(SKBitmap bitmap) => _bitmap = bitmap;

    public int Width => _bitmap.Width;
    public int Height => _bitmap.Height;

    public sealed class CompressFormat
    {
        internal readonly SKEncodedImageFormat Format;
        CompressFormat(SKEncodedImageFormat format) => Format = format;

        public static CompressFormat Jpeg { get; } = new(SKEncodedImageFormat.Jpeg);
        public static CompressFormat Png { get; } = new(SKEncodedImageFormat.Png);
    }

    /// <summary>The part of the source at x, y, w, h, turned by the matrix inside new bounds.</summary>
    public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
    {
        using var part = new SKBitmap();
        source._bitmap.ExtractSubset(part, new SKRectI(x, y, x + width, y + height));
        var radians = m.Degrees * Math.PI / 180;
        var cos = Math.Abs(Math.Cos(radians));
        var sin = Math.Abs(Math.Sin(radians));
        var result = new SKBitmap((int)Math.Round(width * cos + height * sin), (int)Math.Round(width * sin + height * cos));
        using var canvas = new SKCanvas(result);
        canvas.Translate(result.Width / 2f, result.Height / 2f);
        canvas.RotateDegrees(m.Degrees);
        canvas.Translate(-width / 2f, -height / 2f);
        using var paint = new SKPaint { IsAntialias = filter };
        canvas.DrawBitmap(part, 0, 0, paint);
        return new Bitmap(result);
    }

    /// <summary>
    /// Always returns true, whereas Android's Compress returns false when compression fails.
    /// </summary>
    public bool Compress(CompressFormat format, int quality, Stream stream)
    {
        using var data = _bitmap.Encode(format.Format, quality);
        data.SaveTo(stream);
        return true;
    }

    public void Recycle() => _bitmap.Dispose();
}
