/*
 * Converts SecureString contents to and from Base64 Rijndael ciphertext using the fixed key and IV
 * from Constants, and copies a SecureString into an ordinary string. Encryption writes the text
 * through a StreamWriter into a CryptoStream and Base64-encodes the collected bytes. Decryption
 * reverses this: it Base64-decodes, reads through the decryptor and appends the recovered
 * characters. Both methods first pass their input through ConvertSecureStringToString.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;

namespace Velvenor.NetCim6.OsdHandler.Configuration
{
    public class CryptoHelper
    {
        /// <summary>
        /// Only the key and IV are set, so all other Rijndael settings stay at their defaults, and
        /// DecryptSecureString relies on the same defaults to round-trip.
        /// </summary>
        public static SecureString EncryptSecureString(SecureString baseSecureString)
        {
            SecureString secureString = new SecureString();

            using (RijndaelManaged rijndaelManaged = new RijndaelManaged())
            {
                string originString = ConvertSecureStringToString(baseSecureString);

                rijndaelManaged.Key = Convert.FromBase64String(Constants.Key);
                rijndaelManaged.IV = Convert.FromBase64String(Constants.IV);

                ICryptoTransform transformer = rijndaelManaged.CreateEncryptor(rijndaelManaged.Key, rijndaelManaged.IV);

                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, transformer, CryptoStreamMode.Write))
                    {
                        // Disposing the writer also closes the CryptoStream, which flushes the
                        // final padded block into ms. That is why ToArray runs only after these
                        // using blocks end.
                        using (StreamWriter sw = new StreamWriter(cs))
                        {
                            sw.Write(originString);
                        }
                    }

                    Convert.ToBase64String(ms.ToArray()).ToCharArray().ToList().ForEach(p => secureString.AppendChar(p));
                }
            }

            return secureString;
        }

        public static SecureString DecryptSecureString(SecureString baseSecureString)
        {
            SecureString secureString = new SecureString();

            using (RijndaelManaged rijndaelManaged = new RijndaelManaged())
            {
                string originString = ConvertSecureStringToString(baseSecureString);                

                rijndaelManaged.Key = Convert.FromBase64String(Constants.Key);
                rijndaelManaged.IV = Convert.FromBase64String(Constants.IV);

                ICryptoTransform transformer = rijndaelManaged.CreateDecryptor(rijndaelManaged.Key, rijndaelManaged.IV);

                // Input that is not valid Base64 throws FormatException here, before any
                // decryption happens.
                using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(originString)))
                {
                    using (CryptoStream cs = new CryptoStream(ms, transformer, CryptoStreamMode.Read))
                    {
                        using (StreamReader sr = new StreamReader(cs))
                        {
                            // StreamReader detects UTF-8, which matches the StreamWriter's default
                            // encoding in EncryptSecureString.
                            sr.ReadToEnd().ToCharArray().ToList().ForEach(p => secureString.AppendChar(p));
                        }
                    }
                }
            }

            return secureString;
        }

        /// <summary>
        /// Copies the SecureString into unmanaged memory, builds a managed string from it, and then
        /// zeroes and frees that buffer in the finally block, so the unmanaged copy is wiped even
        /// when building the string throws.
        /// </summary>
        public static string ConvertSecureStringToString(SecureString secureString)
        {
            string returnString = string.Empty;
            IntPtr ptr = IntPtr.Zero;

            try
            {
                ptr = Marshal.SecureStringToGlobalAllocUnicode(secureString);
                returnString = Marshal.PtrToStringUni(ptr);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(ptr);
            }

            return returnString;
        }
    }
}
