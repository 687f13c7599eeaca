using Pritatro.Common.Communication.CommonUtil;
using System;

namespace Pritatro.Common.Communication.RUDP
{
    /// <summary>
    /// A singleton class to provide not-repeated sequence number for RUDPPacket instance. 
    /// </summary>
    internal class SequenceNumberGenerator : SingletonBase<SequenceNumberGenerator>
    {
        private const ushort SEQ_NUM_MIN = 0;
        private const ushort SEQ_NUM_MAX = 65535;

        /// <summary>
        /// Single Random instance; Random is not thread-safe, so concurrent callers of INIT_SENT
        /// may share state.
        /// </summary>
        private readonly Random _randomGenerator = new Random();
        public SequenceNumberGenerator(){}

        /// <summary>
        /// Initial sequence number
        /// </summary>
        public ushort INIT_SENT
        {
            get
            {
                // Modulo 65535 gives 0..65534, so 65535 is never produced as an initial number.
                return (ushort)(_randomGenerator.Next() % SEQ_NUM_MAX);
            }
        }
    }
}
