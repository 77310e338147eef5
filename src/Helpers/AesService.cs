using System.Security.Cryptography;
using System.Text;
using PelraNor.Data;

namespace PelraNor.Helpers;

/// <summary>
/// Encrypts text with AES-256 (CBC, PKCS7) under Constants.AesKey: a random IV, then the cipher
/// text, as URL-safe Base64.
/// </summary>
public static class AesService
{
    public static string EncryptString(string plainText)
    {
        using var aes = Aes.Create();
        aes.Key = Encoding.UTF8.GetBytes(Constants.AesKey);
        var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText), aes.IV);
        return Convert.ToBase64String(aes.IV.Concat(cipher).ToArray()).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }
}
