using System;
using System.Security.Cryptography;
using System.Text;
using Melretro.CoreServices.Common;

namespace Melretro.CoreServices.Helpers
{
    internal static class EncryptionHelper
    {
 
        #region Private Constants

        private const string constKey = "KEY_PLACEHOLDER";
        private const string constKeyV2 = "KEY_PLACEHOLDER_V2";

        #endregion

        #region Internal Methods

        /// <summary>
        /// This is to avoid over-strong encryption that would cause problems while transmitting data over network.
        /// DO NOT USE ON SENSITIVE INFORMATION.
        /// </summary>
        /// <param name="plaintext">The plain text to encrypt</param>
        internal static string QuickEncrypt(string plaintext)
        {
            if (string.IsNullOrEmpty(plaintext))
                return plaintext;

            string encryptedText;
            try
            {
                using (TripleDES algorithm = TripleDES.Create())
                {
                    try
                    {
                        algorithm.Mode = CipherMode.ECB;
                        algorithm.Key = GenerateKey(algorithm);
                        using (ICryptoTransform encryptor = algorithm.CreateEncryptor())
                        {
                            byte[] bytes = System.Text.Encoding.Unicode.GetBytes(plaintext);
                            bytes = encryptor.TransformFinalBlock(bytes, 0, bytes.Length);
                            encryptedText = Convert.ToBase64String(bytes);
                        }
                    }
                    finally
                    {
                        algorithm.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.Log("QuickEncrypt", ex);
                throw;
            }
            return encryptedText;
        }

        /// <summary>
        /// This is to avoid over-strong encryption that would cause problems while transmitting data over network.
        /// DO NOT USE ON SENSITIVE INFORMATION.
        /// </summary>
        /// <param name="encryptedText">The encrypted text to decrypt</param>
        internal static string QuickDecrypt(string encryptedText)
        {
            if (string.IsNullOrEmpty(encryptedText))
                return encryptedText;

            string plainText;
            using (TripleDES algorithm = TripleDES.Create())
            {
                try
                {
                    algorithm.Mode = CipherMode.ECB;
                    algorithm.Key = GenerateKey(algorithm);
                    using (ICryptoTransform decryptor = algorithm.CreateDecryptor())
                    {
                        byte[] bytes = Convert.FromBase64String(encryptedText);
                        bytes = decryptor.TransformFinalBlock(bytes, 0, bytes.Length);
                        plainText = System.Text.Encoding.Unicode.GetString(bytes);
                    }
                }
                finally
                {
                    algorithm.Clear();
                }

            }
            return plainText;
        }

        /// <summary>
        /// This is to avoid over-strong encryption that would cause problems while transmitting data over network.
        /// DO NOT USE ON SENSITIVE INFORMATION.
        /// </summary>
        /// <param name="plaintext">The plain text to encrypt</param>
        internal static string QuickEncryptV2(string plaintext)
        {
            if (string.IsNullOrEmpty(plaintext))
                return plaintext;

            string encryptedText;
            try
            {
                using (TripleDES algorithm = TripleDES.Create())
                {
                    try
                    {
                        algorithm.Mode = CipherMode.ECB;
                        algorithm.Key = GenerateKeyV2(algorithm);
                        using (ICryptoTransform encryptor = algorithm.CreateEncryptor())
                        {
                            byte[] bytes = System.Text.Encoding.Unicode.GetBytes(plaintext);
                            bytes = encryptor.TransformFinalBlock(bytes, 0, bytes.Length);
                            encryptedText = Convert.ToBase64String(bytes);
                        }
                    }
                    finally
                    {
                        algorithm.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.Log("QuickEncrypt", ex);
                throw;
            }
            return encryptedText;
        }

        /// <summary>
        /// This is to avoid over-strong encryption that would cause problems while transmitting data over network.
        /// DO NOT USE ON SENSITIVE INFORMATION.
        /// </summary>
        /// <param name="encryptedText">The encrypted text to decrypt</param>
        internal static string QuickDecryptV2(string encryptedText)
        {
            if (string.IsNullOrEmpty(encryptedText))
                return encryptedText;

            string plainText;
            using (TripleDES algorithm = TripleDES.Create())
            {
                try
                {
                    algorithm.Mode = CipherMode.ECB;
                    algorithm.Key = GenerateKeyV2(algorithm);
                    using (ICryptoTransform decryptor = algorithm.CreateDecryptor())
                    {
                        byte[] bytes = Convert.FromBase64String(encryptedText);
                        bytes = decryptor.TransformFinalBlock(bytes, 0, bytes.Length);
                        plainText = System.Text.Encoding.Unicode.GetString(bytes);
                    }
                }
                finally
                {
                    algorithm.Clear();
                }

            }
            return plainText;
        }
        #endregion

        #region Private Methods
        private static byte[] GenerateKey(SymmetricAlgorithm algorithm)
        {
            var key = constKey.PadRight(24, ' ');
            return Encoding.ASCII.GetBytes(key);
        }

        private static byte[] GenerateKeyV2(SymmetricAlgorithm algorithm)
        {
            var key = constKeyV2.PadRight(24, ' ');
            return Encoding.ASCII.GetBytes(key);
        }
        #endregion
    }
}
