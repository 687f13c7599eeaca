/*
 * Process-wide cache of at most five user passwords, reached through Instance and guarded by a
 * lock on the queue. Adp replaces the whole cache and Cdp empties it. Aca looks up the user
 * password that belongs to a reader password, using CPAUtil's matching rule.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pritatro.Common.Communication.TetraUtility
{
    /// <summary>
    /// Represents reader password cache.
    /// </summary>
    public class Rpm
    {
        #region Members

        public static readonly int maxQuenSize = 5;
        public static readonly int MaxAuthenTimes = 10;
        /// <summary>
        /// Static initializers run in textual order, so maxQuenSize is already 5 when this
        /// constructor sizes the queue.
        /// </summary>
        static Rpm _instance = new Rpm();
        /// <summary>
        /// The constructor argument is only an initial capacity; Adp enforces the limit of five.
        /// </summary>
        private Queue<byte[]> passwordCache = new Queue<byte[]>(maxQuenSize);
        #endregion

        #region Interface

        public static Rpm Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// Default usp password, from password cache queue.
        /// </summary>
        public byte[] dfRp
        {
            get
            {
                lock (this.passwordCache)
                {
                    // The most recently added entry, or null when the cache is empty.
                    return this.passwordCache.LastOrDefault();
                }
            }
        }

        /// <summary>
        /// Clean password cache.
        /// </summary>
        public void Cdp()
        {
            lock (this.passwordCache)
            {
                this.passwordCache.Clear();
            }
        }

        public int GetCaCount()
        {
            lock (this.passwordCache)
            {
                return this.passwordCache.Count;
            }
        }

        /// <summary>
        /// Add password to cache. 
        /// </summary>
        /// <param name="usrpList"></param>
        public void Adp(List<byte[]> usrpList)
        {
            // A null or empty list leaves the current cache intact rather than clearing it.
            if (usrpList == null || usrpList.Count == 0)
            {
                return;
            }

            lock (this.passwordCache)
            {
                // Earlier contents are discarded, not merged. From a longer list only the last
                // five survive, e.g. seven entries keep the third through seventh.
                this.passwordCache.Clear();
                foreach (byte[] usrp in usrpList)
                {
                    while (this.passwordCache.Count >= Rpm.maxQuenSize)
                    {
                        this.passwordCache.Dequeue();
                    }

                    this.passwordCache.Enqueue(usrp);
                }
            }
        }

        /// <summary>
        /// Find match usp by Rp
        /// </summary>
        /// <param name="rpp"></param>
        /// <param name="upp"></param>
        public void Aca(byte[] rpp, ref byte[] upp)
        {
            if (rpp == null || CPAUtil.IsEmptyPassword(rpp))
            {
                return;
            }

            // A reciprocating reader password skips the lookup; upp is only created, as 32 zero
            // bytes, when it is null.
            if (this.IsReciprocatingPassword(rpp))
            {
                if (upp == null)
                {
                    upp = new byte[CPAUtil.rppByteLen];
                }
                return;
            }

            lock (this.passwordCache)
            {
                // Scans oldest to newest. The first entry equal to bytes 8 to 39 of rpp is copied
                // into upp, which gets 32 zero bytes first if null; with no match upp is left as
                // passed.
                foreach (byte[] cachedRpp in this.passwordCache)
                {
                    if (CPAUtil.IsRpMatchUsp(rpp, cachedRpp))
                    {
                        if (upp == null)
                        {
                            upp = new byte[CPAUtil.rppByteLen];
                        }
                        if (cachedRpp == null || upp == null)
                        {
                            return;
                        }
                        Array.Copy(cachedRpp, upp, upp.Length);
                        return;
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Same rule as in CPAUtil: null or all-zero counts as reciprocating, otherwise a zero
        /// first byte does not, and any other first byte must have bit 1 clear.
        /// </summary>
        bool IsReciprocatingPassword(byte[] rpp)
        {
            if (rpp == null || CPAUtil.IsEmptyPassword(rpp))
            {
                return true;
            }

            byte bt = rpp[0];
            if (bt == 0)
            {
                return false;
            }

            return (bt & 0x2) == 0;
        }
    }
}
