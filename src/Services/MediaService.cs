/*
 * Static helpers that decode image bytes, change the image and encode it again as JPEG or PNG.
 * ResizeImage works through MAUI's platform image and RotateImage through Android bitmaps. They
 * share no state and can be called in any order.
 */
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Graphics.Platform;

namespace PelraNor.Services;

public class MediaService
{
    public static byte[]? ResizeImage(byte[] imageData, float width, float height, bool isJpeg = true)
    {
        byte[]? resizedImage = null;

        Microsoft.Maui.Graphics.IImage image;
        using (Stream stream = new MemoryStream(imageData))
        {
            image = PlatformImage.FromStream(stream);
        }
        
        // Stays null, and so returns null, when the bytes couldn't be decoded into an image.
        if (image != null)
        {
            // Caps the longer side at width and keeps the proportions, so 4000x3000 with width
            // 1000 gives 1000x750. Passing true disposes the source image.
            using var resImage = image.Downsize(width, true);

            using (var ms = new MemoryStream())
            {
                resImage.Save(ms, isJpeg ? ImageFormat.Jpeg : ImageFormat.Png);
                resizedImage = ms.ToArray();
            }
        }

        return resizedImage;
    }

    public static byte[] RotateImage(byte[] imageData, float angle, bool isJpeg = true)
    {
        Android.Graphics.BitmapFactory.Options myOptions = new Android.Graphics.BitmapFactory.Options();
        // Lets Android purge the decoded pixels under memory pressure.
        myOptions.InPurgeable = true;
        Android.Graphics.Bitmap bitmap = Android.Graphics.BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length, myOptions);

        Android.Graphics.Matrix matrix = new Android.Graphics.Matrix();
        matrix.PostRotate(angle);
        var width = bitmap.Width;
        var height = bitmap.Height;
        // Applies the matrix to the whole source and sizes the result to the rotated bounds, so a
        // 90-degree turn of 400x300 gives 300x400. Passing true smooths the resampling. The source
        // is recycled at once because only the rotated copy is used.
        Android.Graphics.Bitmap result = Android.Graphics.Bitmap.CreateBitmap(bitmap, 0, 0, width, height, matrix, true);
        bitmap.Recycle();

        if (isJpeg)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // Quality 100 is the highest. PNG ignores it because it is lossless. Each branch
                // recycles the result bitmap once its bytes are in the stream.
                result.Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg!, 100, ms);
                result.Recycle();
                return ms.ToArray();
            }
        }
        else
        {
            using (MemoryStream ms = new MemoryStream())
            {
                result.Compress(Android.Graphics.Bitmap.CompressFormat.Png!, 100, ms);
                result.Recycle();
                return ms.ToArray();
            }
        }
    }
}
