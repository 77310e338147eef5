/*
 * Lists four kinds of file-list entry, valued 0 to 3 in declaration order.
 */
namespace PelraNor.Enums
{
    public enum FileTypes
    {
        File,
        Folder,
        MoveUp,
        Internal
    }
}
