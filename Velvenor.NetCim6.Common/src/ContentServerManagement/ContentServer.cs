/*
 * Extends ContentServerAttributes with stored identity: an ID, a creation time, a count of
 * referencing host groups and a package distribution state. Equals first runs the base comparison
 * of names, SSL flags, description and business time, and then compares these four fields. The
 * hash XORs the base hash with the hash of each field.
 */
using System;
using System.Runtime.Serialization;
using Velvenor.NetCim6.Common.PackageManagement;

namespace Velvenor.NetCim6.Common.ContentServerManagement
{

    [DataContract]
    public class ContentServer : ContentServerAttributes
    {

        #region Properties

        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public DateTime CreationTime { get; set; }

        [DataMember]
        public int ReferencedHostGroups { get; set; }

        [DataMember]
        public PackageDistributionSummaryState PackageDistributionState { get; set; }


        #endregion

        #region Object Handling

        // Equals()
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            ContentServer otherContentServer = obj as ContentServer;
            if (otherContentServer == null)
            {
                return false;
            }
            // ReferencedHostGroups takes part in equality, so two snapshots of the same server
            // with different counts are unequal.
            return base.Equals(obj) &&
                   otherContentServer.ID == ID &&
                   otherContentServer.CreationTime == CreationTime &&
				   otherContentServer.ReferencedHostGroups == ReferencedHostGroups &&
                   otherContentServer.PackageDistributionState == PackageDistributionState;
        }

        // GetHashCode()
        public override int GetHashCode()
        {
            // Every field used in Equals feeds the hash, which keeps equal objects at equal
            // hashes.
            return base.GetHashCode() ^
                   ID.GetHashCode() ^
                   CreationTime.GetHashCode() ^
				   ReferencedHostGroups.GetHashCode() ^
				   PackageDistributionState.GetHashCode();
        }

        #endregion

    }

}
