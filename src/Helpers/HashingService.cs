using System.Security.Cryptography;
using System.Text;

namespace PelraNor.Helpers;

/// <summary>
/// Signs text for the servers that check it: SHA-256 of the UTF-8 text, as lower-case hex.
/// </summary>
public static class HashingService
{
    public static string GetHash(string text)
    {
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
    }
}
