/*
 * Collection that keeps item names unique regardless of case. The check runs in InsertItem, which
 * Collection<T> uses for both Add and Insert.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace Velvenor.NetCim6.Common
{
    /// <summary>
    /// A list whose items' names are unique, ignoring case; adding a taken name throws
    /// ArgumentException.
    /// </summary>
    [CollectionDataContract]
    public class UniqueNamingList<T> : Collection<T> where T : INamingContainer
    {
        /// <summary>
        /// Adds the items one at a time, so a duplicate throws after the items before it were
        /// already added. For example, adding 'Win10' then 'WIN10' keeps only the first.
        /// </summary>
        public void AddRange(IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                Add(item);
            }
        }

        protected override void InsertItem(int index, T item)
        {
            if (this.Any(x => string.Equals(x.Name, item.Name, StringComparison.InvariantCultureIgnoreCase)))
            {
                throw new ArgumentException(string.Format("Name '{0}' is not unique", item.Name));
            }

            base.InsertItem(index, item);
        }
    }
}
