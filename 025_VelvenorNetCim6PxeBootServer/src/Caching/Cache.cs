using System;
using System.Collections.Generic;
using Velvenor.NetCim6.Core;

namespace Velvenor.NetCim6.Pxe.BootServer.Caching
{
    /// <summary>
    /// Process-wide store of values that expire after a given time; an expired value reads as null
    /// and is dropped. The items are the server core's CacheItem (015, linked).
    /// </summary>
    public class Cache
    {
        private readonly Dictionary<object, CacheItem> items = new Dictionary<object, CacheItem>();

        public static Cache Instance { get; } = new Cache();

        public object this[object key]
        {
            get
            {
                lock (items)
                {
                    CacheItem item;
                    if (!items.TryGetValue(key, out item))
                        return null;

                    if (DateTime.Now > item.ExpirationDate)
                    {
                        items.Remove(key);
                        return null;
                    }

                    return item.ItemValue;
                }
            }
        }

        public void Insert(object key, object value, TimeSpan expirationTime)
        {
            lock (items)
                items[key] = new CacheItem(value, expirationTime);
        }
    }
}
