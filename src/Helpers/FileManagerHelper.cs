namespace PelraNor.Helpers;

/// <summary>
/// Opens downloaded documents: the bytes are written to the app's cache folder and the file is
/// handed to the app the device chooses for it.
/// </summary>
public static class FileManagerHelper
{
    public static async Task SaveAndOpen(string fileName, byte[] data)
    {
        var path = Path.Combine(FileSystem.CacheDirectory, fileName);
        await File.WriteAllBytesAsync(path, data);
        await Launcher.OpenAsync(new OpenFileRequest(fileName, new ReadOnlyFile(path)));
    }
}
