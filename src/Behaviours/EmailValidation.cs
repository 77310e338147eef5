/*
 * Trimmed input passes with exactly one @, no whitespace and a dot after it; blank fails.
 */
using System.Text.RegularExpressions;

namespace PelraNor.Behaviours;

public static class EmailValidation
{
    static readonly Regex _email = new(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

    public static bool IsValid(string email) => !string.IsNullOrWhiteSpace(email) && _email.IsMatch(email.Trim());
}
