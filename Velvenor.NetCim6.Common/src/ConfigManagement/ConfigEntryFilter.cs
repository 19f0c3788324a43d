/*
 * Acts as a filter with no criteria for config entry queries: it is always valid, Clear has
 * nothing to reset, and any two instances are equal.
 */
using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common.ConfigManagement
{
    
    [DataContract]
    public class ConfigEntryFilter : AbstractFilter
    {

        #region AbstractFilter-Implementation

        //
        // Clear
        //
        public override void Clear()
        {
        }

        //
        // Equals
        //
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (!(obj is ConfigEntryFilter))
            {
                return false;
            }
            // With no fields to compare, every ConfigEntryFilter equals every other one, which is
            // consistent with the constant hash of 0.
            return true;
        }

        // GetHashCode()
        public override int GetHashCode()
        {
            return 0;
        }

        //
        // CheckIsValid
        //
        protected override bool CheckIsValid()
        {
            // No criterion can be missing, so the filter is valid as constructed.
            return true;
        }

        #endregion

    }

}
