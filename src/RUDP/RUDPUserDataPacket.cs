using CommonCommunicationError;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.RUDP.Helper;
using System;
using System.Collections.Generic;

namespace Pritatro.Common.Communication.RUDP
{
    /// <summary>
    /// Provides application-defined packet wrapper for ISSSLCommunicationProvider instance.
    /// </summary>
    internal class RUDPUserDataPacket
    {
        /// <summary>
        /// Raw fragments that make up this user message, shared with the caller; the constructor
        /// points each one back at this instance.
        /// </summary>
        private readonly List<RUDPPacket> _rawPacketList;

        /// <summary>
        /// Sets the AsyncResult for this packet
        /// </summary>
        public IAsyncResult AsyncResult
        {
            private get
            {
                return asyncResult;
            }

            set
            {
                asyncResult = value as AsynchronousResult<object[], int>;
            }
        }

        /// <summary>
        /// Sets the variable to notify the management classes to block any further process
        /// for the packet expired.
        /// </summary>
        public bool IsObsoletedPacket
        {
            private get
            {
                return isObsoletedPacket;
            }

            set
            {
                isObsoletedPacket = value;
                if (isObsoletedPacket)
                {
                    foreach (RUDPPacket p in _rawPacketList)
                    {
                        p.IsObsoletedPacket = true;
                    }
                }
            }
        }

        /// <summary>
        /// Determines if this packet is an integrated.
        /// </summary>
        /// <remarks>
        /// An integrated packet
        /// 1, Only has one raw packet without fragment flag;
        /// Or 2, Made up of more than one raw packets with sequence number growing by one
        /// and the last packet does NOT have fragment flag.
        /// </remarks>
        public bool IsIntegratedPacket
        {
            // Once the chain has been seen complete the result is cached, so later fragments never
            // trigger a rescan.
            get
            {
                if (isIntegratedPacket)
                {
                    return true;
                }

                // DEFAULT_SEQ_ACK_NUM (0) doubles as "no previous packet yet", so a fragment whose
                // sequence number is 0 restarts the run check instead of being compared.
                uint last = RUDPConstants.DEFAULT_SEQ_ACK_NUM;
                foreach (RUDPPacket packet in _rawPacketList)
                {
                    if (last == RUDPConstants.DEFAULT_SEQ_ACK_NUM)
                    {
                        last = packet.Header.SequenceNumber;
                    }
                    else
                    {
                        // A gap in sequence numbers means a fragment is still missing; the list is
                        // assumed sorted ascending before this is read.
                        if (packet.Header.SequenceNumber != (ushort)(last + 1))
                        {
                            return false;
                        }

                        last = packet.Header.SequenceNumber;
                    }

                    // The first packet without the FRG flag closes the message; packets after it
                    // are not examined.
                    if (packet.IsFragmentEnd)
                    {
                        isIntegratedPacket = true;
                        break;
                    }
                }

                // Reached without a fragment end, this returns false, which is also the result for
                // an empty list.
                return isIntegratedPacket;
            }

            private set
            {
                isIntegratedPacket = value;
            }
        }

        /// <summary>
        /// Gets the data length in current packet
        /// </summary>
        private int DataLen
        {
            get
            {
                int len = 0;
                // Sum of payload lengths; each fragment contributes at most 255 bytes because
                // PayloadLen is a byte.
                _rawPacketList.ForEach(delegate (RUDPPacket packet) { len += packet.PayloadData.PayloadLen; });
                return len;
            }
        }

        /// <summary>
        /// Gets the raw packet count
        /// </summary>
        private int RawPacketCount
        {
            get
            {
                if (_rawPacketList != null)
                {
                    return _rawPacketList.Count;
                }

                return 0;
            }
        }

        /// <summary>
        /// Orders fragments by sequence number so IsIntegratedPacket can check for a contiguous
        /// run; sequence wraparound is not taken into account.
        /// </summary>
        private void SortIncomingPacket()
        {
            _rawPacketList.Sort(delegate (RUDPPacket p1, RUDPPacket p2)
            {
                return p1.Header.SequenceNumber.CompareTo(p2.Header.SequenceNumber);
            });
        }

        /// <summary>
        /// Populates an array of bytes with the serialized form of each member within the current instance
        /// </summary>
        /// <param name="buff">The byte array that will receive the serialized data</param>
        /// <param name="offset">The index at which to begin writing bytes to the buffer</param>
        /// <param name="size">The remaining size of the buffer after the offset value</param>
        /// <returns>The number of bytes written to the buffer</returns>
        /// <exception cref="CommonCommunicationException">Any error occurs during the serialization</exception>
        public int Serialze(byte[] buff, int offset, int size)
        {
            // Starting offset is kept so the return value is the byte count written, not the end
            // index.
            int writeLen = offset;
            // The whole message must fit; nothing is written when the buffer is too small.
            if (size < DataLen)
            {
                // Buffer size is not big enough
                throw new CommonCommunicationException(CommonCommunicationErrorCode.BufferTooSmall);
            }

            _rawPacketList.ForEach(delegate (RUDPPacket packet)
            {
                // Copies only PayloadLen bytes of each fragment, in list order, so fragments must
                // be sorted first.
                Array.Copy(packet.Data, 0, buff, offset, packet.PayloadData.PayloadLen);
                offset += packet.PayloadData.PayloadLen;
            });

            return offset - writeLen;
        }

        /// <summary>
        /// Indicates the sending failed status of the packet
        /// </summary>
        public void SetTransmissionFailed()
        {
            // Async Event notification
            asyncResult.SetAsFailed(0);

            // Removes the packet from outgoing queue.
            _connection.RemoveOutgoingUserData(this);
        }

        /// <summary>
        /// Indicates the sending completed status of this packet
        /// </summary>
        public void CheckForSendCompleted()
        {
            // Completion is reported only once every fragment has been acknowledged; each ACK
            // calls this again.
            bool bAllRawPacketsACK = true;
            foreach (RUDPPacket packet in _rawPacketList)
            {
                if (!packet.IsACKed)
                {
                    // Found an unACKed packet
                    bAllRawPacketsACK = false;
                    break;
                }
            }

            if (bAllRawPacketsACK)
            {
                // Async Event notification
                asyncResult.SetAsCompleted(DataLen);

                // Removes the packet from outgoing queue.
                _connection.RemoveOutgoingUserData(this);
            }
        }

        /// <summary>
        /// Initializes a new instance of the RUDPUserDataPacket class to form a user packet instance by RUDPPackets.
        /// </summary>
        /// <param name="packetList">List of RUDPPackets</param>
        /// <param name="connection">Current RUDPConnection instance</param>
        public RUDPUserDataPacket(List<RUDPPacket> packetList, RUDPConnection connection)
        {
            _connection = connection;
            _rawPacketList = packetList;
            // Back-links let each fragment route its ACK or failure to this message.
            foreach (RUDPPacket packet in packetList)
            {
                packet.UserDataPacket = this;
            }
        }

        private Pritatro.Common.Communication.RUDP.Helper.AsynchronousResult<object[], int> asyncResult;
        private readonly RUDPConnection _connection;
        private bool isObsoletedPacket;
        private bool isIntegratedPacket;
    }
}
