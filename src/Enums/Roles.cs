/*
 * Two user roles with explicit values: Homeowner is 0 and BoardMember is 1.
 */
namespace PelraNor.Enums
{
    public enum Roles
    {
        Homeowner = 0,
        BoardMember = 1
    }
}
