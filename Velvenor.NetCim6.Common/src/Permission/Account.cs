using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common.Permission
{
    /// <summary>
    /// Modell der Accountdaten
    /// </summary>
    [DataContract]
    public class Account
    {
        /// <summary>
        /// Loginname des Accounts. Für die Unix Strategie wird diese bereits auf dem Client in das von NetCim verwendete Format konvertiert.
        /// </summary>
        [DataMember]
        public string Name
        {
            get; set;
        }

        /// <summary>
        /// Anzuzeigender Name, falls für den Account in OpenLDAP hinterlegt.
        /// </summary>
        [DataMember]
        public string DisplayName
        {
            get; set;
        }

        /// <summary>
        /// SAM-Account Name, falls für das Windows-Konto hinterlegt.
        /// </summary>
        [DataMember]
        public string SamAccountName
        {
            get; set;
        }

        /// <summary>
        /// UserPrincipalName, falls für das Windows-Konto hinterlegt.
        /// </summary>
        [DataMember]
        public string UserPrincipalName
        {
            get; set;
        }

        /// <summary>
        /// Domänenname des Accounts.
        /// </summary>
        [DataMember]
        public string DomainName
        {
            get; set;
        }

        /// <summary>
        /// Akkounkts SID
        /// </summary>
        [DataMember]
        public string Sid
        {
            get; set;
        }

        /// <summary>
        /// Account-Typ / OpenLDAP oder ActiveDirectory
        /// </summary>
        [DataMember]
        public AccountType AccountType
        {
            get; set;
        }

        /// <summary>
        /// Included in Equals and GetHashCode like the other members.
        /// </summary>
        [DataMember]
        public ContextType ContextType
        {
            get; set;
        }

        /// <summary>
        /// Überprüft das Runtime- und das Compiletime-Gleichheit von 
        /// <see cref="Account"/>-Instanzen.
        /// </summary>
        /// <param name="obj">Anderes <see cref="Account"/></param>
        /// <returns>true, wenn Gleichheit vorhanden</returns>
        public override bool Equals(object obj)
        {
            // Equality is by value over every data member, so two separately deserialized
            // instances of the same account compare equal.
            if (obj == null)
                return false;

            var other = obj as Account;

            if (other == null)
                return false;

            // string.Compare is culture-sensitive and case-sensitive here; null equals null, and
            // null never equals a non-null string.
            return string.Compare(other.Name, Name) == 0 &&
                string.Compare(other.DisplayName, DisplayName) == 0 &&
                string.Compare(other.SamAccountName, SamAccountName) == 0 &&
                string.Compare(other.UserPrincipalName, UserPrincipalName) == 0 &&
                string.Compare(other.DomainName, DomainName) == 0 &&
                string.Compare(other.Sid, Sid) == 0 &&
                other.AccountType == AccountType &&
                other.ContextType == ContextType;
        }

        /// <summary>
        /// Liefert den Hashcode der Instanz.
        /// </summary>
        /// <returns>Hashcode</returns>
        public override int GetHashCode()
        {
            // XOR of the member hashes, with a null string counting as 0. Two fields holding the
            // same value cancel out, so Name "a" and DisplayName "a" hash like both being null.
            return (Name != null ? Name.GetHashCode() : 0) ^
                (DisplayName != null ? DisplayName.GetHashCode() : 0) ^
                (SamAccountName != null ? SamAccountName.GetHashCode() : 0) ^
                (UserPrincipalName != null ? UserPrincipalName.GetHashCode() : 0) ^
                (DomainName != null ? DomainName.GetHashCode() : 0) ^
                (Sid != null ? Sid.GetHashCode() : 0) ^
                AccountType.GetHashCode() ^
                ContextType.GetHashCode();
        }
    }
}
