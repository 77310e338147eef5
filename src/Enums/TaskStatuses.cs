/*
 * Two task states; Pending is 0, so it is the default value.
 */
namespace PelraNor.Enums
{
    public enum TaskStatuses
    {
        Pending,
        Completed
    }
}
