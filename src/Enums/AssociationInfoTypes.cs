/*
 * Lists five kinds of association info entry, valued 0 to 4 in declaration order.
 */
namespace PelraNor.Enums
{
    public enum AssociationInfoTypes
    {
        Text,
        Phone,
        ManagerMail,
        Email,
        Link
    }
}
