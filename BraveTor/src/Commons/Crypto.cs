using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace BraveTor.Commons
{
    public class Crypto
    {
        /// <summary>
        /// SHA-256 of the file as lower-case hex, the form the launcher computes and the update
        /// manifest carries.
        /// </summary>
        public string GetFileSHA256(string filePath)
        {
            using FileStream fs = File.OpenRead(filePath);
            return Convert.ToHexStringLower(SHA256.HashData(fs));
        }

        /// <summary>
        /// Checks a base64 RSA signature (SHA-256, PKCS#1 v1.5) over the bytes exactly as
        /// received. The key is a base64 SubjectPublicKeyInfo. A signature or key that cannot be
        /// read fails the check.
        /// </summary>
        public bool VerifyRsaSignature(byte[] data, string signatureText, string publicKeyBase64)
        {
            try
            {
                using RSA rsa = RSA.Create();
                rsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(publicKeyBase64), out _);
                byte[] signature = Convert.FromBase64String(signatureText.Trim());
                return rsa.VerifyData(data, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            }
            catch (FormatException)
            {
                return false;
            }
            catch (CryptographicException)
            {
                return false;
            }
        }

        /// <summary>
        /// SHA-256 of the UTF-8 text as lower-case hex; this is what ds_user.login_pw holds.
        /// </summary>
        public string Algorithm_SHA256_Encypt(string text)
        {
            return Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(text)));
        }

        /// <summary>
        /// AES-CBC with PKCS7 padding. Returns null when the data does not decrypt, so callers
        /// leave their fields at zero.
        /// </summary>
        public byte[] Algorithm_AES_CBC_Decrypt(byte[] data, byte[] key, byte[] iv)
        {
            try
            {
                using Aes aes = Aes.Create();
                aes.Key = key;
                return aes.DecryptCbc(data, iv, PaddingMode.PKCS7);
            }
            catch (CryptographicException)
            {
                return null;
            }
        }

        /// <summary>
        /// DPAPI for the current Windows user, as base64 text for the settings JSON. An empty
        /// token stays empty.
        /// </summary>
        public static string Protect(string text)
        {
            if (string.IsNullOrEmpty(text)) return "";
            byte[] protectedBytes = ProtectedData.Protect(Encoding.UTF8.GetBytes(text), null, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(protectedBytes);
        }

        public static string Unprotect(string protectedText)
        {
            if (string.IsNullOrEmpty(protectedText)) return "";
            byte[] bytes = ProtectedData.Unprotect(Convert.FromBase64String(protectedText), null, DataProtectionScope.CurrentUser);
            return Encoding.UTF8.GetString(bytes);
        }
    }
}
