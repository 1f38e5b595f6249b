using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace VelraNo.Utils
{
    /// <summary>
    /// Decrypts what the account server encrypts for this client with the client key pair
    /// (<c>AppSettings.PublicKey/PrivateKey</c>): the text is split into RSA blocks, each block is
    /// RSA-OAEP encrypted and base64 encoded, and the blocks are joined with a separator.
    /// The private key is PEM, or base64 DER (PKCS#8 or PKCS#1).
    /// Without a usable private key nothing decrypts: <see cref="Decrypt"/> returns an empty string.
    /// </summary>
    public sealed class RSACryptor : IDisposable
    {
        private readonly RSA? _privateRsa;

        /// <param name="publicKey">the client public key (what the server encrypts with); decryption needs only the private key</param>
        /// <param name="privateKey">the client private key</param>
        public RSACryptor(string publicKey, string privateKey)
        {
            _privateRsa = ImportPrivateKey(privateKey);
        }

        /// <summary>
        /// Decrypts the blocks of <paramref name="cipherText"/> separated by <paramref name="separate"/>.
        /// Returns an empty string when there is no private key or any block fails to decrypt.
        /// </summary>
        public string Decrypt(string cipherText, char separate)
        {
            if (_privateRsa == null || string.IsNullOrEmpty(cipherText))
            {
                DebugLog.Log("RSA decrypt skipped: " + (_privateRsa == null ? "no private key" : "empty input"), "RSACryptor.Decrypt");
                return string.Empty;
            }

            try
            {
                var plain = new List<byte>();
                foreach (string block in cipherText.Split(separate, StringSplitOptions.RemoveEmptyEntries))
                {
                    plain.AddRange(_privateRsa.Decrypt(FromBase64(block), RSAEncryptionPadding.OaepSHA1));
                }
                return Encoding.UTF8.GetString(plain.ToArray());
            }
            catch (Exception ex) when (ex is CryptographicException or FormatException)
            {
                DebugLog.Log("RSA decrypt failed: " + ex.GetType().Name, "RSACryptor.Decrypt");
                return string.Empty;
            }
        }

        private static byte[] FromBase64(string block)
        {
            // the protocol URL carries URL-safe base64
            string s = block.Trim().Replace('-', '+').Replace('_', '/');
            switch (s.Length % 4)
            {
                case 2: s += "=="; break;
                case 3: s += "="; break;
            }
            return Convert.FromBase64String(s);
        }

        private static RSA? ImportPrivateKey(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                return null;
            }

            var rsa = RSA.Create();
            try
            {
                if (key.Contains("-----BEGIN", StringComparison.Ordinal))
                {
                    rsa.ImportFromPem(key);
                }
                else
                {
                    byte[] der = Convert.FromBase64String(key.Trim());
                    try { rsa.ImportPkcs8PrivateKey(der, out _); }
                    catch (CryptographicException) { rsa.ImportRSAPrivateKey(der, out _); }
                }
                return rsa;
            }
            catch (Exception ex) when (ex is CryptographicException or FormatException or ArgumentException)
            {
                DebugLog.Log("RSA key import failed: " + ex.GetType().Name, "RSACryptor.ImportKey");
                rsa.Dispose();
                return null;
            }
        }

        public void Dispose()
        {
            _privateRsa?.Dispose();
        }
    }
}
