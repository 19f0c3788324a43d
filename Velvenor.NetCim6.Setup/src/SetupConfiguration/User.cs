/*
 * Account credentials serialized to XML, where Password holds the string that SetPassword produces
 * by encrypting. SecurePassword reverses that: it copies the stored text into a SecureString and
 * passes it to the decrypt helper.
 */
using System.Linq;
using System.Security;
using System.Xml.Serialization;

namespace Velvenor.NetCim6.Setup.SetupConfiguration
{
    public class User
    {
        [XmlElement]
        public string UserName { get; set; }

        [XmlElement]
        public string Password { get; set; }

        public SecureString SecurePassword
        {
            get
            {
                // unsecure string to secure string
                using (SecureString encryptedPassword = new SecureString())
                {
                    // A null or empty stored password yields null and never reaches the decrypt
                    // helper.
                    if (!string.IsNullOrEmpty(Password))
                    {
                        Password.ToCharArray().ToList().ForEach(p => encryptedPassword.AppendChar(p));

                        return CryptoHelper.DecryptSecureString(encryptedPassword);
                    }
                    else
                    {
                        return default(SecureString);
                    }
                }
            }
        }

        /// <summary>
        /// Encrypts the given secret and stores the result as an ordinary string in Password, so it
        /// serializes as element text.
        /// </summary>
        public void SetPassword(SecureString plainPassword)
        {
            // encrypt string
            using (SecureString encryptedPassword = CryptoHelper.EncryptSecureString(plainPassword))
            {
                // convert to string
                Password = CryptoHelper.ConvertSecureStringToString(encryptedPassword);
            }
        }
    }
}
