/*
 * Holds the editable attributes of a host for data contract transfer and checks them in two
 * stages: data annotation attributes check each scalar property, and Validate checks the variable
 * allocations as a whole. Equals and GetHashCode give value semantics over every data member. Two
 * instances are equal when name, BIOS GUID, both IDs and the allocations, taken in the same order,
 * all match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;

namespace Velvenor.NetCim6.Common.HostManagement
{
    /// <summary>
    /// Registers Host and ImportHostAttributes with the data contract serializer so either can be
    /// sent where this type is declared.
    /// </summary>
    [DataContract]
    [KnownType(typeof(Host))]
    [KnownType(typeof(ImportHostAttributes))]
    public class HostAttributes : IHostAttributes, IValidatableObject
    {
        /// <summary>
        /// The pattern allows 2 to 15 word characters or hyphens, excluding underscores, and
        /// forbids a leading or trailing hyphen: "web-01" passes, while "a", "-web" and "web_01"
        /// fail.
        /// </summary>
        [Required(ErrorMessage = ErrorCode.InvalidHostName)]
        [RegularExpression(@"^((?!-)(((?!_)\w|-){2,15})(?<!-))$", ErrorMessage = ErrorCode.InvalidHostName)]
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public Guid BiosGuid { get; set; }

        /// <summary>
        /// The validator matches the value's text in full, so 5 passes while 0 and -3 fail.
        /// </summary>
        [RegularExpression(@"^[1-9]\d*", ErrorMessage = ErrorCode.InvalidHostGroupID)]
        [DataMember]
        public int HostGroupID { get; set; }

        [RegularExpression(@"^[1-9]\d*", ErrorMessage = ErrorCode.InvalidHardwareTypeID)]
        [DataMember]
        public int HardwareTypeID { get; set; }

        [DataMember]
        public ICollection<VariableAllocation> VariableAllocations { get; set; }

        /// <summary>
        /// Null or empty allocations give no error. The first allocation that reports any error
        /// adds one generic error and stops the loop, so at most one result comes back.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var errors = new List<ValidationResult>();

            if (VariableAllocations != null)
            {
                foreach (VariableAllocation va in VariableAllocations)
                {
                    var errs = va.Validate();

                    if (errs.Any())
                    {
                        errors.Add(new ValidationResult(ErrorCode.InvalidVariableAllocation));
                        break;
                    }
                }
            }

            return errors;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            HostAttributes param = obj as HostAttributes;

            if (param == null)
                return false;

            // Two null names count as equal under string.Compare; allocations must match in order,
            // and a null list equals only another null list.
            if (string.Compare(param.Name, Name) == 0
                && param.BiosGuid.Equals(BiosGuid)
                && param.HostGroupID == HostGroupID
                && param.HardwareTypeID == HardwareTypeID
                && ((param.VariableAllocations == null && VariableAllocations == null) ||
                   (param.VariableAllocations != null && VariableAllocations != null && param.VariableAllocations.SequenceEqual(VariableAllocations))))
                return true;

            else
                return false;
        }

        public override int GetHashCode()
        {
            int code =
              (Name != null ? Name.GetHashCode() : 0)
              ^ BiosGuid.GetHashCode()
              ^ HostGroupID.GetHashCode()
              ^ HardwareTypeID.GetHashCode();

            // XOR ignores order, which stays consistent with Equals because sequences that are
            // equal in order hold the same elements.
            if (VariableAllocations != null)
            {
                foreach (VariableAllocation va in VariableAllocations)
                {
                    code ^= va.GetHashCode();
                }
            }

            return code;
        }
    }
}
