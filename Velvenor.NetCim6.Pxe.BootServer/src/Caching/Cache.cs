using System;

namespace Velvenor.NetCim6.Pxe.BootServer.Caching
{
    /// <summary>
    /// Process-wide store of values that expire after a given time; an expired value reads as null.
    /// It keeps them in the server core's cache (015's Cache and CacheItem, linked), by the key's text.
    /// </summary>
    public class Cache
    {
        public static Cache Instance { get; } = new Cache();

        public object this[object key]
        {
            get { return Core.Cache.Instance[key.ToString()]; }
        }

        public void Insert(object key, object value, TimeSpan expirationTime)
        {
            Core.Cache.Instance.Insert(key.ToString(), value, DateTime.Now.Add(expirationTime), TimeSpan.Zero);
        }
    }
}
