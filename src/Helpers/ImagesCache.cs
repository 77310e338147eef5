/*
 * Hands out image sources by name and keeps each one in a static dictionary, so repeated requests
 * for a name get the same instance. A name starting with "PelraNor.Images." loads as an embedded
 * resource from this assembly, and any other name loads as an image file. The named properties all
 * pass plain file names, so each of them takes the file path.
 */
namespace PelraNor.Helpers;

/// <summary>
/// Image sources created once and shared: "PelraNor.Images.*" names are embedded resources, other
/// names are the app's image files.
/// </summary>
public static class ImagesCache
{
    static readonly Dictionary<string, ImageSource> _images = new();

    public static ImageSource GetImageFromResource(string name)
    {
        // On a miss, the source is built once and stored.
        if (!_images.TryGetValue(name, out var image))
        {
            image = name.StartsWith("PelraNor.Images.")
                ? ImageSource.FromResource(name, typeof(ImagesCache).Assembly)
                : ImageSource.FromFile(name);
            // After the first call for a name such as "file.png", later calls return the stored
            // source without creating a new one.
            _images[name] = image;
        }
        return image;
    }

    /// <summary>
    /// Each property read goes through the dictionary, so the first access creates the source.
    /// </summary>
    public static ImageSource PickerArrowImage => GetImageFromResource("pickerarrow.png");
    public static ImageSource PlusForListsImage => GetImageFromResource("plus.png");
    public static ImageSource MinusForListsImage => GetImageFromResource("minus.png");
    public static ImageSource FileImage => GetImageFromResource("file.png");
    public static ImageSource FolderImage => GetImageFromResource("folder.png");
    public static ImageSource ArrowupImage => GetImageFromResource("arrowup.png");
    public static ImageSource JpgImage => GetImageFromResource("jpg.png");
    public static ImageSource PngImage => GetImageFromResource("png.png");
    public static ImageSource Pdf2Image => GetImageFromResource("pdf2.png");
    public static ImageSource RotateClockImage => GetImageFromResource("rotateclock.png");
    public static ImageSource RotateAntiClockImage => GetImageFromResource("rotateanticlock.png");
    public static ImageSource ExpandPictureImage => GetImageFromResource("expandpicture.png");
    public static ImageSource PhoneImage => GetImageFromResource("phone.png");
    public static ImageSource MailImage => GetImageFromResource("mail.png");
}
