/*
 * Groups the required address and credential child elements that describe the server connection.
 * Each getter casts the nested element stored under its element name to AddressElement or
 * CredentialElement, giving typed access to the host, port, user name and password.
 */
using System.Configuration;

namespace Velvenor.NetCim6.OsdHandler.Configuration
{
    public class NetCimServerElement : ConfigurationElement
    {
        private const string AddressElementName = "address";
        private const string CredentialElementName = "credential";

        [ConfigurationProperty(AddressElementName, IsRequired = true)]
        public AddressElement Address
        {
            get { return (AddressElement)this[AddressElementName]; }
            set { this[AddressElementName] = value; }
        }

        [ConfigurationProperty(CredentialElementName, IsRequired = true)]
        public CredentialElement Credential
        {
            get { return (CredentialElement)this[CredentialElementName]; }
            set { this[CredentialElementName] = value; }
        }
    }
}
