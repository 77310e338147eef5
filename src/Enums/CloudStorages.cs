/*
 * Names two cloud storage services: Dropbox is 0 and GoogleDrive is 1.
 */
namespace PelraNor.Enums
{
    public enum CloudStorages
    {
        Dropbox,
        GoogleDrive
    }
}
