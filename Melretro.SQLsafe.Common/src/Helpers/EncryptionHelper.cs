/*
 * Turns text into Base64 ciphertext and back with one TripleDES transform used in both directions,
 * so QuickDecrypt reverses QuickEncrypt; null or empty input is returned unchanged by each.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Melretro.SQLsafe.Common.Helpers
{
    /// <summary>
    /// Light obfuscation of stored passwords: TripleDES (ECB) over the UTF-16 text, Base64 encoded,
    /// with the same key and format as the core services' EncryptionHelper.
    /// DO NOT USE ON SENSITIVE INFORMATION.
    /// </summary>
    internal static class EncryptionHelper
    {
        private const string constKey = "KEY_PLACEHOLDER";

        internal static string QuickEncrypt(string plaintext)
        {
            if (string.IsNullOrEmpty(plaintext))
                return plaintext;
            try
            {
                return Convert.ToBase64String(Transform(Encoding.Unicode.GetBytes(plaintext), true));
            }
            catch (Exception ex)
            {
                ExceptionLogger.Log("QuickEncrypt", ex);
                // The error is logged, then rethrown with its original stack trace.
                throw;
            }
        }

        internal static string QuickDecrypt(string encryptedText)
        {
            if (string.IsNullOrEmpty(encryptedText))
                return encryptedText;
            // Unlike QuickEncrypt, nothing is caught here, so text that is not valid Base64 throws
            // FormatException to the caller.
            return Encoding.Unicode.GetString(Transform(Convert.FromBase64String(encryptedText), false));
        }

        private static byte[] Transform(byte[] bytes, bool encrypt)
        {
            using (TripleDES algorithm = TripleDES.Create())
            {
                algorithm.Mode = CipherMode.ECB;
                // The key is padded with spaces to 24 characters, and ASCII gives one byte per
                // character, so TripleDES gets a 24-byte key.
                algorithm.Key = Encoding.ASCII.GetBytes(constKey.PadRight(24, ' '));
                using (ICryptoTransform transform = encrypt ? algorithm.CreateEncryptor() : algorithm.CreateDecryptor())
                {
                    // TransformFinalBlock adds the default PKCS7 padding when encrypting and
                    // strips it when decrypting.
                    return transform.TransformFinalBlock(bytes, 0, bytes.Length);
                }
            }
        }
    }
}
