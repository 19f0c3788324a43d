/*
 * In-memory key/value cache shared through Instance, with an absolute and a sliding expiry per
 * item. All access locks the dictionary, and expiry is checked lazily when an item is read.
 */
namespace Velvenor.NetCim6.Core
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Process-wide store of cache items. An expired item is dropped when it is read.
    /// </summary>
    class Cache
    {
        private readonly Dictionary<string, CacheItem> items = new Dictionary<string, CacheItem>();

        public static Cache Instance { get; } = new Cache();

        public object this[string key]
        {
            get
            {
                lock (items)
                {
                    CacheItem item;
                    if (!items.TryGetValue(key, out item))
                        return null;

                    // Example: with a sliding time of 10 minutes, an item last read 12 minutes ago
                    // is removed and null is returned. A sliding time of zero or less disables
                    // that check.
                    var now = DateTime.Now;
                    // An expiration date given in UTC is compared with UTC, any other with local time.
                    if ((item.ExpirationDate.Kind == DateTimeKind.Utc ? DateTime.UtcNow : now) > item.ExpirationDate
                        || (item.SlidingExpirationTime > TimeSpan.Zero && now - item.LastAccessTime > item.SlidingExpirationTime))
                    {
                        items.Remove(key);
                        return null;
                    }

                    // Each successful read restarts the sliding window.
                    item.LastAccessTime = now;
                    return item.ItemValue;
                }
            }
        }

        public void Insert(string key, object value, DateTime absoluteExpiration, TimeSpan slidingExpiration)
        {
            lock (items)
                items[key] = new CacheItem(value, absoluteExpiration, slidingExpiration);
        }

        public void Remove(string key)
        {
            lock (items)
                items.Remove(key);
        }

        public void Clear()
        {
            lock (items)
                items.Clear();
        }
    }
}
