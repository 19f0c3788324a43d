using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common.HostManagement
{
    /// <summary>
    /// Represents a Mac address.
    /// </summary>
    [DataContract]
    public struct MacAddress
    {
        /// <summary>
        /// The only serialized field; a default-constructed struct leaves it null.
        /// </summary>
        [DataMember]
        private string macAddress;

        /// <summary>
        /// Accepts exactly six two-digit hex pairs separated by colons, e.g. "0A:1b:2C:3d:4E:5f";
        /// case is ignored through the options below.
        /// </summary>
        public const string RegexValidationPattern = "^([0-9A-F]{2}[:]){5}([0-9A-F]{2})$";

        public static readonly Regex ValidationExpression = new Regex(
            RegexValidationPattern, RegexOptions.IgnoreCase);

        public MacAddress(string macAddress)
        {
            if (macAddress == null)
            {
                throw new ArgumentNullException("Mac Address cannot be null");
            }

            // The field is assigned before validation, but a failed check throws, so the caller
            // never receives an instance holding an invalid string.
            this.macAddress = macAddress;
            if (!IsValidMacAddress(macAddress))
            {
                throw new ArgumentException("The Mac Address must be in the format 'FF:FF:FF:FF:FF:FF'.");
            }
        }

        /// <summary>
        /// Parses a string representation of a MAC address.
        /// </summary>
        public static MacAddress Parse(string macAddress)
        {
            return new MacAddress(macAddress);
        }

        public static MacAddress FromBytes(byte[] bytes)
        {
            // Formats each byte as two uppercase hex digits joined by colons. An array that is not
            // six bytes long fails validation in the constructor.
            return new MacAddress(string.Join(":", bytes.Select(x => x.ToString("X2")).ToArray()));
        }

        public byte[] GetAddressBytes()
        {
            // Relies on the constructor having validated the format, so twelve hex digits remain;
            // on the default value the field is null and this call throws.
            String cleanMac = macAddress.Replace(":", String.Empty);
            byte[] returnValue = new byte[6];
            for (int i = 0; i < 6; ++i)
            {
                returnValue[i] = byte.Parse(cleanMac.Substring(i * 2, 2),
                    System.Globalization.NumberStyles.HexNumber);
            }
            return returnValue;
        }

        /// <summary>
        /// Returns a string representation of the MAC address.
        /// If ToString() is called on the default value (constructed by using 
        /// MacAddress(), then default.ToString() stil returns a string representation, 
        /// namely always "00:00:00:00:00:00".
        /// </summary>
        public override string ToString()
        {
            return macAddress == null
              ? "00:00:00:00:00:00"
              : macAddress;
        }

        /// <summary>
        /// Comparison is ordinal and ignores case, so "aa:..." and "AA:..." are equal, as both
        /// pass validation. A default value equals an explicit "00:00:00:00:00:00"
        /// because ToString maps null to that text.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is MacAddress))
            {
                return false;
            }

            MacAddress macObj = (MacAddress)obj;
            if (macObj.ToString() == null || this.ToString() == null)
            {
                return macObj.ToString() == null && this.ToString() == null;
            }
            return string.Equals(macObj.ToString(), this.ToString(), StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            // The default value hashes to 0 while the equal explicit all-zero address hashes its
            // string, so the two can land in different hash buckets.
            if (macAddress == null)
            {
                return 0;
            }
            return StringComparer.OrdinalIgnoreCase.GetHashCode(macAddress);
        }

        /// <summary>
        /// Returns true if the specified string representation of a mac 
        /// address is correct,
        /// </summary>
        private bool IsValidMacAddress(String text)
        {
            return ValidationExpression.IsMatch(text);
        }
    }
}
