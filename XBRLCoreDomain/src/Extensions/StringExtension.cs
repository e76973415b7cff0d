/*
 * Derives an int from the first four bytes of a string's UTF-8 SHA-256 digest.
 */
using System.Security.Cryptography;
using System.Text;

namespace XBRLCoreDomain.Extensions;

public static class StringExtension
{
    public static int HashCode(this string s) => BitConverter.ToInt32(SHA256.HashData(Encoding.UTF8.GetBytes(s)));
}
