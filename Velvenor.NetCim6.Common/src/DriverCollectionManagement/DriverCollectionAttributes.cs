/*
 * Holds the driver collection fields a caller supplies: hardware type ID, OS version and OS
 * architecture. Equality covers exactly those three. The KnownType entry lets a DriverCollection
 * be serialized where this type is declared.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common.DriverCollectionManagement
{
    [DataContract]
    [KnownType(typeof(DriverCollection))]
    public class DriverCollectionAttributes
    {
        /// <summary>
        /// The int is validated as text, and the pattern must match the whole string. So 5 passes,
        /// while 0 or -1 fails with InvalidHardwareTypeID.
        /// </summary>
        [DataMember]
        [RegularExpression("^[1-9]\\d*", ErrorMessage = "InvalidHardwareTypeID")]
        public int HardwareTypeID { get; set; }

        [DataMember]
        public OSVersion OSVersion { get; set; }

        [DataMember]
        public OSArchitecture OSArchitecture { get; set; }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            DriverCollectionAttributes driverCollectionAttributes = obj as DriverCollectionAttributes;

            if (driverCollectionAttributes == null)
            {
                return false;
            }

            return driverCollectionAttributes.HardwareTypeID == this.HardwareTypeID &&
                    driverCollectionAttributes.OSVersion == this.OSVersion &&
                    driverCollectionAttributes.OSArchitecture == this.OSArchitecture;
        }

        /// <summary>
        /// XOR of the three field hashes, consistent with Equals comparing exactly those fields.
        /// </summary>
        public override int GetHashCode()
        {
            return this.HardwareTypeID.GetHashCode() ^
                    this.OSVersion.GetHashCode() ^
                    this.OSArchitecture.GetHashCode();
        }

    }
}
