namespace PelraNor.Enums;

/// <summary>What a row of the community's contacts and links holds, and so what a tap on it does.</summary>
public enum AssociationInfoTypes
{
    Text,
    Phone,
    ManagerMail,
    Email,
    Link
}
