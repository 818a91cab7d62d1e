/*
 * Computes uppercase hex SHA-1 digests of strings, byte arrays or file contents, and compares a
 * file's digest with an expected one. FileHelper uses the file form to check downloads.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Britetec.Utilities
{
    public static class Cipher
    {
        public static bool TestHash(string hash, string fileName)
        {
            var fileHash = GenerateSha1ForFile(fileName);
            return fileHash.Equals(hash);
        }

        public static string GenerateSha1ForFile(string fileName)
        {
            try
            {
                var data = System.IO.File.ReadAllBytes(fileName);
                return GenerateSha1(data);
            }
            catch (Exception)
            {
                // Any read failure returns an empty string instead of throwing, so callers see a
                // mismatch against a real digest.
                return string.Empty;
            }
        }

        public static string ToHex(byte[] data)
        {
            var result = BitConverter.ToString(data);
            // BitConverter gives pairs such as 0A-FF, and removing the dashes leaves 0AFF.
            return result.Replace("-", string.Empty);
        }

        public static string GenerateSha1(string text)
        {
            var data = Encoding.UTF8.GetBytes(text);
            return GenerateSha1(data);
        }

        public static string GenerateSha1(byte[] data)
        {
            HashAlgorithm sha1 = new SHA1Managed();

            data = sha1.ComputeHash(data);
            return ToHex(data);
        }

        public static string FirstN(string s, int n)
        {
            if (string.IsNullOrEmpty(s)) return "";
            // Strings shorter than n come back whole; for example, FirstN("abc", 5) is "abc".
            return s.Length < n ? s : s.Substring(0, n);
        }
    }
}
