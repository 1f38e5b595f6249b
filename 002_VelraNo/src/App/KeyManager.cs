using System;
using System.IO;
using System.Xml.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text; // Required for Encoding
using System.Security.Cryptography; // Required for AesGcm exceptions
using VelraNo.Helpers;
using VelraNo.Exceptions;
using VelraNo.Utils;
using System.Collections.Generic;

namespace VelraNo.KeyManager
{
    /// <summary>
    /// Manages RSA key caching and loading.
    /// </summary>
    public static class KeyManager
    {
        /// <summary>
        /// Read once when the type initializes. Both the deployment encryption and the file-part
        /// decryption derive their key from this seed, so the key files only decrypt with the same
        /// seed they were written with.
        /// </summary>
        private static readonly string BuildTimeSeed = ApiClient.DataProcess.GetBuildTimeSeedForSecureEncryptor();

        // Database Setting Keys for Cached Private and Public Keys
        private const string DB_CACHE_KEY_PUBLIC_KEY = "key01";
        /// <summary>
        /// Settings names for the re-encrypted keys. If these change, existing cache entries are no
        /// longer found, and GetKeys then rebuilds the cache from the files.
        /// </summary>
        private const string DB_CACHE_KEY_PRIVATE_KEY = "key02";

        /// <summary>
        /// Initializes keys by ensuring they are loaded from encrypted files
        /// and cached in the database. This should be called once at application startup.
        /// </summary>
        public static void InitializeKeys()
        {
            DebugLog.Log("KeyManager.InitializeKeys called, ensuring key cache...", nameof(InitializeKeys), nameof(KeyManager));
            // This always rebuilds the cache from the files and overwrites any existing entries.
            // It never reads the cache first.
            StoreKeysIntoEncryptedCollection();
            DebugLog.Log("KeyManager.InitializeKeys completed. Key cache is ready.", nameof(InitializeKeys), nameof(KeyManager));
        }

        /// <summary>
        /// Securely retrieves the public and private keys.
        /// Prioritizes reading from the encrypted database cache. If that fails,
        /// it falls back to reading from obfuscated files and then creates a new encrypted cache.
        /// This version uses no in-memory cache for the raw keys for maximum security.
        /// </summary>
        public static (string publicKey, string privateKey) GetKeys()
        {
            // Only a KeyDecryptionException leads to the rebuild from files. Any other exception
            // type goes straight to the caller.
            try
            {
                // Always try to get keys from the encrypted database cache first.
                return LoadKeysFromEncryptedCache();
            }
            catch (KeyDecryptionException ex)
            {
                DebugLog.Log($"Failed to load keys from database cache: {ex.Message}", nameof(GetKeys), nameof(KeyManager));
                // If DB cache fails (e.g., DB unavailable, data corruption, decryption error),
                // fallback to loading from obfuscated files.
                try
                {
                    // The second load uses the same file-derived key as the first. Any failure in
                    // the rebuild or the reload is reported as one critical
                    // KeyDecryptionException.
                    StoreKeysIntoEncryptedCollection(); // Re-try populating cache from files
                    DebugLog.Log("Successfully loaded keys from files and re-populated database cache after DB failure.", nameof(GetKeys), nameof(KeyManager));
                    return LoadKeysFromEncryptedCache(); // Try to read from cache again
                }
                catch (Exception fallbackEx)
                {
                    // If even file fallback fails, it's a critical error.
                    throw new KeyDecryptionException("Critical: Failed to retrieve RSA keys from both database cache and obfuscated files.", fallbackEx);
                }
            }
        }

        /// <summary>
        /// Derives the runtime AES key from the contents of the key file and the conf file.
        /// </summary>
        /// <returns>A 32-byte AES key derived from the key file and conf file content.</returns>
        private static byte[] GetRuntimeDerivedAesKeyFromConfigFile()
        {
            // The key comes from the full raw text of both files, so any edit, even whitespace,
            // gives a different key. The cache written under the old key then fails to decrypt and
            // is rebuilt by GetKeys.
            try
            {
                string baseDirectory = AppContext.BaseDirectory;
                // Paths are resolved against the application base directory, not the current
                // working directory.
                string keyFilePath = Path.Combine(baseDirectory, CheckFiles.KeyItem());
                string confFilePath = Path.Combine(baseDirectory, CheckFiles.ConfItem());

                // Read the key file and conf file contents as a whole
                string keyFileContent = File.ReadAllText(keyFilePath);
                // The '|' keeps the split point in the seed, so key "ab" with conf "c" does not
                // produce the same seed as key "a" with conf "bc".
                string confFileContent = File.ReadAllText(confFilePath);
                
                // Use the entire content of both files as the derivation seed
                return SecureEncryptor.DeriveKeyFromSeed(keyFileContent + "|" + confFileContent);
            }
            catch (Exception ex)
            {
                // Wrap underlying exceptions for clearer error context
                throw new KeyGenerationException("Failed to generate runtime-derived AES key from config file.", ex);
            }
        }

        /// <summary>
        /// Reads encrypted RSA key parts from local files and stores them re-encrypted in the settings database.
        /// </summary>
        private static void StoreKeysIntoEncryptedCollection()
        {
            try
            {
                // 1. Resolve the key, conf and data file paths
                string baseDirectory = AppContext.BaseDirectory;
                string keyFilePath = Path.Combine(baseDirectory, CheckFiles.KeyItem());
                string confFilePath = Path.Combine(baseDirectory, CheckFiles.ConfItem());
                string dataFilePath = Path.Combine(baseDirectory, CheckFiles.DataItem());

                // A new key pair is created only when all three files are missing. If any one file
                // exists, the missing ones are reported instead, so existing parts never get mixed
                // with a new pair.
                if (!File.Exists(keyFilePath) && !File.Exists(confFilePath) && !File.Exists(dataFilePath)) CreateKeyFiles(keyFilePath, confFilePath, dataFilePath);
                if (!File.Exists(keyFilePath)) throw new FileNotFoundException("A required key file was not found.", CheckFiles.KeyItem());
                if (!File.Exists(confFilePath)) throw new FileNotFoundException("A required key file was not found.", CheckFiles.ConfItem());
                if (!File.Exists(dataFilePath)) throw new FileNotFoundException("A required key file was not found.", CheckFiles.DataItem());

                // 2. Read and Parse Content
                string keyFileContent = File.ReadAllText(keyFilePath);
                // The conf file is parsed as XML here and read again as raw text for key
                // derivation. Reformatting it keeps the parts but changes the runtime key.
                XDocument obfuscatedKeysDoc = XDocument.Load(confFilePath);
                string dataFileContent = File.ReadAllText(dataFilePath);
                
                // Use the common method to generate the AES key
                byte[] runtimeDerivedAesKey = GetRuntimeDerivedAesKeyFromConfigFile();

                // 3. Extract Private Key Parts
                XElement root = obfuscatedKeysDoc.Root ?? throw new InvalidDataException("Configuration root element is null.");
                // The key file must be JSON. Its "k1" string is the middle part of the private
                // ciphertext.
                JsonNode keyFileJson = JsonNode.Parse(keyFileContent) ?? throw new FormatException($"Failed to parse as JSON Object: {CheckFiles.KeyItem()}");
                // The order head x1, body k1, tail y2 must match the three-way split in
                // GenerateEncryptedKeyFilesContent. A missing element concatenates as empty
                // instead of throwing.
                string privateNonceBase64 = root.Element("x1")?.Value + keyFileJson["k1"]?.GetValue<string>() + root.Element("y2")?.Value;

                // 4. Extract Public Key Parts
                string[] dataParts = dataFileContent.Split('?');
                // The data file has the form "<guid>?<public tail>". Only the text after the first
                // '?' is used.
                if (dataParts.Length < 2) throw new FormatException($"Invalid ciphertext generation into '{CheckFiles.DataItem()}'.");
                // Public head from conf plus tail from the data file, in the same order as the
                // two-way split.
                string publicNonceBase64 = root.Element("c1")?.Value + dataParts[1];

                // This only catches a result that is entirely empty. A string with some parts
                // missing passes this check.
                if (string.IsNullOrEmpty(privateNonceBase64) || string.IsNullOrEmpty(publicNonceBase64))
                {
                    throw new InvalidDataException("One or more parts of the obfuscated keys are missing or empty.");
                }

                // 5. Decrypt the obfuscated keys using a fixed key from BuildTimeSeed
                byte[] decryptionKey = SecureEncryptor.DeriveKeyFromSeed(BuildTimeSeed);
                // Both keys are decrypted before anything is written, so a failure here leaves the
                // existing cache entries unchanged.
                string publicKey = SecureEncryptor.Decrypt(publicNonceBase64, decryptionKey);
                string privateKey = SecureEncryptor.Decrypt(privateNonceBase64, decryptionKey);

                // 6. Re-encrypt with the AES key derived from the key and config files
                string reEncryptedPublicKey = SecureEncryptor.Encrypt(publicKey, runtimeDerivedAesKey);
                // Re-encrypting with the file-derived key ties the cache to the current contents
                // of the key and conf files.
                string reEncryptedPrivateKey = SecureEncryptor.Encrypt(privateKey, runtimeDerivedAesKey);

                // 7. Store the newly encrypted keys in the database with new keys
                DatabaseHelper.UpsertSetting(DB_CACHE_KEY_PUBLIC_KEY, reEncryptedPublicKey);
                DatabaseHelper.UpsertSetting(DB_CACHE_KEY_PRIVATE_KEY, reEncryptedPrivateKey);
            }
            catch (Exception ex)
            {
                // Log exception and wrap a more specific one.
                DebugLog.Log($"KeyManager.StoreKeysIntoEncryptedCollection - {ex.ToString()}", nameof(StoreKeysIntoEncryptedCollection), nameof(KeyManager));
                // The first matching type decides the message. A KeyGenerationException from key
                // derivation gets the generic text.
                string userMessage = "An unexpected error occurred while preparing the database key cache.";
                if (ex is FileNotFoundException) userMessage = "Could not access a key file or configuration file. Please ensure the all files are valid.";
                else if (ex is System.Xml.XmlException || ex is JsonException || ex is FormatException) userMessage = "Could not parse the key configuration. The file may be corrupted or in an invalid format.";
                else if (ex is InvalidDataException) userMessage = "The configuration data is invalid. A setting might be missing or empty.";
                else if (ex is KeyNotFoundException) userMessage = "A required attribute (like 'File Key') was not found in the XML config file.";
                
                // The original exception stays as the inner exception. GetKeys wraps it again as a
                // critical failure.
                throw new KeyGenerationException(userMessage, ex);
            }
        }

        /// <summary>
        /// A fresh install that has no key files gets its own client key pair, written as the deployment would write it.
        /// </summary>
        private static void CreateKeyFiles(string keyFilePath, string confFilePath, string dataFilePath)
        {
            DebugLog.Log("No key files found, creating a client key pair.", nameof(CreateKeyFiles), nameof(KeyManager));
            // The keys are exported as PEM text (SubjectPublicKeyInfo and PKCS#8), and that text
            // is what gets encrypted and cached.
            using var rsa = RSA.Create(2048);
            var (keyFileContent, confItemContent, dataContent) = GenerateEncryptedKeyFilesContent(rsa.ExportSubjectPublicKeyInfoPem(), rsa.ExportPkcs8PrivateKeyPem());
            // Written one file at a time. If this stops partway, later runs see some files present
            // and report the missing ones instead of creating new ones.
            File.WriteAllText(keyFilePath, keyFileContent);
            File.WriteAllText(confFilePath, confItemContent);
            File.WriteAllText(dataFilePath, dataContent);
        }

        /// <summary>
        /// Loads keys from the encrypted database cache.
        /// </summary>
        private static (string publicKey, string privateKey) LoadKeysFromEncryptedCache()
        {
            // A missing setting and a null Value both count as an absent cache entry.
            string? encryptedPublicKey = DatabaseHelper.GetSettingItemByName(DB_CACHE_KEY_PUBLIC_KEY)?.Value;
            string? encryptedPrivateKey = DatabaseHelper.GetSettingItemByName(DB_CACHE_KEY_PRIVATE_KEY)?.Value;

            if (string.IsNullOrEmpty(encryptedPublicKey) || string.IsNullOrEmpty(encryptedPrivateKey))
            {
                // Raised as KeyDecryptionException so that GetKeys falls back to rebuilding from
                // the files.
                throw new KeyDecryptionException("Encrypted keys are not available in the database cache.", new InvalidOperationException());
            }

            try
            {
                // Use the common method to get the AES key
                byte[] runtimeDerivedAesKey = GetRuntimeDerivedAesKeyFromConfigFile();

                string publicKey = SecureEncryptor.Decrypt(encryptedPublicKey, runtimeDerivedAesKey);
                string privateKey = SecureEncryptor.Decrypt(encryptedPrivateKey, runtimeDerivedAesKey);

                return (publicKey, privateKey);
            }
            catch (CryptographicException ex)
            {
                // This happens if tampered ciphertext produces a wrong key and AuthTag validation fails.
                throw new KeyDecryptionException("Authentication of encrypted user key failed. The database cache might be compromised.", ex);
            }
            catch (Exception ex)
            {
                // This also covers a KeyGenerationException from key derivation, so missing or
                // unreadable files still reach the fallback in GetKeys.
                throw new KeyDecryptionException("Failed to decrypt keys from database cache.", ex);
            }
        }

        /// <summary>
        /// Generates content for the key files needed for deployment.
        /// This allows building the application with a deployment-specific RSA key pair.
        /// </summary>
        /// <param name="publicKey">The RSA public key string to embed.</param>
        /// <param name="privateKey">The RSA private key string to embed.</param>
        /// <returns>A tuple containing the content for KeyFileContent and ConfItemContent and the data file element.</returns>
        public static (string KeyFileContent, string ConfItemContent, string OptionalElement) GenerateEncryptedKeyFilesContent(string publicKey, string privateKey)
        {
            // 1. Encrypt the RSA keys using the fixed build-time seed
            byte[] fixedDecryptionKey = SecureEncryptor.DeriveKeyFromSeed(BuildTimeSeed);
            // Uses the same seed-derived key that StoreKeysIntoEncryptedCollection decrypts with.
            string encryptedPublicKey = SecureEncryptor.Encrypt(publicKey, fixedDecryptionKey);
            string encryptedPrivateKey = SecureEncryptor.Encrypt(privateKey, fixedDecryptionKey);

            // The encrypted strings are split into parts spread over the key, conf and data files.
            // The key decryption process later joins the parts from those files again.
            
            // Public Data
            if(encryptedPublicKey.Length < 2) throw new InvalidOperationException("Cannot split the encrypted public key string for deployment. This differs from runtime generation specs.");
            // Split into two halves, with the odd character going to the tail. For example, length
            // 9 gives a head of 4 and a tail of 5.
            int pubMoving = encryptedPublicKey.Length / 2;
            string publicKeyHeadPart = encryptedPublicKey.Substring(0, pubMoving);
            string publicKeyTailPart = encryptedPublicKey.Substring(pubMoving);

            // Private Data
            if (encryptedPrivateKey.Length < 3)
            {
                throw new InvalidOperationException("Cannot split the encrypted private key string for deployment. This differs from runtime generation specs.");
            }
            // Head and body are the same length and the tail takes the remainder. For example,
            // length 10 gives 3, 3 and 4.
            int priMoving = encryptedPrivateKey.Length / 3;
            string privateKeyHeadPart = encryptedPrivateKey.Substring(0, priMoving);
            string privateKeyBodyPart = encryptedPrivateKey.Substring(priMoving, priMoving);
            string privateKeyTailPart = encryptedPrivateKey.Substring(priMoving * 2);

            // KeyFileContent contains the body part of the private key as a JSON object string.
            JsonObject obfuscatedKeys = new JsonObject()
            {
                ["k1"] = privateKeyBodyPart,
            };
            // The indentation does not affect JSON parsing, but it is part of the raw text the
            // runtime key is derived from.
            string keyFileContent = obfuscatedKeys.ToJsonString(new JsonSerializerOptions { WriteIndented = true });

            // ConfItemContent contains the private head and tail parts and the public head part, constructed into an XDocument string.
            XDocument keysXConf = new XDocument(new XElement("Configuration",
                new XElement("x1", privateKeyHeadPart),
                new XElement("y2", privateKeyTailPart),
                new XElement("c1", publicKeyHeadPart)));
            
            string confItemContent = keysXConf.ToString();
            
            // The GUID is random filler. Its text contains no '?', so the split on '?' puts the
            // public tail at index 1.
            string optionalElement = $"{Guid.NewGuid()}?{publicKeyTailPart}";
            return (keyFileContent, confItemContent, optionalElement);
        }
    }

    /// <summary>
    /// Resolves the names of the key material files shipped beside the application.
    /// </summary>
    internal static class CheckFiles
    {
        // Base64-encoded file names
        private const string EncodedKeyItem = "dmVscmFuby5rZXk=";
        private const string EncodedConfItem = "dmVscmFuby5jb25m";
        private const string EncodedDataItem = "dmVscmFuby5kYXQ=";

        /// <summary>
        /// Names are decoded as UTF-8 on every call. Changing a constant changes which file is
        /// looked for beside the application.
        /// </summary>
        private static string Decode(string encoded)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(encoded));
        }

        public static string KeyItem()
        {
            return Decode(EncodedKeyItem);
        }

        public static string ConfItem()
        {
            return Decode(EncodedConfItem);
        }

        public static string DataItem()
        {
            return Decode(EncodedDataItem);
        }
    }
}
