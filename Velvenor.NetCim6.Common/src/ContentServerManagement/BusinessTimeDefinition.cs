/*
 * Pairs a start TimeSpan and an end TimeSpan as a data contract and compares them by value.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common.ContentServerManagement
{
    [DataContract]
    public class BusinessTimeDefinition
    {
        #region Properties

        [DataMember]
        [Required(ErrorMessage = "InvalidBusinessStartTime")]
        public TimeSpan StartTime { get; set; } 

        [DataMember]
        [Required(ErrorMessage = "InvalidBusinessStartTime")]
        public TimeSpan EndTime { get; set; } 

        #endregion
        
        #region Object Handling

        // Equals()
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            BusinessTimeDefinition otherAttributes = obj as BusinessTimeDefinition;
            if (otherAttributes == null)
            {
                return false;
            }
            // TimeSpan.Equals compares tick counts, so a start of 8 hours equals a start of 480
            // minutes.
            if (otherAttributes.StartTime.Equals(StartTime) && otherAttributes.EndTime.Equals(EndTime))
            {
                return true;
            }
            return false;
        }

        // GetHashCode()
        public override int GetHashCode()
        {
            // An identical start and end produce identical hashes that XOR to 0. Swapping start
            // and end gives the same hash even though Equals tells the two apart.
            return StartTime.GetHashCode() ^ EndTime.GetHashCode(); 
        }

        #endregion

    }
}
