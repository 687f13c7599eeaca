/*
 * Decides whether an encrypted home MCC may be decrypted, based on a reader password (ARP, rpp)
 * and a user password (DUP, upp). AMC returns the MCC unchanged unless MCCConverter reports it as
 * encrypted. Even then, it decrypts only if the reader password counts as reciprocating, or if
 * bytes 8 to 39 of the reader password equal the user password. Rpm uses the same byte checks when
 * it searches its cache.
 */
using System;
using System.Linq;

namespace Pritatro.Common.Communication.TetraUtility
{
    /// <summary>
    /// Utility for calculate authenticate keys. 
    /// </summary>
    public static class CPAUtil
    {
        #region Members

        public static readonly int maxQuenSize = 5;
        /// <summary>
        /// Together with rppHeadByteLen this means a reader password must hold at least 40 bytes,
        /// or Array.Copy in CreateCAPasswordFromRP throws ArgumentException.
        /// </summary>
        public static readonly int rppByteLen = 32;
        public static readonly int rppHeadByteLen = 8;
        public static readonly int MaxAuthenTimes = 10;

        #endregion

        #region Interface

        /// <summary>
        /// HomeMcc
        /// </summary>
        /// <param name="ARP"></param>
        /// <param name="DUP"></param>
        /// <param name="homeMcc"></param>
        /// <returns></returns>
        public static uint AMC(byte[] ARP, byte[] DUP, int homeMcc)
        {
            // -1 means no MCC; the cast returns it as 0xFFFFFFFF without asking MCCConverter.
            if (homeMcc == -1) return (uint)homeMcc;

            if (!MCCConverter.IsHomeMccEncrypted((uint)homeMcc))
            {
                return (uint)homeMcc;
            }

            // A null or all-zero ARP also counts as reciprocating, so it decrypts with no
            // comparison against DUP.
            if (IsReciprocatingPassword(ARP))
            {
                return MCCConverter.DecrypteHomeMcc((uint)homeMcc);
            }
            else if (DUP != null && ARP != null && IsRpMatchUsp(ARP, DUP))
            {
                return MCCConverter.DecrypteHomeMcc((uint)homeMcc);
            }
            else
            {
                return (uint)homeMcc;
            }
        }

        public static bool IsRpMatchUsp(byte[] rpp, byte[] upp)
        {
            // A missing or all-zero reader password matches any user password, including null.
            if (rpp == null || IsEmptyPassword(rpp))
            {
                return true;
            }

            if (upp == null)
            {
                return false;
            }

            return IsArrayEqual(CreateCAPasswordFromRP(rpp), upp);
        }

        public static byte[] CreateCAPasswordFromRP(byte[] rpp)
        {
            if (rpp == null)
            {
                return null;
            }

            byte[] result = new byte[rppByteLen];
            Array.Copy(rpp, rppHeadByteLen, result, 0, rppByteLen);
            return result;
        }

        static bool IsReciprocatingPassword(byte[] rpp)
        {
            if (rpp == null || IsEmptyPassword(rpp))
            {
                return true;
            }

            // For a non-empty array a zero first byte gives false; otherwise bit 1 decides, e.g.
            // 0x01 gives true, 0x02 and 0x03 give false.
            byte bt = rpp[0];
            if (bt == 0)
            {
                return false;
            }

            return (bt & 0x2) == 0;
        }

        static bool IsArrayEqual(byte[] upp, byte[] caPassword)
        {
            if (upp == null && caPassword == null)
            {
                return true;
            }

            if (upp == null || caPassword == null)
            {
                return false;
            }

            if (upp.Length != caPassword.Length)
            {
                return false;
            }

            for (int i = 0; i < upp.Length; i++)
            {
                if (caPassword[i] != upp[i])
                {
                    return false;
                }
            }

            return true;
        }

        public static bool IsEmptyPassword(byte[] buf)
        {
            // An empty array also counts as empty, since Any finds no non-zero byte.
            return buf == null || !buf.Any(x => x != 0);
        }
        #endregion
    }
}
