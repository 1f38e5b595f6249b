using System.Security.Cryptography;
using System.Text;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;

/// <summary>
/// Provides AES-GCM (256-bit) encryption and decryption capabilities using the BouncyCastle library.
/// </summary>
namespace VelraNo.Helpers;
/// <summary>
/// Output layout is nonce (16 bytes), then ciphertext, then tag (16 bytes), all Base64 encoded.
/// Encrypt and Decrypt must use the same NonceBits and TagBits.
/// </summary>
public static class SecureEncryptor
{
    private const int KeyBits = 256;    // AES-256-GCM
    private const int TagBits = 128;    // Authentication tag length (16 bytes)
    private const int NonceBits = 128;  // Nonce/IV length (16 bytes)
    private const int Iterations = 50000; // PBKDF2 iteration count


    // Salt supplied by the data process, with a built-in fallback
    private static readonly byte[] _salt = Encoding.UTF8.GetBytes(ApiClient.DataProcess.GetSaltForSecureEncryptor()
                                                                    ?? "3p/nyfs8eRBA2uCek9SyOw==");

    /// <summary>
    /// Derive a 256-bit encryption key from a seed string using PBKDF2 algorithm
    /// </summary>
    /// <param name="seed">Seed string</param>
    /// <returns>256-bit encryption key</returns>
    public static byte[] DeriveKeyFromSeed(string seed)
    {
        // The same seed and salt always give the same key. Changing the salt, the iteration count
        // or the hash leaves earlier ciphertext undecryptable.
        using var pbkdf2 = new Rfc2898DeriveBytes(
            Encoding.UTF8.GetBytes(seed),
            _salt,
            Iterations,
            HashAlgorithmName.SHA256);

        // 256 / 8 = 32 bytes, the AES-256 key size.
        return pbkdf2.GetBytes(KeyBits / 8);
    }

    /// <summary>
    /// Encrypt plaintext using AES-GCM with provided 256-bit key
    /// </summary>
    /// <param name="plainText">Plaintext to encrypt</param>
    /// <param name="key">Encryption key</param>
    /// <returns>Base64 encoded ciphertext (includes IV+Ciphertext+AuthTag)</returns>
    public static string Encrypt(string plainText, byte[] key)
    {
        // Null or empty input gives an empty string, and Decrypt maps empty back to empty, so this
        // case round-trips without any cipher work.
        if (string.IsNullOrEmpty(plainText))
            return string.Empty;

        byte[] plainBytes = Encoding.UTF8.GetBytes(plainText);

        // Generate random nonce/IV (16 bytes)
        var nonce = new byte[NonceBits / 8];
        var secureRandom = new SecureRandom();
        // Each call draws a fresh random nonce, because GCM must never reuse a nonce under the
        // same key.
        secureRandom.NextBytes(nonce);

        // Initialize AES-GCM cipher
        var cipher = new GcmBlockCipher(new AesEngine());
        var parameters = new AeadParameters(
            new KeyParameter(key),
            TagBits,
            nonce);

        cipher.Init(true, parameters);

        // Perform encryption
        var encryptedBytes = new byte[cipher.GetOutputSize(plainBytes.Length)];
        // In encrypt mode GetOutputSize includes the tag. For example, 5 plaintext bytes need a
        // 21-byte buffer.
        int length = cipher.ProcessBytes(
            plainBytes, 0, plainBytes.Length,
            encryptedBytes, 0);

        // DoFinal writes the authentication tag after the ciphertext.
        cipher.DoFinal(encryptedBytes, length);

        // Combine nonce and ciphertext
        var combined = new byte[nonce.Length + encryptedBytes.Length];
        Buffer.BlockCopy(nonce, 0, combined, 0, nonce.Length);
        Buffer.BlockCopy(encryptedBytes, 0, combined, nonce.Length, encryptedBytes.Length);

        // For example, 5 plaintext bytes become 16 + 5 + 16 = 37 bytes, which encode to 52 Base64
        // characters.
        return Convert.ToBase64String(combined);
    }

    /// <summary>
    /// Decrypt AES-GCM encrypted Base64 string with provided key
    /// </summary>
    /// <param name="encryptedBase64">Base64 encoded ciphertext (IV+Ciphertext+AuthTag)</param>
    /// <param name="key">Encryption key</param>
    /// <returns>Decrypted plaintext string</returns>
    /// <exception cref="CryptographicException">Key invalid or data corrupted</exception>
    public static string Decrypt(string encryptedBase64, byte[] key)
    {
        if (string.IsNullOrEmpty(encryptedBase64))
            return string.Empty;

        // Every failure, including bad Base64 and short input, leaves this method as a
        // CryptographicException.
        try
        {
            // Convert Base64 to bytes
            byte[] combined = Convert.FromBase64String(encryptedBase64);

            // Validate minimum length
            int minLength = NonceBits / 8; // Must contain at least one IV
            // Only the nonce length is checked here. Input shorter than nonce plus tag fails later
            // in DoFinal.
            if (combined.Length < minLength)
                throw new ArgumentException("Invalid ciphertext length");

            // Split IV and ciphertext
            var nonce = new byte[NonceBits / 8];
            Buffer.BlockCopy(combined, 0, nonce, 0, nonce.Length);

            var encryptedData = new byte[combined.Length - nonce.Length];
            Buffer.BlockCopy(combined, nonce.Length, encryptedData, 0, encryptedData.Length);

            // Initialize AES-GCM cipher
            var cipher = new GcmBlockCipher(new AesEngine());
            var parameters = new AeadParameters(
                new KeyParameter(key),
                TagBits,
                nonce);

            cipher.Init(false, parameters);

            // Perform decryption
            var decryptedBytes = new byte[cipher.GetOutputSize(encryptedData.Length)];
            // In decrypt mode GetOutputSize excludes the tag, so the buffer matches the plaintext
            // length.
            int length = cipher.ProcessBytes(encryptedData, 0, encryptedData.Length, decryptedBytes, 0);

            // DoFinal verifies the tag and throws InvalidCipherTextException if the key is wrong
            // or the data was altered.
            cipher.DoFinal(decryptedBytes, length);

            string resultStr = Encoding.UTF8.GetString(decryptedBytes);
            resultStr = resultStr.TrimEnd('\0');
            return resultStr;
        }
        catch (InvalidCipherTextException ex)
        {
            throw new CryptographicException("Decryption failed: Invalid key or corrupted data", ex);
        }
        catch (Exception ex)
        {
            throw new CryptographicException("Decryption failed", ex);
        }
    }
}
