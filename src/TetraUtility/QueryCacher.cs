using System;
using System.Collections.Generic;

namespace Pritatro.Common.Communication.TetraUtility
{
    /// <summary>
    /// Query result cacher. That can reduce times of SQL querying request.
    /// Because querying is time-consumed. So we save querying result in dictionary.
    /// Set maxmum cache number to control memory cost. If cacheing number is greater than this maximum number, front cached result will be cleared.
    /// </summary>
    public class QueryCacher
    {
        /// <summary>
        /// cacheQueue records insertion order for eviction. A key that is stored again is queued
        /// again, so the queue can hold duplicates.
        /// </summary>
        private Dictionary<string, object> cacheMap = new Dictionary<string, object>();
        private Queue<string> cacheQueue = new Queue<string>();
        private object locker = new object();
        private int maxCacheNum;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="maxCacheNum">Max number of cache entries.</param>
        public QueryCacher(int maxCacheNum)
        {
            this.maxCacheNum = maxCacheNum;
        }

        /// <summary>
        /// Get cached result by key.
        /// </summary>
        /// <param name="key">Query key.</param>
        /// <returns>Cached object.Null if not exist.</returns>
        public Object GetCache(String key)
        {
            lock (locker)
            {
                // Null or empty keys are never stored, so they always miss.
                if (String.IsNullOrEmpty(key))
                {
                    return null;
                }

                if (cacheMap.ContainsKey(key))
                {
                    object obj = cacheMap[key];
                    ICloneable cloneableObj = obj as ICloneable;
                    if (cloneableObj != null)
                    {
                        return cloneableObj.Clone();
                    }
                    else
                    {
                        return obj;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Get cached result by key format and key arguments.  
        /// </summary>
        /// <param name="keyFormat"></param>
        /// <param name="keys"></param>
        /// <returns>Cached object.Null if not exist.</returns>
        public Object GetCache(String keyFormat, params Object[] keys)
        {
            return GetCache(String.Format(keyFormat, keys));
        }

        /// <summary>
        /// Cache the result for valuetype.
        /// This is for valuetype object. It will not clone value.
        /// </summary>
        /// <param name="key">Cached key.</param>
        /// <param name="value">Cached value.</param>
        public void DoCache(String key, ValueType value)
        {
            DoCacheImp(key, value);
        }

        /// <summary>
        /// Cache the result for object which implement ICloneable interface.
        /// This is for object instance. It will clone a new object to cache.
        /// </summary>
        /// <param name="key">Cached key.</param>
        /// <param name="value">Cached value.</param>
        public void DoCache(String key, ICloneable value)
        {
            this.DoCacheImp(key, value.Clone());
        }

        /// <summary>
        /// Cache the result for valuetype with keys.
        /// </summary>
        /// <param name="value">Cached value.</param>
        /// <param name="keyFormat">Cached key fromat. String.Format(keyFormat, keys.</param>
        /// <param name="keys">Key arguments.</param>
        public void DoCache(ValueType value, String keyFormat, params Object[] keys)
        {
            DoCacheImp(value, keyFormat, keys);
        }

        /// <summary>
        /// Cache the result for object which implement ICloneable interface with keys.
        /// </summary>
        /// <param name="value">Cached value.</param>
        /// <param name="keyFormat">Cached key fromat. String.Format(keyFormat, keys.</param>
        /// <param name="keys">Key arguments.</param>
        public void DoCache(ICloneable value, String keyFormat, params Object[] keys)
        {
            // A null value is skipped here; the key-only ICloneable overload does not check for
            // null.
            if (value == null)
            {
                return;
            }

            DoCacheImp(value.Clone(), keyFormat, keys);
        }

        private void DoCacheImp(String key, object value)
        {
            lock (locker)
            {
                if (String.IsNullOrEmpty(key))
                {
                    return;
                }

                // Evicts at most one entry per insert, and only once the count exceeds
                // maxCacheNum. With a maximum of 2, the map can hold 3 entries before the oldest
                // goes. If the evicted key was stored again later, its newer value is removed as
                // well.
                if (cacheQueue.Count > maxCacheNum)
                {
                    cacheMap.Remove(cacheQueue.Peek());
                    cacheQueue.Dequeue();
                }

                // Overwriting a key keeps its earlier queue entry, so its eviction follows its
                // first insertion.
                cacheMap[key] = value;
                cacheQueue.Enqueue(key);
            }
        }

        private void DoCacheImp(object value, String keyFormat, params Object[] keys)
        {
            DoCacheImp(String.Format(keyFormat, keys), value);
        }
    }
}
