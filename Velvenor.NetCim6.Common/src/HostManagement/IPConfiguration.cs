/*
 * Pairs an IP address with its subnet mask and compares two such pairs by value, treating a null
 * address or mask as equal only to another null.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;
using System.Net;

namespace Velvenor.NetCim6.Common.HostManagement
{
    public class IPConfiguration
    {
        /// <summary>
        /// Required only rejects null here, since the property is not a string.
        /// </summary>
        [Required(ErrorMessage = ErrorCode.InvalidAddress)]
        [DataMember]
        public IPAddress Address { get; set; }

        [Required(ErrorMessage = ErrorCode.InvalidSubnetMask)]
        [DataMember]
        public IPAddress SubnetMask { get; set; }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            var param = obj as IPConfiguration;

            if (param == null)
                return false;

            // Because && binds tighter than ||, each line reads as "both non-null and equal, or
            // both null"; IPAddress.Equals compares address family and bytes.
            if ((param.Address != null && param.Address.Equals(Address) || (param.Address == null && Address == null))
                && (param.SubnetMask != null && param.SubnetMask.Equals(SubnetMask) || (param.SubnetMask == null && SubnetMask == null)))
                return true;

            else
                return false;
        }

        public override int GetHashCode()
        {
            var code = 
                (Address != null ? Address.GetHashCode() : 0)
                ^ (SubnetMask != null ? SubnetMask.GetHashCode() : 0);

            return code;
        }
    }
}
