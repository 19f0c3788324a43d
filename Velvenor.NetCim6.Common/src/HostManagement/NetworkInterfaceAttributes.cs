/*
 * Describes a network interface by name, description, MAC address, host ID and IP configurations,
 * and checks it in two stages. Attributes check the name and description lengths and that
 * configurations exist, and Validate gathers the errors of every IP configuration. Equals and
 * GetHashCode compare all fields by value, with configurations taken in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;

namespace Velvenor.NetCim6.Common.HostManagement
{
    [DataContract]
    [KnownType(typeof(NetworkInterface))]
    public class NetworkInterfaceAttributes : INetworkInterfaceAttributes, IValidatableObject
    {
        /// <summary>
        /// Required rejects null, empty and whitespace-only names, and StringLength caps the name
        /// at 255 characters.
        /// </summary>
        [Required(ErrorMessage = ErrorCode.InvalidNetworkInterfaceName)]
        [StringLength(255, ErrorMessage = ErrorCode.InvalidNetworkInterfaceName)]
        [DataMember]
        public string Name { get; set; }

        [StringLength(4000, ErrorMessage = ErrorCode.InvalidDescription)]
        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public MacAddress MacAddress { get; set; }

        [DataMember]
        public int HostID { get; set; }

        /// <summary>
        /// For a sequence Required only rejects null, so an empty sequence passes both here and in
        /// Validate.
        /// </summary>
        [Required(ErrorMessage = ErrorCode.InvalidNetworkInterfaceConfigurations)]
        [DataMember]
        public IEnumerable<IPConfiguration> Configurations { get; set; }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            NetworkInterfaceAttributes param = obj as NetworkInterfaceAttributes;

            if (param == null)
                return false;

            // Configurations compare in order with SequenceEqual, which calls
            // IPConfiguration.Equals on each pair.
            if (string.Compare(param.Name, Name) == 0
                && string.Compare(param.Description, Description) == 0
                && param.MacAddress.Equals(MacAddress)
                && param.HostID == HostID
                && ((param.Configurations == null && Configurations == null) ||
                   (param.Configurations != null && Configurations != null && param.Configurations.SequenceEqual(Configurations))))
                return true;

            else
                return false;
        }

        public override int GetHashCode()
        {
            int code =
              (Name != null ? Name.GetHashCode() : 0)
              ^ (Description != null ? Description.GetHashCode() : 0)
              ^ MacAddress.GetHashCode()
              ^ HostID.GetHashCode();

            if (Configurations != null)
            {
                foreach (var c in Configurations)
                {
                    code ^= c.GetHashCode();
                }
            }

            return code;
        }


        /// <summary>
        /// A null sequence adds NoIpConfigurationDefined. Otherwise every configuration is checked
        /// and all of its errors are appended with no early stop, so two configurations with errors
        /// yield the errors of both.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var errors = new List<ValidationResult>();

            if (Configurations == null)
                errors.Add(new ValidationResult(ErrorCode.NoIpConfigurationDefined));

            if (Configurations != null && Configurations.Any())
            {
                foreach (IPConfiguration ipConfig in Configurations)
                {
                    var errs = ipConfig.Validate();
                    errors.AddRange(errs);
                }
            }

            return errors;
        }
    }
}
