using System;
using System.Buffers;
using System.Security.Cryptography;
using System.Text;

namespace VelraNo.Helpers
{
    /// <summary>
    /// Provides helper methods for AES-GCM (Authenticated Encryption with Associated Data) operations.
    /// AES-GCM is a mode of operation for block ciphers that provides both confidentiality and integrity.
    /// </summary>
    public static class AesGcmHelper
    {
        /// <summary>
        /// ValidateKeyAndNonce enforces exactly 256/8 = 32 bytes, so 128- and 192-bit keys are
        /// rejected.
        /// </summary>
        public const int KeySizeInBits = 256;      // Recommended key size for AES (128, 192, or 256 bits).
        /// <summary>
        /// The nonce must be exactly 12 bytes and must not repeat under the same key. EncryptString
        /// creates a fresh random one on every call.
        /// </summary>
        public const int NonceSizeInBytes = 12;    // Nonce (IV) size for AES-GCM. 12 bytes is the standard.
        /// <summary>
        /// The same size is passed to the AesGcm constructor and checked on decrypt, so both sides
        /// must agree.
        /// </summary>
        public const int TagSizeInBytes = 16;      // Authentication tag (MAC) size. 16 bytes (128 bits) provides maximal standard protection level.

        /// <summary>
        /// Generates a cryptographically secure random key for AES-256.
        /// </summary>
        /// <returns>A byte array containing the 256-bit key.</returns>
        public static byte[] GenerateKey()
        {
            return RandomNumberGenerator.GetBytes(KeySizeInBits / 8);
        }

        /// <summary>
        /// Generates a cryptographically secure random nonce (Initialization Vector) for AES-GCM.
        /// </summary>
        /// <returns>A byte array containing the nonce.</returns>
        public static byte[] GenerateNonce()
        {
            return RandomNumberGenerator.GetBytes(NonceSizeInBytes);
        }

        /// <summary>
        /// Encrypts plaintext bytes using AES-GCM.
        /// </summary>
        /// <param name="plaintext">The data to encrypt.</param>
        /// <param name="key">The 256-bit encryption key.</param>
        /// <param name="nonce">The 12-byte nonce (IV).</param>
        /// <param name="associatedData">Optional associated data to be authenticated but not encrypted.</param>
        /// <returns>A tuple containing the ciphertext and the authentication tag.</returns>
        public static (byte[] ciphertext, byte[] tag) Encrypt(ReadOnlySpan<byte> plaintext, ReadOnlySpan<byte> key, ReadOnlySpan<byte> nonce, ReadOnlySpan<byte> associatedData = default)
        {
            ValidateKeyAndNonce(key, nonce);

            // GCM output has the same length as the input. The tag is returned separately and is
            // not appended.
            byte[] ciphertext = new byte[plaintext.Length];
            byte[] tag = new byte[TagSizeInBytes];

            // A new AesGcm is created and disposed on every call. No instance is shared between
            // calls.
            using (var aesGcm = new AesGcm(key, TagSizeInBytes))
            {
                aesGcm.Encrypt(nonce, plaintext, ciphertext, tag, associatedData);
            }

            return (ciphertext, tag);
        }

        /// <summary>
        /// Decrypts ciphertext bytes using AES-GCM and verifies the authentication tag.
        /// </summary>
        /// <param name="ciphertext">The data to decrypt.</param>
        /// <param name="key">The 256-bit decryption key.</param>
        /// <param name="nonce">The 12-byte nonce (IV) used during encryption.</param>
        /// <param name="tag">The 16-byte authentication tag.</param>
        /// <param name="associatedData">Optional associated data that was authenticated.</param>
        /// <returns>The decrypted plaintext bytes.</returns>
        /// <exception cref="CryptographicException">Thrown if authentication fails (i.e., data or AAD is tampered with).</exception>
        public static byte[] Decrypt(ReadOnlySpan<byte> ciphertext, ReadOnlySpan<byte> key, ReadOnlySpan<byte> nonce, ReadOnlySpan<byte> tag, ReadOnlySpan<byte> associatedData = default)
        {
            ValidateKeyAndNonce(key, nonce);
            // A wrong-size tag is rejected here with ArgumentException. Authentication failure is
            // reported only as CryptographicException.
            if (tag.Length != TagSizeInBytes)
            {
                throw new ArgumentException($"Tag length must be {TagSizeInBytes * 8} bits.", nameof(tag));
            }

            byte[] plaintext = new byte[ciphertext.Length];

            using (var aesGcm = new AesGcm(key, TagSizeInBytes))
            {
                // This call will throw CryptographicException if authentication fails.
                aesGcm.Decrypt(nonce, ciphertext, tag, plaintext, associatedData);
            }

            return plaintext;
        }

        /// <summary>
        /// Encrypts a UTF8 string using AES-GCM.
        /// </summary>
        /// <param name="plaintext">The string to encrypt.</param>
        /// <param name="key">The 256-bit encryption key.</param>
        /// <returns>A tuple containing the base64 encoded ciphertext, tag and nonce.</returns>
        public static (string ciphertextBase64, string tagBase64, string nonceBase64) EncryptString(string plaintext, ReadOnlySpan<byte> key)
        {
            // Empty text is rejected as well, and also reported as ArgumentNullException. An empty
            // string can never be encrypted through this method.
            if (string.IsNullOrEmpty(plaintext))
            {
                throw new ArgumentNullException(nameof(plaintext));
            }

            byte[] plaintextBytes = Encoding.UTF8.GetBytes(plaintext);
            // The nonce is random and returned with the ciphertext. The caller must keep all three
            // values to decrypt.
            byte[] nonce = GenerateNonce();
            var (ciphertext, tag) = Encrypt(plaintextBytes, key, nonce);

            return (Convert.ToBase64String(ciphertext), Convert.ToBase64String(tag), Convert.ToBase64String(nonce));
        }

        /// <summary>
        /// Decrypts a base64 encoded ciphertext string using AES-GCM.
        /// </summary>
        /// <param name="ciphertextBase64">The base64 encoded ciphertext string.</param>
        /// <param name="tagBase64">The base64 encoded tag.</param>
        /// <param name="nonceBase64">The base64 encoded nonce.</param>
        /// <param name="key">The 256-bit decryption key.</param>
        /// <returns>The decrypted UTF8 string.</returns>
        public static string DecryptString(string ciphertextBase64, string tagBase64, string nonceBase64, ReadOnlySpan<byte> key)
        {
            // Decoding stops at the first failure. Empty strings count as invalid, which matches
            // EncryptString never producing empty ciphertext.
            if (!TryDecodeBase64(ciphertextBase64, out byte[] ciphertext) ||
                !TryDecodeBase64(tagBase64, out byte[] tag) ||
                !TryDecodeBase64(nonceBase64, out byte[] nonce))
            {
                throw new FormatException("One or more base64 parameters are invalid.");
            }

            // No associated data here. A wrong key or altered input throws CryptographicException.
            byte[] plaintextBytes = Decrypt(ciphertext, key, nonce, tag);
            return Encoding.UTF8.GetString(plaintextBytes);
        }

        /// <summary>
        /// High-performance overload that returns rented IMemoryOwner instances to eliminate intermediate byte[] heap allocation.
        /// </summary>
        /// <param name="plaintext">Data to encrypt.</param>
        /// <param name="key">The 256-bit encryption key.</param>
        /// <param name="nonce">The 12-byte nonce (IV).</param>
        /// <param name="ciphertextOwner">Output rented memory owner for ciphertext.</param>
        /// <param name="tagOwner">Output rented memory owner for tag.</param>
        /// <param name="associatedData">Optional associated data.</param>
        public static void EncryptToPools(ReadOnlySpan<byte> plaintext, ReadOnlySpan<byte> key, ReadOnlySpan<byte> nonce, out IMemoryOwner<byte> ciphertextOwner, out IMemoryOwner<byte> tagOwner, ReadOnlySpan<byte> associatedData = default)
        {
            ValidateKeyAndNonce(key, nonce);

            // Rent may return a larger buffer than requested. On success the caller owns both
            // owners, must dispose them, and must slice to plaintext.Length and 16 bytes.
            ciphertextOwner = MemoryPool<byte>.Shared.Rent(plaintext.Length);
            tagOwner = MemoryPool<byte>.Shared.Rent(TagSizeInBytes);

            try
            {
                using (var aesGcm = new AesGcm(key, TagSizeInBytes))
                {
                    aesGcm.Encrypt(nonce, plaintext, ciphertextOwner.Memory.Span.Slice(0, plaintext.Length), tagOwner.Memory.Span.Slice(0, TagSizeInBytes), associatedData);
                }
            }
            catch
            {
                // The buffers go back to the pool before the rethrow. After an exception the out
                // values are already disposed and must not be used.
                ciphertextOwner.Dispose();
                tagOwner.Dispose();
                throw;
            }
        }

        #region Helper Methods

        private static void ValidateKeyAndNonce(ReadOnlySpan<byte> key, ReadOnlySpan<byte> nonce)
        {
            // 256 bits / 8 = 32 bytes.
            if (key.Length != (KeySizeInBits / 8))
            {
                throw new ArgumentException($"Key length must be {KeySizeInBits} bits.", nameof(key));
            }
            if (nonce.Length != NonceSizeInBytes)
            {
                throw new ArgumentException($"Nonce length must be {NonceSizeInBytes * 8} bits.", nameof(nonce));
            }
        }

        private static bool TryDecodeBase64(string base64Value, out byte[] result)
        {
            // Null or empty returns false without throwing.
            if (string.IsNullOrEmpty(base64Value))
            {
                result = Array.Empty<byte>();
                return false;
            }
            try
            {
                result = Convert.FromBase64String(base64Value);
                return true;
            }
            catch
            {
                result = Array.Empty<byte>();
                return false;
            }
        }

        #endregion
    }
}
