using System;
using System.Security.Cryptography;
using System.Text;
using PluginCommon;

namespace Melretro.CoreServices.Services.Security
{
    /// <summary>
    /// Encrypts what the dashboard hands to one product (GetPrincipal) with a key that product can
    /// derive itself: AES-256 (CBC, PKCS7) keyed by the SHA-256 of the key text, with a fresh IV per
    /// call; the UTF-8 data, cipher text and IV travel as base64 in an EncryptedData.
    /// </summary>
    internal static class EncryptionDecryptionHelper
    {
        internal static EncryptedData EncryptData(string data, string key)
        {
            using (var sha = SHA256.Create())
            using (var aes = Aes.Create())
            {
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
                aes.GenerateIV();
                using (var encryptor = aes.CreateEncryptor())
                {
                    var bytes = Encoding.UTF8.GetBytes(data);
                    var cipher = encryptor.TransformFinalBlock(bytes, 0, bytes.Length);
                    return new EncryptedData(Convert.ToBase64String(cipher), Convert.ToBase64String(aes.IV));
                }
            }
        }
    }
}
