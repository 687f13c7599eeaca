/*
 * Thrown by the AES helpers when a length check or a native encrypt or decrypt call fails; it
 * carries no message.
 */
using System;

namespace Pritatro.Common.Communication
{
    #region class EncryptionDecrytionFailedException
    [Serializable]
    internal class EncryptionDecrytionFailedException : System.Exception
    {
        public EncryptionDecrytionFailedException() : base()
        {
        }
    }
    #endregion class EncryptionDecrytionFailedException
}
