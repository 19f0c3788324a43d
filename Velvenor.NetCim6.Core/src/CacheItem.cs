/*
 * Pairs a cached object with its creation time, last access time, absolute expiry date and sliding
 * expiry span. The constructors only decide which of these to fill, and nothing here checks expiry
 * or refreshes the access time.
 */
namespace Velvenor.NetCim6.Core
{
    using System;

    class CacheItem
    {
        private object itemValue;
        private DateTime createdDate = DateTime.Now;
        /// <summary>
        /// MaxValue stays in place whenever a constructor is given no absolute date or span for it.
        /// </summary>
        private DateTime expirationDate = DateTime.MaxValue;
        private TimeSpan slidingExpirationTime;
        private DateTime lastAccessTime = DateTime.Now;

        public CacheItem(object itemValue)
        {
            this.itemValue = itemValue;
        }

        public CacheItem(object itemValue, DateTime expirationDate)
            : this(itemValue)
        {
            this.expirationDate = expirationDate;
        }

        public CacheItem(object itemValue, TimeSpan expirationTime)
        {
            this.itemValue = itemValue;
            // Field initializers have already set createdDate, so a creation time of 10:00 plus 30
            // minutes gives 10:30. A span that reaches past DateTime.MaxValue makes Add throw.
            expirationDate = createdDate.Add(expirationTime);
        }

        public CacheItem(object itemValue, TimeSpan expirationTime, bool slidingExpiration)
        {
            this.itemValue = itemValue;
            // Sliding mode stores the span only and leaves expirationDate at MaxValue.
            if (slidingExpiration)
            {
                slidingExpirationTime = expirationTime;
            }
            else
            {
                expirationDate = createdDate.Add(expirationTime);
            }
        }

        public CacheItem(object itemValue, DateTime expirationDate, TimeSpan slidingExpirationTime)
            : this(itemValue, expirationDate)
        {
            this.slidingExpirationTime = slidingExpirationTime;
        }

        public object ItemValue
        {
            get { return itemValue; }
            set { itemValue = value; }
        }

        public DateTime CreatedDate
        {
            get { return createdDate; }
            set { createdDate = value; }
        }

        public DateTime ExpirationDate
        {
            get { return expirationDate; }
            set { expirationDate = value; }
        }

        public TimeSpan SlidingExpirationTime
        {
            get { return slidingExpirationTime; }
            set { slidingExpirationTime = value; }
        }

        public DateTime LastAccessTime
        {
            get { return lastAccessTime; }
            set { lastAccessTime = value; }
        }
    }
}
