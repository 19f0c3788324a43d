/*
 * Stores a user name and a password in configuration, where the password attribute holds either
 * plain text or Base64 ciphertext from CryptoHelper, as flagged by isPlainPassword. SetPassword
 * writes the text and the flag together, and SecurePassword reads them back, decrypting when the
 * flag is false. The flag has to match the stored text, because the getter tries to decrypt
 * whatever is present while the flag is unset.
 */
using System.Configuration;
using System.Linq;
using System.Security;

namespace Velvenor.NetCim6.OsdHandler.Configuration
{
    public class CredentialElement : ConfigurationElement
    {
        private const string UserNameAttributeName = "userName";
        private const string PasswordAttributeName = "password";
        private const string IsPlainPasswordAttributeName = "isPlainPassword";

        [ConfigurationProperty(UserNameAttributeName, IsRequired = true)]
        public string UserName
        {
            get { return (string)this[UserNameAttributeName]; }
            set { this[UserNameAttributeName] = value; }
        }

        /// <summary>
        /// Private, so callers reach the raw attribute text only through SecurePassword and the
        /// SetPassword overloads.
        /// </summary>
        [ConfigurationProperty(PasswordAttributeName, IsRequired = true)]
        private string Password
        {
            get { return (string)this[PasswordAttributeName]; }
            set { this[PasswordAttributeName] = value; }
        }

        /// <summary>
        /// Each read builds a new SecureString that this class never disposes. It returns null only
        /// in encrypted mode when the stored text is null or empty.
        /// </summary>
        public SecureString SecurePassword
        {
            get
            {
                if (IsPlainPassword)
                {
                    SecureString encryptedPassword = new SecureString();
                    Password.ToCharArray().ToList().ForEach(p => encryptedPassword.AppendChar(p));

                    return encryptedPassword;
                }
                else
                {
                    // This wrapper around the ciphertext only feeds DecryptSecureString, which
                    // returns a separate instance, so disposing it here leaves the returned value
                    // usable.
                    using (SecureString encryptedPassword = new SecureString())
                    {
                        if (!string.IsNullOrEmpty(Password))
                        {
                            Password.ToCharArray().ToList().ForEach(p => encryptedPassword.AppendChar(p));
                            return CryptoHelper.DecryptSecureString(encryptedPassword);
                        }

                        return null;
                    }
                }
            }
        }

        /// <summary>
        /// Defaults to false, so an element without this attribute is treated as holding
        /// ciphertext.
        /// </summary>
        [ConfigurationProperty(IsPlainPasswordAttributeName, IsRequired = false, DefaultValue = false)]
        public bool IsPlainPassword
        {
            get { return (bool)this[IsPlainPasswordAttributeName]; }
            set { this[IsPlainPasswordAttributeName] = value; }
        }

        /// <summary>
        /// Expects text that is already encrypted, such as the output of
        /// CryptoHelper.EncryptSecureString, and stores it unchanged with the flag cleared.
        /// </summary>
        public void SetPassword(SecureString encryptedPassword)
        {
            IsPlainPassword = false;
            Password = CryptoHelper.ConvertSecureStringToString(encryptedPassword);
        }

        public void SetPassword(SecureString plainPassword, bool encrypt)
        {
            if (!encrypt)
            {
                IsPlainPassword = true;
                Password = CryptoHelper.ConvertSecureStringToString(plainPassword);

                return;
            }

            // The temporary ciphertext is disposed only after SetPassword has copied it into the
            // string attribute.
            using (SecureString encryptedPassword = CryptoHelper.EncryptSecureString(plainPassword))
            {
                SetPassword(encryptedPassword);
            }
        }
    }
}
