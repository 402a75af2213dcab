/*
 * Encrypts and decrypts strings with AES and Base64, using a UTF-8 key and a fixed 16-byte IV, and
 * also provides a random 32-byte generator.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ZalreDex
{
    class StringCipher
    {
        /// <summary>
        /// Encriptado sin Salt
        /// </summary>
        /// <param name="key"></param>
        /// <param name="plainText"></param>
        /// <returns></returns>
        public static string Encrypt(string key, string plainText)
        {
            try
            {
                // The IV keeps the default value of a new 16-byte array, and Decrypt builds the
                // same one. Changing it on only one side makes existing ciphertexts unreadable.
                byte[] iv = new byte[16];
                byte[] array;

                using (Aes aes = Aes.Create())
                {
                    // The UTF-8 bytes of the key must be 16, 24 or 32 long, or setting Key throws.
                    // A 32-character ASCII key gives a 256-bit key.
                    aes.Key = Encoding.UTF8.GetBytes(key);
                    aes.IV = iv;

                    var encryptor = aes.CreateEncryptor(aes.Key, aes.IV);

                    using (var memoryStream = new MemoryStream())
                    {
                        using (var cryptoStream = new CryptoStream((Stream)memoryStream, encryptor, CryptoStreamMode.Write))
                        {
                            // StreamWriter writes UTF-8 by default. Disposing it closes the
                            // CryptoStream, which writes the final padded block.
                            using (StreamWriter streamWriter = new StreamWriter((Stream)cryptoStream))
                            {
                                streamWriter.Write(plainText);
                            }

                            // The array is taken after the writer's using block so that it
                            // includes the final block written when the CryptoStream was closed.
                            array = memoryStream.ToArray();
                        }
                    }
                }

                return Convert.ToBase64String(array);
            }
            catch (Exception ex)
            {
                // The exception is rethrown unchanged, so Encrypt reports failures to its caller,
                // unlike Decrypt.
                throw;
            }
        }

        /// <summary>
        /// Decriptado sin Salt
        /// </summary>
        /// <param name="key"></param>
        /// <param name="cipherText"></param>
        /// <returns></returns>
        public static string Decrypt(string key, string cipherText)
        {

            try
            {
                byte[] iv = new byte[16];
                // Input that is not valid Base64 throws here and ends in the catch, which returns
                // an empty string.
                byte[] buffer = Convert.FromBase64String(cipherText);

                using (Aes aes = Aes.Create())
                {
                    aes.Key = Encoding.UTF8.GetBytes(key);
                    aes.IV = iv;
                    ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV);

                    using (MemoryStream memoryStream = new MemoryStream(buffer))
                    {
                        using (CryptoStream cryptoStream = new CryptoStream((Stream)memoryStream, decryptor, CryptoStreamMode.Read))
                        {
                            using (StreamReader streamReader = new StreamReader((Stream)cryptoStream))
                            {
                                return streamReader.ReadToEnd();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure, including a wrong key length, bad Base64 or a padding mismatch,
                // returns an empty string. The caller cannot tell this apart from an encrypted
                // empty string.
                return "";
            }
            
        }

        /// <summary>
        /// Returns 32 bytes filled by the system cryptographic random number generator.
        /// </summary>
        private static byte[] Generate256BitsOfRandomEntropy()
        {
            var randomBytes = new byte[32]; // 32 Bytes will give us 256 bits.
            var rngCsp = new RNGCryptoServiceProvider();
            // Fill the array with cryptographically secure random bytes.
            try
            {
                rngCsp.GetBytes(randomBytes);    // Fill the array with random bytes.
            }
            catch (Exception ex)
            {
            }
            
            return randomBytes;
        }
    }
}
