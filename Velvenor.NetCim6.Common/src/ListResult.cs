using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common
{
    /// <summary>
    /// One page of a list call with the counts before paging.
    /// </summary>
    [DataContract]
    public class ListResult<T>
    {
        [DataMember]
        public ICollection<T> Items { get; set; }

        [DataMember]
        public int NumItemsTotal { get; set; }

        [DataMember]
        public int NumItemsFiltered { get; set; }
    }

    /// <summary>
    /// Orders a list call by one property.
    /// </summary>
    [DataContract]
    public class OrderDefinition<T>
    {
        [DataMember]
        public T PropertyName { get; set; }

        [DataMember]
        public SortOrder SortOrder { get; set; }
    }
}
