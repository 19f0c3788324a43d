/*
 * Filters hardware types by name only, with null meaning no criterion. The filter is valid only
 * when a name is set, and two filters are equal when their names compare equal.
 */
using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common.HardwareTypeManagement
{
    [DataContract]
    public class HardwareTypeFilter : AbstractFilter
    {
        [DataMember]
        public string Name { get; set; }

        public override void Clear()
        {
            this.Name = null;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            HardwareTypeFilter hardwareTypeFilter = obj as HardwareTypeFilter;
            if (hardwareTypeFilter == null)
            {
                return false;
            }

            return string.Compare(hardwareTypeFilter.Name, this.Name) == 0;
        }

        public override int GetHashCode()
        {
            // A null name hashes to 0, which matches Equals treating two null names as equal.
            if (this.Name == null)
            {
                return 0;
            }

            return this.Name.GetHashCode();
        }

        protected override bool CheckIsValid()
        {
            return (this.Name != null);
        }
    }
}
