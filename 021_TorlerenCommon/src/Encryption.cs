using System.IO;
using System.Security.Cryptography;

namespace Torleren.Common
{
    /// <summary>
    /// Utility methods for generating encrypted data.
    /// </summary>
    public static class Encryption
    {
        #region Private Static Var
        
        /// <summary>
        /// The same password and salt feed both EncryptString and DecryptString. Changing either
        /// makes previously stored strings undecryptable.
        /// </summary>
        private const string rfc2898Password = "<rfc2898-password>";

        /// <summary>
        /// The random data which should be used to generate a RFC 2898 key.
        /// </summary>
        private static readonly byte[] rfc2898Salt =
            new System.Guid("00000000-0000-0000-0000-000000000000").ToByteArray();

        /// <summary>
        /// The random data which should be pre-pended to data before hashing.
        /// </summary>
        private static readonly byte[] hashingSalt =
            new System.Guid("00000000-0000-0000-0000-000000000000").ToByteArray();
        
        #endregion
        #region Public Static methods

        /// <summary>
        /// Hashes the specified string according to the SHA-256 secure hashing algorithm.
        /// </summary>
        /// <remarks>
        /// <para>
        ///		<b>IMPORTANT!</b> This is one way hashing only!  There is no 
        ///		method of unhashing a hash -- ever.  It is not the correct 
        ///		method of encrypting passwords for storage in a reversible 
        ///		manner.  Should you use this on a password, it can provide 
        ///		a moderate level of protection when being authentication against
        ///		a previously hashed value.
        /// </para>
        /// </remarks>
        /// <param name="value">Value to be hashed.</param>
        /// <returns>Hash containing SHA-256 encrypted data.</returns>
        public static string CreateHash(string value)
        {
            ArgumentCheck.IsNotNullOrEmpty(value, "value");

            // The salt is prepended to the UTF-16 bytes. The same text hashed from another
            // encoding, or without the salt, gives a different hash.
            byte[] valueBytes = System.Text.Encoding.Unicode.GetBytes(value);
            byte[] valueToHashBytes = new byte[hashingSalt.Length + valueBytes.Length];
            System.Buffer.BlockCopy(hashingSalt, 0, valueToHashBytes, 0, hashingSalt.Length);
            System.Buffer.BlockCopy(valueBytes, 0, valueToHashBytes, hashingSalt.Length, valueBytes.Length);

            HashAlgorithm hashProvider = SHA256.Create();
            // SHA-256 yields 32 bytes, which Base64 encodes as a 44-character string.
            byte[] hashBytes = hashProvider.ComputeHash(valueToHashBytes);

            return System.Convert.ToBase64String(hashBytes);
        }

        /// <summary>
        /// Encrypt using the RJindael algorithm.
        /// </summary>
        /// <param name="clearData">The clear data.</param>
        /// <param name="key">The key.</param>
        /// <param name="initializationVector">The init vector.</param>
        /// <returns>Encrypted byte array.</returns>
        public static byte[] Encrypt(byte[] clearData, byte[] key, byte[] initializationVector)
        {
            byte[] encryptedData;
            using (MemoryStream memoryStream = new MemoryStream())
            {
                using (Rijndael provider = Rijndael.Create())
                {
                    // Rijndael.Create defaults to a 128-bit block, so the IV must be 16 bytes. The
                    // key must be 16, 24 or 32 bytes. Any other size throws
                    // CryptographicException.
                    provider.Key = key;
                    provider.IV = initializationVector;

                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, provider.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        cryptoStream.Write(clearData, 0, clearData.Length);
                        // FlushFinalBlock writes the final padded block, so ToArray must come
                        // after it. With the default PKCS7 padding, 10 clear bytes become 16 and
                        // 16 become 32.
                        cryptoStream.FlushFinalBlock();
                        encryptedData = memoryStream.ToArray();
                    }
                }
            }
            return encryptedData;
        }

        /// <summary>
        /// Encrypts a string.
        /// </summary>
        /// <param name="clearText">The clear text string.</param>
        /// <returns>A base 64 encoded string of the encrypted data.</returns>
        /// <remarks>
        /// <para>
        /// <b>NOTE:</b> When encrypting a password for persisting in a user's options,
        /// use this strong encryption method but if the password is show to the screen
        /// use the SimpleStringEncryption method.
        /// </para>
        /// </remarks>
        public static string EncryptString(string clearText)
        {
            Rfc2898DeriveBytes keyProvider = new Rfc2898DeriveBytes(rfc2898Password, rfc2898Salt);

            // A null clearText throws ArgumentNullException from GetBytes. DecryptString must
            // decode with the same Unicode encoding.
            byte[] clearData = System.Text.Encoding.Unicode.GetBytes(clearText);
            // Key and IV are successive outputs of one derivation stream. Swapping the two
            // GetBytes calls, here or in DecryptString, changes both values.
            byte[] encryptedData = Encryption.Encrypt(clearData, keyProvider.GetBytes(32), keyProvider.GetBytes(16));

            return System.Convert.ToBase64String(encryptedData);
        }

        /// <summary>
        /// Decrypt using the RJindael algorithm.
        /// </summary>
        /// <param name="cipherData">The cipher data.</param>
        /// <param name="key">The key.</param>
        /// <param name="initializationVector">The init vector.</param>
        /// <returns>Clear text byte array.</returns>
        public static byte[] Decrypt(byte[] cipherData, byte[] key, byte[] initializationVector)
        {
            byte[] clearData;
            using (MemoryStream memoryStream = new MemoryStream())
            {
                using (Rijndael provider = Rijndael.Create())
                {
                    provider.Key = key;
                    provider.IV = initializationVector;
                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, provider.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        cryptoStream.Write(cipherData, 0, cipherData.Length);
                        // On decryption, FlushFinalBlock strips the padding. A wrong key, a wrong
                        // IV or corrupted input usually throws CryptographicException here.
                        cryptoStream.FlushFinalBlock();
                        clearData = memoryStream.ToArray();
                    }
                }
            }

            return clearData;
        }

        /// <summary>
        /// Decrypts a Base64 encoded string to a clear text string.
        /// </summary>
        /// <param name="toDecrypt">A string to decrypt.</param>
        /// <returns>Returns a clear text string.</returns>
        /// <remarks>
        /// <para>
        /// <b>NOTE:</b> Use this function only for decrypting strongly encrypted data.
        /// </para>
        /// </remarks>
        public static string DecryptString(string toDecrypt)
        {
            Rfc2898DeriveBytes keyProvider = new Rfc2898DeriveBytes(rfc2898Password, rfc2898Salt);

            // Input that is not valid Base64 throws FormatException before any decryption starts.
            byte[] cipherData = System.Convert.FromBase64String(toDecrypt);
            byte[] clearData = Encryption.Decrypt(cipherData, keyProvider.GetBytes(32), keyProvider.GetBytes(16));

            return System.Text.Encoding.Unicode.GetString(clearData);
        }

        #endregion
    }
}
