/*
 * Holds a count for each HostJobState in a data-contract object and gives it value equality over
 * that map. Equals and GetHashCode both read only Categories.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common.HostJobManagement
{
    [DataContract]
    public class JobSummaryState
    {
        [DataMember]
        public IDictionary<HostJobState, int> Categories
        {
            get;
            set;
        }
        
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            JobSummaryState dataObj = obj as JobSummaryState;
            if (dataObj == null)
            {
                return false;
            }

            // Two maps are equal when both are null, or when both are set and give the same
            // key/count pairs in the same enumeration order. One null map against one set map is
            // unequal.
            return dataObj.Categories != null && Categories != null && dataObj.Categories.SequenceEqual(Categories)
                || dataObj.Categories == null && Categories == null;
        }

        public override int GetHashCode()
        {
            int hashCode = 0;
            if (Categories != null)
            {
                foreach (KeyValuePair<HostJobState, int> kvPair in Categories)
                {
                    // Each pair's hash is merged with bitwise OR, so a null or empty map hashes to
                    // 0.
                    hashCode |= kvPair.GetHashCode();
                }
            }

            return hashCode;
        }
    }
}
