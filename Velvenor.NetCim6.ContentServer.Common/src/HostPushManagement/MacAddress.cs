/*
 * Wraps a MAC address string in a serializable value type that checks at construction that the
 * text is six colon-separated hex pairs. Parse and FromBytes both go through the constructor, so
 * the same check applies to them. GetAddressBytes turns the stored text back into six bytes.
 * Equality and hashing compare the text as stored, so letter case matters.
 */
using System;
using System.Linq;
using System.Globalization;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace Velvenor.NetCim6.ContentServer.Common.HostPushManagement
{
    [DataContract]
    public struct MacAddress
    {
        /// <summary>
        /// Matches exactly six two-digit hex pairs joined by colons, such as 01:23:45:67:89:AB;
        /// IgnoreCase in ValidationExpression also admits lowercase digits.
        /// </summary>
        public const string RegexValidationPattern = @"^([0-9A-F]{2}[:]){5}([0-9A-F]{2})$";
        public static readonly Regex ValidationExpression = new Regex(RegexValidationPattern, RegexOptions.IgnoreCase);

        [DataMember]
        private string macAddress;

        public MacAddress(string macAddress)
        {
            if (macAddress == null)
            {
                throw new ArgumentNullException("Mac Address cannot be null");
            }

            // A struct constructor must assign every field before it can call an instance method,
            // so the field is set before IsValidMacAddress runs.
            this.macAddress = macAddress;

            if (!IsValidMacAddress(macAddress))
            {
                throw new ArgumentException("The Mac Address must be in the format 'FF:FF:FF:FF:FF:FF'.");
            }
        }

        public static MacAddress Parse(string macAddress)
        {
            return new MacAddress(macAddress);
        }

        public static MacAddress FromBytes(byte[] bytes)
        {
            // Each byte becomes two uppercase hex digits, so {0x0A, 0x1B, ...} gives "0A:1B:...";
            // an array whose length is not six fails the constructor's check.
            return new MacAddress(string.Join(":", bytes.Select(x => x.ToString("X2")).ToArray()));
        }

        public byte[] GetAddressBytes()
        {
            // Removing the colons leaves 12 hex digits, and byte i is read from characters 2i and
            // 2i+1; for example, "AB" at i = 5 gives 171.
            var mac = macAddress.Replace(":", string.Empty);
            var addrBytes = new byte[6];

            for (int i = 0; i < 6; i++)
            {
                addrBytes[i] = byte.Parse(mac.Substring(i * 2, 2), NumberStyles.HexNumber);
            }

            return addrBytes;
        }

        public override string ToString()
        {
            // A default struct has a null field and reads as all zeros here, so it equals and
            // hashes like a parsed "00:00:00:00:00:00".
            return macAddress ?? "00:00:00:00:00:00";
        }

        public override bool Equals(object obj)
        {
            if (!(obj is MacAddress))
            {
                return false;
            }

            var address = (MacAddress)obj;

            if (address.ToString() == null || this.ToString() == null)
            {
                return address.ToString() == null && this.ToString() == null;
            }

            // This is an ordinal string comparison, so "aa:..." and "AA:..." are unequal even
            // though both pass validation.
            return address.ToString().Equals(this.ToString());
        }

        public override int GetHashCode()
        {
            return this.ToString().GetHashCode();
        }

        private bool IsValidMacAddress(string text)
        {
            return ValidationExpression.IsMatch(text);
        }
    }
}
