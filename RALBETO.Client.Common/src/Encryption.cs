/*
 * Encrypts and decrypts strings with the Rijndael cipher, using two fixed key and IV pairs held in
 * static fields: one for login strings and one for message text. Each encrypt method returns
 * Base64 text, and its decrypt partner expects that Base64 back. A string must therefore go
 * through the pair that produced it: EncryptLogin with DecryptLogin (UTF-8 text), and
 * EncryptString with DecryptString (Encoding.Default text).
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace RALBETO.Client.Common
{
    /// <summary>
    ///     Class for encrypt or decrypt ralbeto messages
    /// </summary>
    public static class Encryption
    {
        /// <summary>
        /// These byte arrays are built with Encoding.Default. Each key's length must be a key size
        /// Rijndael accepts and each IV's length must match the block size, or CreateEncryptor and
        /// CreateDecryptor throw.
        /// </summary>
        private static readonly byte[] EncryptIv = Encoding.Default.GetBytes("MESSAGE_IV_16_B_");

        private static readonly byte[] EncryptKey =
            Encoding.Default.GetBytes("REPLACE_WITH_32_BYTE_MESSAGE_KEY");

        private static readonly byte[] LoginIv = Encoding.Default.GetBytes("LOGIN_IV_16BYTES");

        private static readonly byte[] LoginKey = Encoding.Default.GetBytes("REPLACE_WITH_32_BYTE_LOGIN_KEY__");


        /// <summary>
        ///     Decrypt an ralbeto user username and pass string
        /// </summary>
        /// <param name="encStr">A string to be decrypted</param>
        /// <returns>A decrypted string</returns>
        public static string DecryptLogin(string encStr)
        {
            var cipherString = encStr.Normalize();
            byte[] cipherBytes = System.Convert.FromBase64String(cipherString);

            using (var rijndael = Rijndael.Create())
            {
                var ms = new MemoryStream();
                // The decryptor writes plain bytes into ms. The final block is only decrypted and
                // unpadded when cs is disposed at the end of this using block, which is why ms is
                // read after it. A wrong key or damaged input generally fails at that point with
                // CryptographicException, and bad Base64 has already thrown FormatException above.
                using (Stream cs = new CryptoStream(ms, rijndael.CreateDecryptor(LoginKey, LoginIv),
                    CryptoStreamMode.Write))
                {
                    cs.Write(cipherBytes, 0, cipherBytes.Length);
                }
                // Decodes as UTF-8, matching the encoding EncryptLogin uses.
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        /// <summary>
        ///     Decrypt a ralbeto text message
        /// </summary>
        /// <param name="stringToDecrypt">The string to be decrypted</param>
        /// <returns>A decrypted string</returns>
        public static string DecryptString(string stringToDecrypt)
        {
            string results;
            using (var rijndaelManaged = new RijndaelManaged())
            {
                using (ICryptoTransform decryptor = rijndaelManaged.CreateDecryptor(EncryptKey, EncryptIv))
                {
                    using (var stream = new MemoryStream(System.Convert.FromBase64String(stringToDecrypt)))
                    {
                        // Read mode decrypts cipher bytes as the reader pulls them. The text is
                        // decoded with Encoding.Default, so non-ASCII text round-trips only when
                        // the encrypting and decrypting systems share the same default encoding.
                        using (var cryptoStream = new CryptoStream(stream, decryptor, CryptoStreamMode.Read))
                        {
                            using (var streamReader = new StreamReader(cryptoStream, Encoding.Default))
                                results = streamReader.ReadToEnd();
                        }
                    }
                }

                rijndaelManaged.Clear();
            }

            return results;
        }

        /// <summary>
        ///     Encrypt an ralbeto user username and pass string
        /// </summary>
        /// <param name="stringToEncrypt">A string to be encrypted</param>
        /// <returns>An encrypted string</returns>
        public static string EncryptLogin(string stringToEncrypt)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(stringToEncrypt);
            string results;
            using (var rijndaelManaged = new RijndaelManaged())
            {
                using (ICryptoTransform transform = rijndaelManaged.CreateEncryptor(LoginKey, LoginIv))
                {
                    using (var stream = new MemoryStream())
                    {
                        using (var cryptoStream = new CryptoStream(stream, transform, CryptoStreamMode.Write))
                        {
                            cryptoStream.Write(bytes, 0, bytes.Length);
                            // FlushFinalBlock pads and writes the last block before stream.ToArray
                            // reads the buffer; without it the Base64 output would lack its final
                            // block.
                            cryptoStream.FlushFinalBlock();

                            results = System.Convert.ToBase64String(stream.ToArray());
                        }
                    }
                }

                rijndaelManaged.Clear();
            }

            return results;
        }

        /// <summary>
        ///     Encrypt an ralbeto text message
        /// </summary>
        /// <param name="stringToEncrypt">A string to be encrypted</param>
        /// <returns>An encrypted string</returns>
        public static string EncryptString(string stringToEncrypt)
        {
            string results;
            using (var rijndaelManaged = new RijndaelManaged())
            {
                using (ICryptoTransform transform = rijndaelManaged.CreateEncryptor(EncryptKey, EncryptIv))
                {
                    using (var stream = new MemoryStream())
                    {
                        using (var cryptoStream = new CryptoStream(stream, transform, CryptoStreamMode.Write))
                        {
                            byte[] bytes = Encoding.Default.GetBytes(stringToEncrypt);
                            cryptoStream.Write(bytes, 0, bytes.Length);
                            // The same ordering as in EncryptLogin applies: padding must be
                            // flushed before the buffer is read.
                            cryptoStream.FlushFinalBlock();
                            results = System.Convert.ToBase64String(stream.ToArray());
                        }
                    }
                }

                rijndaelManaged.Clear();
            }

            return results;
        }
    }
}
