/*
 * Runs per-connection flow control for a reliable UDP link using four packet lists, each guarded
 * by its own reader-writer lock: queued outgoing, sent-but-unacknowledged outgoing, received
 * incoming, and received-but-unacknowledged incoming. Send moves packets from the queue onto the
 * wire while the unacknowledged outgoing count stays below the sliding window, and puts a pending
 * incoming acknowledgement on each packet where one exists. Receive matches ACKs against
 * unacknowledged outgoing packets, which frees window slots, and then calls Send again to drain
 * the queue. Timer callbacks resend or fail overdue packets and send delayed ACKs, while
 * CheckForIntegratedIncomingPacket joins consecutive incoming fragments into one user message.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Linq;

using Pritatro.Common.Communication.CommonUtil;
using CommonCommunicationError;

namespace Pritatro.Common.Communication.RUDP {
    internal class RUDPFlowControl {
        private RUDPConnection _connection;
        private RUDPConfigParams _configuration;

        /* Outgoing poacket queue. */
        private readonly ReaderWriterLockSlim _outgoingPacketsLock = new ReaderWriterLockSlim();
        /// <summary>
        /// Packets waiting for a free window slot; Send takes them from the front, so order here is
        /// transmission order.
        /// </summary>
        private readonly List<RUDPPacket> _outgoingPacketList = new List<RUDPPacket>();

        /* Locked Outgoing packet will be sliding window size. */
        private readonly ReaderWriterLockSlim _unacknowledgeOutgoingPacketsLock = new ReaderWriterLockSlim();
        /// <summary>
        /// Sent non-ACK packets awaiting acknowledgement; Send subtracts its count from the window,
        /// and the retransmission timer scans it.
        /// </summary>
        private readonly List<RUDPPacket> _unacknowledgeOutgoingPacketList = new List<RUDPPacket>();

        /* Incoming packet queue. */
        private readonly ReaderWriterLockSlim _incomingPacketsLock = new ReaderWriterLockSlim();
        /// <summary>
        /// Received packets kept for reassembly; the same objects are also in the unacknowledged
        /// incoming list, so setting IsACKed through either list is seen by both.
        /// </summary>
        private readonly List<RUDPPacket> _incomingPacketList = new List<RUDPPacket>();

        /* Locked Incoming packet will less than flow window size. */
        private readonly ReaderWriterLockSlim _unacknowledgeIncomingPacketsLock = new ReaderWriterLockSlim();
        /// <summary>
        /// Received packets still needing an acknowledgement, either carried on an outgoing packet
        /// by Send or sent by the delayed-ACK timer.
        /// </summary>
        private readonly List<RUDPPacket> _unacknowledgeIncomingPacketList = new List<RUDPPacket>();

        /* Serialises the window check and transmission in Send. */
        private readonly object _sendLock = new object();


        /* Timers. */
        private readonly RUDPTimerPool _rudpTimerPool;
        private readonly RUDPTimerController _timeController;

        /* Sliding window size. */
        private readonly int slidingWindowSize = RUDPConstants.RUDP_DEFAULT_SLIDING_WIN_SIZE;

        public RUDPFlowControl(RUDPConnection connection, RUDPConfigParams configuration,
            RUDPTimerController timeController) {
            this._connection = connection;
            this._configuration = configuration;
            this._timeController = timeController;
            // The pool is given this instance, so its timers can run the retransmission and
            // delayed-ACK callbacks below.
            this._rudpTimerPool = new RUDPTimerPool(this._configuration, this, this._timeController);
            this.slidingWindowSize = configuration.SynNegociateParameters.maximal_number_of_outstanding_unacknowledged_fragment;
        }

        public void ResetInactivityTimer() => this._rudpTimerPool.ResetInactivityTimer();

        public void StartInactivityTimer() => this._rudpTimerPool.StartInactivityTimer();

        /// <summary>
        /// Replaces the configuration used for retry and delayed-ACK timing and passes it to the
        /// timer pool; the sliding window keeps the size taken in the constructor.
        /// </summary>
        public void SetConfigParams(RUDPConfigParams configuration) {
            this._configuration = configuration;
            this._rudpTimerPool.UpdateConfigParams(configuration);
        }

        private int UnacknowledgePacketNumber => _unacknowledgeOutgoingPacketList.Count;

        private int IncomingPacketNumber => _incomingPacketList.Count;

        private int OutgoingPacketNumber => _outgoingPacketList.Count;

        public RUDPConnection Connection {
            get => _connection;
            private set => _connection = value;
        }

        /// <summary>
        /// Adds the same packet to both incoming lists while holding both write locks, taken
        /// incoming first, so reassembly and acknowledgement track one object.
        /// </summary>
        public void AddIncomingPacket(RUDPPacket packet) {
            TraceLogger.Instance.WriteVerbose("Received Incoming DATA Packet...");

            _incomingPacketsLock.EnterWriteLock();
            _unacknowledgeIncomingPacketsLock.EnterWriteLock();
            try {
                _incomingPacketList.Add(packet);
                _unacknowledgeIncomingPacketList.Add(packet);
            }
            finally {
                _incomingPacketsLock.ExitWriteLock();
                _unacknowledgeIncomingPacketsLock.ExitWriteLock();
            }
        }

        private void RemoveIncomingPacket(RUDPPacket packet) {
            _incomingPacketsLock.EnterWriteLock();
            try {
                _incomingPacketList.Remove(packet);
            }
            finally {
                _incomingPacketsLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Drops the first count packets, which after sorting are the fragments just returned by
        /// CheckForIntegratedIncomingPacket; a zero or negative count does nothing.
        /// </summary>
        private void RemoveIncomingPacketRange(int count) {
            if (count <= 0) {
                return;
            }

            _incomingPacketsLock.EnterWriteLock();
            try {
                _incomingPacketList.RemoveRange(0, count);
            }
            finally {
                _incomingPacketsLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Returns the oldest incoming packet not yet acknowledged and marks it acknowledged at
        /// once, so the delayed-ACK timer will not acknowledge it again; returns null when none is
        /// pending. Send holds the list's lock in read mode here, which is enough because only a
        /// packet flag changes, not the list.
        /// </summary>
        private RUDPPacket GetTheFirstUnackedIncomingPacket() {
            RUDPPacket packet = null;

            if (_unacknowledgeIncomingPacketList.Count <= 0) {
                return null;
            }

            foreach (RUDPPacket p in _unacknowledgeIncomingPacketList) {
                if (!p.IsACKed) {
                    p.IsACKed = true;
                    packet = p;
                    break;
                }
            }

            return packet;
        }

        private void AddOutgoingPacket(RUDPPacket packet) {
            _outgoingPacketsLock.EnterWriteLock();
            try {
                _outgoingPacketList.Add(packet);
            }
            finally {
                _outgoingPacketsLock.ExitWriteLock();
            }
        }
        
        private void AddOutgoingPacketRange(List<RUDPPacket> packetList) {
            _outgoingPacketsLock.EnterWriteLock();
            try {
                _outgoingPacketList.AddRange(packetList);
            }
            finally {
                _outgoingPacketsLock.ExitWriteLock();
            }
        }

        private void RemoveOutgoingPacket(RUDPPacket packet) {
            _outgoingPacketsLock.EnterWriteLock();
            try {
                _outgoingPacketList.Remove(packet);
            }
            finally {
                _outgoingPacketsLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Takes no lock itself: the caller must hold the unacknowledged outgoing write lock, as
        /// Send does around MoveFromOutgoing2Unknowledge.
        /// </summary>
        private void AddUnknowledgeOutgoingPacket(RUDPPacket packet) {
            TraceLogger.Instance.WriteInfo("RUDP: Add unacked outgoing packet=<{0:X}>..", packet.Header.SequenceNumber);
            _unacknowledgeOutgoingPacketList.Add(packet);
        }

        /// <summary>
        /// Also records the removed packet's sequence number as LAST_SENT_SEQN, which
        /// CheckForWindow uses as the upper bound when classifying repeated ACKs.
        /// </summary>
        private void RemoveUnknowledgeOutgoingPacket(RUDPPacket packet) {
            _unacknowledgeOutgoingPacketsLock.EnterWriteLock();
            try
            {
                _unacknowledgeOutgoingPacketList.Remove(packet);
                _connection.LAST_SENT_SEQN = packet.Header.SequenceNumber;
            }
            finally
            {
                _unacknowledgeOutgoingPacketsLock.ExitWriteLock();
            }
        }

        private void AddUnknowledgeIncomingPacket(RUDPPacket packet) {
            _unacknowledgeIncomingPacketsLock.EnterWriteLock();
            try {
                _unacknowledgeIncomingPacketList.Add(packet);
            }
            finally {
                _unacknowledgeIncomingPacketsLock.ExitWriteLock();
            }
        }

        private void RemoveUnknowledgeIncomingPacket(RUDPPacket packet) {
            _unacknowledgeIncomingPacketsLock.EnterWriteLock();
            try {
                _unacknowledgeIncomingPacketList.Remove(packet);
            }
            finally {
                _unacknowledgeIncomingPacketsLock.ExitWriteLock();
            }
        }

        private void MoveFromOutgoing2Unknowledge(RUDPPacket packet) {
            TraceLogger.Instance.WriteInfo("RUDP: move packet=<{0:X}> from outgoing to unacked list.", packet.Header.SequenceNumber);
            RemoveOutgoingPacket(packet);
            AddUnknowledgeOutgoingPacket(packet);
        }

        private void MoveFromIncoming2Unknowledge(RUDPPacket packet) {
            RemoveIncomingPacket(packet);
            AddUnknowledgeIncomingPacket(packet);
        }

        /// <summary>
        /// Empties all four lists while holding every write lock, so no sender, receiver or timer
        /// callback sees a half-cleared state.
        /// </summary>
        public void Clean() {
            _incomingPacketsLock.EnterWriteLock();
            _unacknowledgeIncomingPacketsLock.EnterWriteLock();
            _unacknowledgeOutgoingPacketsLock.EnterWriteLock();
            _outgoingPacketsLock.EnterWriteLock();

            try {
                _outgoingPacketList.Clear();
                _incomingPacketList.Clear();
                _unacknowledgeIncomingPacketList.Clear();
                _unacknowledgeOutgoingPacketList.Clear();
            }
            finally {
                _outgoingPacketsLock.ExitWriteLock();
                _incomingPacketsLock.ExitWriteLock();
                _unacknowledgeIncomingPacketsLock.ExitWriteLock();
                _unacknowledgeOutgoingPacketsLock.ExitWriteLock();
            }
        }

        private void SortIncomingPacket() {
            _incomingPacketsLock.EnterWriteLock();
            // Orders by 16-bit serial distance, so packets after a wrap from 65535 to 0 sort after those before it.
            _incomingPacketList.Sort((RUDPPacket p1, RUDPPacket p2) => (short)(p1.Header.SequenceNumber - p2.Header.SequenceNumber));
            _incomingPacketsLock.ExitWriteLock();
        }

        /*
         * Called from application layer. (SynchronousSocketListener/SynchronousSocketClient)
         */
        public int Send(List<RUDPPacket> packetList) {
            // Queues the new packets; null only retries the queue, as Receive does after an ACK
            // frees a slot. Then, under _sendLock, it sends as many packets from the front as the
            // window allows and returns that count.
            if (packetList != null) {
                AddOutgoingPacketRange(packetList);
            }

            lock (_sendLock) {
                // Free slots are the window minus the packets still unacknowledged. For example, a
                // window of 8 with 3 outstanding and 10 queued sends 5. If outstanding packets
                // fill the window, the count is zero or less and nothing is sent.
                int slideWinSize = slidingWindowSize - UnacknowledgePacketNumber;

                _outgoingPacketsLock.EnterReadLock();
                int totalOutgoingPacketNumber = _outgoingPacketList.Count;
                int currPKSendNum = (totalOutgoingPacketNumber >= slideWinSize) ? slideWinSize : totalOutgoingPacketNumber;

                if (currPKSendNum > 0) {
                    // Copies the batch so the outgoing read lock can be released before sending,
                    // because the per-packet removals below need that list's write lock, and
                    // ReaderWriterLockSlim refuses a write lock while the same thread holds the
                    // read lock.
                    List<RUDPPacket> tmpOutPacketList = new List<RUDPPacket>(_outgoingPacketList.GetRange(0, currPKSendNum));
                    _outgoingPacketsLock.ExitReadLock();

                    foreach (RUDPPacket rp in tmpOutPacketList) {
                        // Per packet: a read lock on unacknowledged incoming for the carried ACK,
                        // and a write lock on unacknowledged outgoing because the packet is added
                        // there.
                        _unacknowledgeIncomingPacketsLock.EnterReadLock();
                        _unacknowledgeOutgoingPacketsLock.EnterWriteLock();
                        try {
                            // Must run before _connection.Send so the acknowledgement number is in
                            // the packet that goes out.
                            CheckForSendWithDelayACK(rp);

                            _connection.Send(rp);
                            // Stamps the send time and counts the attempt, which the
                            // retransmission timer relies on.
                            InstallSendTimers(rp);

                            // ACK packets expect no acknowledgement, so they leave the queue
                            // without entering the unacknowledged list and take no window slot.
                            if (rp.PacketType != RUDPACKFlags.ACK) {
                                MoveFromOutgoing2Unknowledge(rp);
                            }
                            else {
                                RemoveOutgoingPacket(rp);
                            }
                        }
                        catch (Exception e) {
                            // Logs and rethrows; the finally still releases both locks, and the
                            // rest of the batch stays queued.
                            TraceLogger.Instance.WriteError("Send Exception: " + e.Message);
                            throw;
                        }
                        finally {
                            _unacknowledgeOutgoingPacketsLock.ExitWriteLock();
                            _unacknowledgeIncomingPacketsLock.ExitReadLock();
                        }
                    }
                }
                else {
                    _outgoingPacketsLock.ExitReadLock();
                }

                return currPKSendNum;
            }
        }

        /*
         * Called from application layer. (SynchronousSocketListener/SynchronousSocketClient)
         */
        public int Receive(RUDPPacket packet) {
            // Always forwards the packet to the connection and returns 1; the window check only
            // updates outgoing bookkeeping and benchmarks.
            ushort packetSize = packet.PacketLength;
            int fragSize = _configuration.SynNegociateParameters.maximal_fragment_size;
            RUDPPacket ackPacket = null;
            WindowState ws = CheckForWindow(packet, out ackPacket);

            if (ws == WindowState.IN_WINDOW) {
                // For IN_WINDOW, ackPacket is the sent packet that the ACK matches, not the
                // received packet.
                RUDPPacket originalPacket = ackPacket;
                // Time from first transmission to acknowledgement, which feeds the maximum and
                // total sent-packet time figures.
                long elapse = (RUDPHighAccurateTimer.CurrentMicroSeconds - originalPacket.InitSendTime);

                if (_connection.Benchmark.RUDP_MAX_SENT_PACKET_TIME < elapse) {
                    _connection.Benchmark.RUDP_MAX_SENT_PACKET_TIME = elapse;
                }

                _connection.Benchmark.RUDP_TOTAL_SENT_PACKET_TIME += elapse;

                originalPacket.SetTransmissionCompleted();
                // Frees the packet's window slot; Send(null) then sends queued packets into it.
                RemoveUnknowledgeOutgoingPacket(originalPacket);
                Send(null);
            }
            else if (ws == WindowState.OUT_WINDOW) {
                if (packet.PacketType != RUDPACKFlags.DATA) {
                    TraceLogger.Instance.WriteVerbose("Received OUT_WINDOW Packet...");
                }
            }
            else if (ws == WindowState.OUT_WINDOW_REPEAT) {
                if (packet.PacketType != RUDPACKFlags.DATA) {
                    TraceLogger.Instance.WriteVerbose("Received OUT_WINDOW_REPEAT Packet...");
                }
            }

            _connection.Receive(packet);
            return 1;
        }

        /*
         * Check the received packet is in window or not.
         */
        private WindowState CheckForWindow(RUDPPacket packet, out RUDPPacket ackPacket) {
            // Only ACK packets are classified, and any other packet stays OUT_WINDOW. A matching
            // unacknowledged sequence number gives IN_WINDOW and marks that packet acknowledged.
            // An unmatched number between INIT_SENT_SEQN and LAST_SENT_SEQN, compared as plain
            // integers, gives OUT_WINDOW_REPEAT; for example, with initial 100 and last 120, an
            // ACK of 110 that is not pending is a repeat. Both unmatched cases count as
            // duplicates.
            ackPacket = null;

            WindowState ws = WindowState.OUT_WINDOW;

            // No receive window implemented..., only ACK...

            if (packet.IsACKPacket) {
                int ackSQN = packet.Header.AcknowledgementNumber;
                _unacknowledgeOutgoingPacketsLock.EnterReadLock();
                foreach (RUDPPacket rp in _unacknowledgeOutgoingPacketList) {
                    if (ackSQN == rp.Header.SequenceNumber) {
                        ws = WindowState.IN_WINDOW;
                        ackPacket = rp;
                        // Marking it here lets ClearUnAckedOutgoingPackets and the retransmission
                        // timer skip the packet even before Receive removes it.
                        rp.IsACKed = true;
                    }
                }
                _unacknowledgeOutgoingPacketsLock.ExitReadLock();

                if (ws != WindowState.IN_WINDOW) {
                    if (ackSQN >= _connection.INIT_SENT_SEQN && ackSQN <= _connection.LAST_SENT_SEQN) {
                        ws = WindowState.OUT_WINDOW_REPEAT;
                    }

                    // Flag for OUT_WINDOW or OUT_WINDOW_REPEAT
                    _connection.Benchmark.RUDP_RCVD_DUPLICATED_PACKET_TIMES++;
                }
            }

            return ws;
        }

        public RUDPUserDataPacket CheckForIntegratedIncomingPacket() {
            // Sorts, then scans from the front for a run of consecutive sequence numbers, where
            // the successor of 65535 is 0, that ends in a packet with IsFragmentEnd. For example,
            // 5, 6, 7 with 7 as the end returns one message of three packets and removes them; 5,
            // 7 stops at the gap; 5, 6 with no end returns null and removes nothing.
            SortIncomingPacket();

            RUDPUserDataPacket rudpUserDataPacket = null;
            int i = 0;
            List<RUDPPacket> packetList = null;

            _incomingPacketsLock.EnterReadLock();
            try {
                int baseSQN = RUDPConstants.DEFAULT_SEQ_ACK_NUM;

                foreach (RUDPPacket rp in _incomingPacketList) {
                    i++;

                    // 1. Check for fragments...

                    // a) for the First Packet... Handle for the base SQN...
                    if (baseSQN == RUDPConstants.DEFAULT_SEQ_ACK_NUM) {
                        baseSQN = rp.Header.SequenceNumber;
                    }
                    else if (rp.Header.SequenceNumber != (ushort)(baseSQN + 1)) {
                        // Not continuous, so finish the check for current fragments set...

                        break;
                    }

                    // b) for the consequence Packets...
                    // Current baseSQN is equal to the SQN of current packet...

                    if (rp.IsFragmentEnd) {
                        // The END of current fragments found.
                        packetList = new List<RUDPPacket>();
                        // i counts every packet visited including this end packet, so Take(i) is
                        // the whole run.
                        packetList.AddRange(_incomingPacketList.Take(i));
                        rudpUserDataPacket = new RUDPUserDataPacket(packetList, null);

                        break;
                    }

                    // Update the current baseSQN
                    baseSQN = rp.Header.SequenceNumber;
                }
            }
            finally {
                // Must be released before RemoveIncomingPacketRange below, which takes the write
                // lock on the same list.
                _incomingPacketsLock.ExitReadLock();
            }

            // Clean up...
            if (packetList != null) {
                //Remove the original packets..
                RemoveIncomingPacketRange(i);
            }

            return rudpUserDataPacket;
        }

        /// <summary>
        /// Carries the oldest pending incoming acknowledgement on an outgoing packet; without one,
        /// the packet keeps the acknowledgement number it was built with.
        /// </summary>
        private void CheckForSendWithDelayACK(RUDPPacket sendPacket) {
            RUDPPacket ackPacket = GetTheFirstUnackedIncomingPacket();

            if (ackPacket != null) {
                sendPacket.Header.AcknowledgementNumber = ackPacket.Header.SequenceNumber;
            }
        }

        /// <summary>
        /// RetriedTimes counts every transmission including the first; an InitSendTime of 0 means
        /// never sent, so it is set only once and keeps measuring from the first attempt.
        /// </summary>
        private static void InstallSendTimers(RUDPPacket packet) {
            long ts = RUDPHighAccurateTimer.CurrentMicroSeconds;
            packet.LastSendTime = ts;
            packet.RetriedTimes++;

            if (packet.InitSendTime == 0) {
                packet.InitSendTime = ts;
            }
        }

        public static void InstallReceiveTimers(RUDPPacket packet) {
            long ts = RUDPHighAccurateTimer.CurrentMicroSeconds;
            packet.ReceivedTime = ts;
        }

        /// <summary>
        /// For each unacknowledged, non-obsolete packet, an age since the last send beyond
        /// TimeBetweenRetries (scaled by 1000 to the timer's units, e.g. 200 becomes 200000)
        /// triggers a resend. Once RetriedTimes exceeds MaxNumberofRetries, it calls
        /// SetTransmissionFailed instead. Errors are logged, not rethrown, and they end the scan
        /// for this tick.
        /// </summary>
        public void RetransmissionTimerCallback(Object state) {
            RUDPHighAccurateTimer timer = (RUDPHighAccurateTimer)state;
            long ts = RUDPHighAccurateTimer.CurrentMicroSeconds;

            _unacknowledgeOutgoingPacketsLock.EnterReadLock();
            try {
                foreach (RUDPPacket p in _unacknowledgeOutgoingPacketList) {
                    if ((!p.IsACKed) && (!p.IsObsoletedPacket)) {
                        long elapse = ts - p.LastSendTime;

                        if (elapse > (this._configuration.TimeBetweenRetries * 1000)) {
                            TraceLogger.Instance.WriteVerbose("RUDP: Retransmission Timer Trigger...packet={0:X}, elapse={1},counter={2}",
                                p.Header.SequenceNumber, elapse / 1000, timer.TriggerCounter);

                            if (p.RetriedTimes > _connection.Benchmark.RUDP_MAX_RESEND_TIMES) {
                                _connection.Benchmark.RUDP_MAX_RESEND_TIMES = p.RetriedTimes;
                            }

                            // Check for the condition for Retransmission
                            if (p.RetriedTimes > this._configuration.MaxNumberofRetries) {
                                TraceLogger.Instance.WriteVerbose("Retransmission: Reach the max # of retries.");
                                p.SetTransmissionFailed();
                            }
                            else {
                                Resend(p);
                            }
                        }
                    }
                }
            }
            catch (Exception ex) {
                TraceLogger.Instance.WriteError(ex.Message);
            }
            finally {
                // The read lock must be released first because the cleanup after it takes the
                // write lock.
                _unacknowledgeOutgoingPacketsLock.ExitReadLock();
            }

            // Clean up... 
            ClearUnAckedOutgoingPackets();
        }

        /// <summary>
        /// Removes already acknowledged entries, then ACKs each pending incoming packet: fragments
        /// at once, others only after DelayedAckTimeout (scaled by 1000 like the retry interval).
        /// It cleans again afterwards to drop what was just acknowledged. A failed SendACK is
        /// logged and ends the scan for this tick.
        /// </summary>
        public void DelayACKTimerCallback(Object state) {
            long ts = RUDPHighAccurateTimer.CurrentMicroSeconds;

            // Clean up...
            ClearUnAckedIncomingPackets();

            _unacknowledgeIncomingPacketsLock.EnterReadLock();
            try {
                foreach (RUDPPacket p in _unacknowledgeIncomingPacketList) {
                    if (!p.IsACKed) {
                        long elapse = ts - p.ReceivedTime;

                        if (p.Header.FRG) {
                            TraceLogger.Instance.WriteVerbose("Immediately ACK for Fragment...{0}", elapse / 1000);
                            SendACK(p);
                            p.IsACKed = true;

                            continue;
                        }

                        if (elapse > (this._configuration.DelayedAckTimeout * 1000)) {
                            TraceLogger.Instance.WriteVerbose("Delay ACK Timer Trigger...{0}", elapse / 1000);
                            SendACK(p);
                            p.IsACKed = true;
                        }
                    }
                }
            }
            catch (Exception ex) {
                TraceLogger.Instance.WriteError(ex.Message);
            }
            finally {
                _unacknowledgeIncomingPacketsLock.ExitReadLock();
            }

            // Clean up...
            ClearUnAckedIncomingPackets();
        }

        public void StartCloseWaitTimer() => this._rudpTimerPool.StartCloseWaitTimer();

        /// <summary>
        /// Resends without changing any list and updates the resend counters; InstallSendTimers
        /// restarts the retry interval and raises RetriedTimes.
        /// </summary>
        private int Resend(RUDPPacket packet) {
            TraceLogger.Instance.WriteVerbose("RUDP: Retransmission- Packet resending...");

            int bytes = this._connection.RUDPSendTo(packet);

            _connection.Benchmark.RUDP_TOTAL_RESEND_TIMES++;
            _connection.Benchmark.RUDP_TOTAL_RESEND_BYTES += bytes;
            _connection.Benchmark.RUDP_TOTAL_RESEND_PACKETS++;
            InstallSendTimers(packet);

            return bytes;
        }

        /// <summary>
        /// Marks the packet acknowledged before checking the sent length, so a short send raises
        /// RUDP_NOTALL_PACKAGE_SENDED while the packet still counts as acknowledged.
        /// </summary>
        public void SendACK(RUDPPacket unackedPacket) {
            TraceLogger.Instance.WriteVerbose("RUDP: Tx- Sending ACK for incoming Packet=<{0:x}>...", unackedPacket.Header.SequenceNumber);

            RUDPPacket sendPacket = RUDPPacketHelper.MakeACKPacket(this._connection, unackedPacket);
            int result = this._connection.RUDPSendTo(sendPacket);

            unackedPacket.IsACKed = true;

            if (result != sendPacket.PacketLength) {
                throw new CommonCommunicationException(CommonCommunicationErrorCode.RUDP_NOTALL_PACKAGE_SENDED);
            }
        }

        /// <summary>
        /// Collects first and removes afterwards because a List cannot be changed while a foreach
        /// enumerates it.
        /// </summary>
        private void ClearUnAckedIncomingPackets() {
            _unacknowledgeIncomingPacketsLock.EnterWriteLock();
            try {
                List<RUDPPacket> packetList = null;
                foreach (RUDPPacket rp in _unacknowledgeIncomingPacketList) {
                    if (rp.IsACKed) {
                        if (packetList == null) {
                            packetList = new List<RUDPPacket>();
                        }

                        packetList.Add(rp);
                    }
                }

                if (packetList != null) {
                    foreach (RUDPPacket rp in packetList) {
                        _unacknowledgeIncomingPacketList.Remove(rp);
                        TraceLogger.Instance.WriteVerbose("Removed unacked incoming packet<{0:x}>..", rp.Header.SequenceNumber);
                    }
                }

            }
            finally {
                _unacknowledgeIncomingPacketsLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Removes acknowledged or obsolete packets. A failure while collecting is logged, and
        /// whatever was collected is still removed; the write lock is taken before both blocks and
        /// released only in the second finally.
        /// </summary>
        private void ClearUnAckedOutgoingPackets() {
            _unacknowledgeOutgoingPacketsLock.EnterWriteLock();
            List<RUDPPacket> packetList = null;
            try {
                foreach (RUDPPacket rp in _unacknowledgeOutgoingPacketList) {
                    if (rp.IsACKed || rp.IsObsoletedPacket) {
                        if (packetList == null) {
                            packetList = new List<RUDPPacket>();
                        }

                        packetList.Add(rp);
                    }
                }
            }
            catch (Exception ex) {
                TraceLogger.Instance.WriteInfo("RUDP: remove unacked or obsoleted outgoing packet with exception : {0}", ex.Message);
            }

            try {
                if (packetList != null) {
                    foreach (RUDPPacket rp in packetList) {
                        _unacknowledgeOutgoingPacketList.Remove(rp);
                        TraceLogger.Instance.WriteInfo("RUDP: remove unacked outgoing packet=<{0:x}>", rp.Header.SequenceNumber);
                    }
                }
            }
            finally {
                _unacknowledgeOutgoingPacketsLock.ExitWriteLock();
            }
        }
    }
}
