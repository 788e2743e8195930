namespace SMART.DataLayer {
    using System;
    using System.Linq;
    using System.Text;
    using System.Security.Cryptography;
    using System.IO;


    /// <summary>
    /// Key and IV both come from PBKDF2 over the secret and the fixed salt. The same text and
    /// secret therefore always give the same output, and decryption needs exactly the same secret
    /// and salt.
    /// </summary>
    public class EncryptionManager {
        public static string EncryptStringAES(string plainText, string sharedSecret) {
            // An empty string also throws ArgumentNullException, so empty text cannot be
            // encrypted.
            if(string.IsNullOrEmpty(plainText))
                throw new ArgumentNullException("plainText");
            if(string.IsNullOrEmpty(sharedSecret))
                throw new ArgumentNullException("sharedSecret");

            string outStr = null;                       // Encrypted string to return
            Aes aesAlg = null;              // Aes object used to encrypt the data.

            try {
                // generate the key from the shared secret and the salt
                Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(sharedSecret, _salt);

                // Create an Aes object
                aesAlg = Aes.Create();
                // The key is read first and the IV from the bytes that follow. With default AES
                // that is 32 bytes, then 16. Swapping these two calls makes existing ciphertext
                // undecryptable.
                aesAlg.Key = key.GetBytes(aesAlg.KeySize / 8);
                aesAlg.IV = key.GetBytes(aesAlg.BlockSize / 8);

                // Create an encryptor to perform the stream transform.
                ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

                // Create the streams used for encryption.
                using(MemoryStream msEncrypt = new MemoryStream()) {
                    using(CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write)) {
                        // The writers must be disposed before ToArray, because closing the
                        // CryptoStream writes the final padded block.
                        using(StreamWriter swEncrypt = new StreamWriter(csEncrypt)) {
                            //Write all data to the stream.
                            swEncrypt.Write(plainText);
                        }
                    }
                    // The output is Base64 of the ciphertext only; no IV or salt is stored with
                    // it.
                    outStr = Convert.ToBase64String(msEncrypt.ToArray());
                }
            } 
            finally {
                // Clear the Aes object.
                if(aesAlg != null)
                    aesAlg.Clear();
            }

            // Return the encrypted bytes from the memory stream.
            return outStr;
        }


        public static string EncryptStringAES(string plainText) {
            return EncryptStringAES(plainText, SharedSecretKey);
        }


        public static string DecryptStringAES(string cipherText, string sharedSecret) {
            if(string.IsNullOrEmpty(cipherText))
                throw new ArgumentNullException("cipherText");
            if(string.IsNullOrEmpty(sharedSecret))
                throw new ArgumentNullException("sharedSecret");

            // Declare the Aes object used to decrypt the data.
            Aes aesAlg = null;

            // Declare the string used to hold the decrypted text.
            string plaintext = null;

            try {
                // generate the key from the shared secret and the salt
                Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(sharedSecret, _salt);
                // Create an Aes object
                aesAlg = Aes.Create();
                aesAlg.Key = key.GetBytes(aesAlg.KeySize / 8);
                aesAlg.IV = key.GetBytes(aesAlg.BlockSize / 8);

                // Create a decrytor to perform the stream transform.
                ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

                // Invalid Base64 throws FormatException here, before any decryption.
                byte[] cipherBytes = Convert.FromBase64String(cipherText);
                // Create the streams used for decryption.
                using(MemoryStream msDecrypt = new MemoryStream(cipherBytes)) {
                    using(CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read)) {
                        // StreamReader decodes as UTF-8, which matches the StreamWriter default
                        // used when encrypting.
                        using(StreamReader srDecrypt = new StreamReader(csDecrypt)) {
                            // Read the decrypted bytes from the decrypting stream
                            // and place them in a string.
                            plaintext = srDecrypt.ReadToEnd();
                        }
                    }
                }
            }
            finally {
                // Clear the Aes object.
                if(aesAlg != null)
                    aesAlg.Clear();
            }

            return plaintext;
        }
        public static string DecryptStringAES(string cipherText) {
            return DecryptStringAES(cipherText, SharedSecretKey);
        }



        /// <summary>
        /// This field is public and writable. Changing it alters the key for both one-argument
        /// overloads, and older values then decrypt only with the previous secret.
        /// </summary>
        public static string SharedSecretKey = "YOUR_SHARED_SECRET_KEY";
        /// <summary>
        /// Changing the salt changes every derived key and IV, so stored ciphertext no longer
        /// decrypts.
        /// </summary>
        private static byte[] _salt = Encoding.ASCII.GetBytes("YOUR_SALT_VALUE");
    }
}
