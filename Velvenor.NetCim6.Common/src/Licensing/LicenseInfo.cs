/*
 * Carries the terms of a license: customer, edition, start and end, host and content server
 * counts, version numbers and a validity flag. Nothing here computes IsValid; it is set by whoever
 * fills the object and travels as a data member. Equals and GetHashCode compare all nine fields by
 * value.
 */
using System;
using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common.Licensing
{
    [DataContract]
    public class LicenseInfo
    {
        [DataMember]
        public string Customer { get; set; }

        [DataMember]
        public EditionType EditionType { get; set; }

        [DataMember]
        public DateTime LicenseStart { get; set; }

        [DataMember]
        public DateTime LicenseEnd { get; set; }

        [DataMember]
        public int NumHosts { get; set; }

        [DataMember]
        public int NumContentServers { get; set; }

        [DataMember]
        public int MajorVersionNumber { get; set; }

        [DataMember]
        public int MinorVersionNumber { get; set; }

        [DataMember]
        public bool IsValid{ get; set; }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            LicenseInfo param = obj as LicenseInfo;

            if (param == null)
                return false;

            // The customer name compares with culture-sensitive, case-sensitive string.Compare,
            // and the two DateTime values compare by ticks, ignoring Kind.
            if (string.Compare(param.Customer, Customer) == 0
                && param.EditionType == EditionType
                && param.LicenseStart == LicenseStart
                && param.LicenseEnd == LicenseEnd
                && param.NumHosts == NumHosts
                && param.NumContentServers == NumContentServers
                && param.MajorVersionNumber == MajorVersionNumber
                && param.MinorVersionNumber == MinorVersionNumber
                && param.IsValid== IsValid)
                return true;

            else
                return false;
        }

        public override int GetHashCode()
        {
            // Each field is XORed in, with a null customer contributing 0, so equal objects always
            // share a code.
            int code =
              (Customer != null ? Customer.GetHashCode() : 0)
              ^ EditionType.GetHashCode()
              ^ LicenseStart.GetHashCode()
              ^ LicenseEnd.GetHashCode()
              ^ NumHosts.GetHashCode()
              ^ NumContentServers.GetHashCode()
              ^ MajorVersionNumber.GetHashCode()
              ^ MinorVersionNumber.GetHashCode()
              ^ IsValid.GetHashCode();

            return code;
        }
    }
}
