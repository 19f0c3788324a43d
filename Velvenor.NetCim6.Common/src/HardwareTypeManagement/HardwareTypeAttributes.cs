/*
 * Holds the editable name and description of a hardware type, with validation limits and value
 * equality over both strings. KnownType lets a HardwareType be serialized where this type is
 * declared.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common.HardwareTypeManagement
{
    [DataContract]
    [KnownType(typeof(HardwareType))]
    public class HardwareTypeAttributes : IHardwareTypeAttributes
    {
        /// <summary>
        /// Name is required and at most 255 characters; both failures report
        /// InvalidHardwareTypeName.
        /// </summary>
        [DataMember]
        [Required(ErrorMessage = "InvalidHardwareTypeName")]
        [StringLength(255, ErrorMessage = "InvalidHardwareTypeName")]
        public string Name { get; set; }

        [DataMember]
        [StringLength(4000, ErrorMessage = "InvalidDescription")]
        public string Description { get; set; }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            HardwareTypeAttributes hardwareTypeAttributes = obj as HardwareTypeAttributes;
            if (hardwareTypeAttributes == null)
            {
                return false;
            }

            // String.Compare treats two nulls as equal and a null as different from any string.
            return String.Compare(hardwareTypeAttributes.Name, this.Name) == 0 &&
                    String.Compare(hardwareTypeAttributes.Description, this.Description) == 0;
        }

        public override int GetHashCode()
        {
            return (this.Name != null ? this.Name.GetHashCode() : 0) ^
                (this.Description != null ? this.Description.GetHashCode() : 0);
        }

    }
}
