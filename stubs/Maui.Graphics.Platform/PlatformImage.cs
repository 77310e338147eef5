// Stand-in for Microsoft.Maui.Graphics.Platform.PlatformImage, which the plain net10.0 MAUI package
// cannot decode. Compiled into the app's build on this host, where it takes precedence over the
// package's type; SkiaSharp decodes, scales and encodes. Only what MediaService.ResizeImage calls.
using SkiaSharp;

namespace Microsoft.Maui.Graphics.Platform;

public class PlatformImage : IImage
{
    readonly SKBitmap _bitmap;

    PlatformImage(SKBitmap bitmap) => _bitmap = bitmap;

    public float Width => _bitmap.Width;
    public float Height => _bitmap.Height;

    /// <summary>Null when the bytes are no image.</summary>
    public static IImage FromStream(Stream stream, ImageFormat format = ImageFormat.Png) =>
        SKBitmap.Decode(stream) is { } bitmap ? new PlatformImage(bitmap) : null;

    /// <summary>Scales down so that the longer side is at most maxWidthOrHeight, keeping the aspect ratio.</summary>
    public IImage Downsize(float maxWidthOrHeight, bool disposeOriginal = false)
    {
        var scale = Math.Min(1f, maxWidthOrHeight / Math.Max(Width, Height));
        var info = new SKImageInfo(Math.Max(1, (int)(Width * scale)), Math.Max(1, (int)(Height * scale)));
        var result = new PlatformImage(_bitmap.Resize(info, new SKSamplingOptions(SKFilterMode.Linear)));
        if (disposeOriginal)
            Dispose();
        return result;
    }

    public void Save(Stream stream, ImageFormat format = ImageFormat.Png, float quality = 1)
    {
        using var data = _bitmap.Encode(format == ImageFormat.Jpeg ? SKEncodedImageFormat.Jpeg : SKEncodedImageFormat.Png, (int)(quality * 100));
        data.SaveTo(stream);
    }

    public void Dispose() => _bitmap.Dispose();

    public IImage Downsize(float maxWidth, float maxHeight, bool disposeOriginal = false) => throw new NotSupportedException();
    public IImage Resize(float width, float height, ResizeMode resizeMode = ResizeMode.Fit, bool disposeOriginal = false) => throw new NotSupportedException();
    public Task SaveAsync(Stream stream, ImageFormat format = ImageFormat.Png, float quality = 1) => throw new NotSupportedException();
    public IImage ToPlatformImage() => this;
    public void Draw(ICanvas canvas, RectF dirtyRect) => throw new NotSupportedException();
}
