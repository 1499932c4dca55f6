// Stand-in for the Furion framework (not served by any registry): MD5 hashing as its callers use it.
using System.Security.Cryptography;
using System.Text;

namespace Furion.DataEncryption;

public static class MD5Encryption
{
    /// <summary>
    /// MD5 of the UTF-8 text as hex: lower case unless <paramref name="uppercase"/>, the middle 16
    /// characters when <paramref name="is16"/>.
    /// </summary>
    public static string Encrypt(string text, bool uppercase = false, bool is16 = false)
    {
        var hex = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text ?? string.Empty)));
        if (is16) hex = hex.Substring(8, 16);
        return uppercase ? hex : hex.ToLowerInvariant();
    }
}
