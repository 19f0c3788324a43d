/*
 * Encrypts and decrypts SecureString contents with a Rijndael cipher, using the Base64 key and IV
 * held in Constants. Encryption turns the secret into a managed string, encrypts that text, and
 * stores the ciphertext as Base64 characters in a new SecureString. Decryption reverses these
 * steps, so it only recovers text made by EncryptSecureString with the same Constants.
 */
using System;
using System.Linq;
using System.IO;
using System.Security;
using System.Security.Cryptography;
using System.Runtime.InteropServices;

namespace Velvenor.NetCim6.Setup.SetupConfiguration
{
    /// <summary>
    /// Both methods decode these values on every call, so values encrypted under other values will
    /// not decrypt to their original text.
    /// </summary>
    class Constants
    {
        public static readonly string Key = @"/chUu6gPPm/JwP++j4bgNl7awAbZq7fTVc1/upI843g=";
        public static readonly string IV = @"AL9IAaLr0jhEF3+DpKt2lQ==";
    }

    class CryptoHelper
    {
        public static SecureString EncryptSecureString(SecureString baseSecureString)
        {
            SecureString resultSecureString = new SecureString();
            using (var rijndaelManaged = new RijndaelManaged())
            {
                var streaw = ConvertSecureStringToString(baseSecureString);
                rijndaelManaged.Key = Convert.FromBase64String(Constants.Key);
                rijndaelManaged.IV = Convert.FromBase64String(Constants.IV);
                var decryptor = rijndaelManaged.CreateEncryptor(rijndaelManaged.Key, rijndaelManaged.IV);

                using (var memoryStream = new MemoryStream())
                {
                    using (var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Write))
                    {
                        using (var streamWriter = new StreamWriter(cryptoStream))
                        {
                            // By default StreamWriter encodes as UTF-8, which the StreamReader in
                            // DecryptSecureString also reads by default.
                            streamWriter.Write(streaw);
                        }
                    }

                    // This runs after the writer and CryptoStream are disposed, which writes the
                    // final padded block; reading the stream earlier would lose that block. An
                    // empty secret still yields one 16-byte padding block, which is 24 Base64
                    // characters.
                    Convert.ToBase64String(memoryStream.ToArray())
                    .ToCharArray().ToList().ForEach(c => resultSecureString.AppendChar(c));
                }

            }
            return resultSecureString;
        }

        public static SecureString DecryptSecureString(SecureString baseSecureString)
        {
            SecureString resultSecureString = new SecureString();

            using (var rijndaelManaged = new RijndaelManaged())
            {
                // This expects the Base64 text produced by EncryptSecureString; any other text
                // makes Convert.FromBase64String throw FormatException.
                var decoded = ConvertSecureStringToString(baseSecureString);
                rijndaelManaged.Key = Convert.FromBase64String(Constants.Key);
                rijndaelManaged.IV = Convert.FromBase64String(Constants.IV);

                var decryptor = rijndaelManaged.CreateDecryptor(rijndaelManaged.Key, rijndaelManaged.IV);

                using (var memoryStream = new MemoryStream(Convert.FromBase64String(decoded)))
                {
                    using (var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                    {
                        using (var streamReader = new StreamReader(cryptoStream))
                        {
                            // The SecureString is filled one character at a time because
                            // AppendChar only accepts single characters.
                            streamReader.ReadToEnd().ToCharArray().ToList().ForEach(p => resultSecureString.AppendChar(p));
                        }
                    }
                }
            }

            return resultSecureString;
        }

        /// <summary>
        /// Copies the secret into unmanaged UTF-16 memory and reads it back as a managed string.
        /// The finally block then zeroes and frees the unmanaged copy, even if reading throws. An
        /// empty SecureString gives an empty string.
        /// </summary>
        public static string ConvertSecureStringToString(SecureString secureString)
        {
            string result = string.Empty;
            IntPtr pointer = IntPtr.Zero;
            try
            {
                pointer = Marshal.SecureStringToGlobalAllocUnicode(secureString);
                result = Marshal.PtrToStringUni(pointer);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(pointer);
            }

            return result;
        }
    }
}
