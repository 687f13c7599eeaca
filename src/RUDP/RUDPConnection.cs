/*
 * Runs one reliable-UDP session with a single remote peer over a raw socket wrapper. The public
 * Begin/End pairs wrap the private Connect, Send, Receive and Close in AsynchronousResult objects
 * and start them at once. Connect sets the sequence counters and the remote endpoint, then asks
 * the current IRUDPState to open. Outgoing data is turned into packets and handed to
 * RUDPFlowControl, which sends through RUDPSendTo. Datagrams arrive through the
 * BeginReceiveFrom/OnEndReceive loop and go to flow control, and complete user data comes back
 * through CheckForIntegratedUserData to satisfy a pending receive. Closing shuts the socket, and
 * the close-wait timer callback later clears the queues, switches to the closed state and settles
 * every pending async result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using Pritatro.Common.LogUtility;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.RUDP;
using Pritatro.Common.Communication.RUDP.States;
using Pritatro.Common.Communication.RUDP.Helper;
using CommonCommunicationError;

namespace Pritatro.Common.Communication.RUDP
{
    /// <summary>
    /// One session with a single remote endpoint: owns the raw socket, the sequence counters, the
    /// incoming and outgoing user data queues, and delegates protocol behaviour to the current
    /// IRUDPState.
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal class RUDPConnection
    {
        #region [sequence number, time & last packet]
        /// <summary>
        /// Initial sequence number for this side. It is drawn from SequenceNumberGenerator in
        /// Connect, and the private setter means no other type can change it.
        /// </summary>
        private ushort _INIT_SENT_SEQN = RUDPConstants.DEFAULT_SEQ_ACK_NUM;
        public ushort INIT_SENT_SEQN
        {
            get { return _INIT_SENT_SEQN; }
            private set { _INIT_SENT_SEQN = value; }
        }

        /// <summary>
        /// The public setters let other components advance these counters. Within this class only
        /// Connect writes NEXT_SENT_SEQN.
        /// </summary>
        private ushort _LAST_SENT_SEQN = RUDPConstants.DEFAULT_SEQ_ACK_NUM;
        public ushort LAST_SENT_SEQN
        {
            get { return _LAST_SENT_SEQN; }
            set { _LAST_SENT_SEQN = value; }
        }

        /// <summary>
        /// After Connect this is INIT_SENT_SEQN + 1, cast to ushort so it wraps. For example, an
        /// initial value of 65535 gives a next value of 0.
        /// </summary>
        private ushort _NEXT_SENT_SEQN = RUDPConstants.DEFAULT_SEQ_ACK_NUM;
        public ushort NEXT_SENT_SEQN
        {
            get { return _NEXT_SENT_SEQN; }
            set { _NEXT_SENT_SEQN = value; }
        }

        /// <summary>
        /// The getter is private, so other types can record the peer's initial sequence number but
        /// cannot read it back through this property.
        /// </summary>
        private ushort _INIT_RCVD_SEQN = RUDPConstants.DEFAULT_SEQ_ACK_NUM;
        public ushort INIT_RCVD_SEQN
        {
            private get { return _INIT_RCVD_SEQN; }
            set { _INIT_RCVD_SEQN = value; }
        }

        private ushort _LAST_RCVD_SEQN = RUDPConstants.DEFAULT_SEQ_ACK_NUM;
        public ushort LAST_RCVD_SEQN
        {
            get { return _LAST_RCVD_SEQN; }
            set { _LAST_RCVD_SEQN = value; }
        }

        /// <summary>
        /// Plain storage with a public setter. Nothing in this class assigns it.
        /// </summary>
        private int _LAST_SENT_TIME = 0;
        public int LAST_SENT_TIME
        {
            get { return _LAST_SENT_TIME; }
            set { _LAST_SENT_TIME = value; }
        }

        /// <summary>
        /// RUDPSendTo assigns this after it leaves the TxBuffer lock. With concurrent senders it
        /// holds whichever packet was assigned last.
        /// </summary>
        private RUDPPacket _LAST_SENT_PACKET = null;
        public RUDPPacket LAST_SENT_PACKET
        {
            get { return _LAST_SENT_PACKET; }
            set { _LAST_SENT_PACKET = value; }
        }

        /// <summary>
        /// Read from the current state object, so it changes only when ChangeState swaps _state.
        /// </summary>
        public RUDPSockState SockState
        {
            get { return _state.SockState; }
        }
        #endregion

        #region [Synchronization]
        /// <summary>
        /// RxBuffer holds reassembled user data; RxSegmentBuffer holds one raw datagram from the
        /// async receive loop; TxBuffer holds one serialized outgoing packet.
        /// </summary>
        private readonly byte[] RxBuffer = new byte[RUDPConstants.RUDP_RECV_BUFF_SIZE];
        /// <summary>
        /// TxBuffer is sized to one maximum fragment and also serves as the lock object that
        /// serializes RUDPSendTo.
        /// </summary>
        private readonly byte[] TxBuffer = new byte[RUDPConstants.RUDP_MAX_FRG_SIZE];
        /// <summary>
        /// The receive loop reads each datagram here, and OnEndReceive parses it through
        /// Receive(int) before re-arming. A datagram is therefore consumed before the next one
        /// overwrites it.
        /// </summary>
        private readonly byte[] RxSegmentBuffer = new byte[RUDPConstants.RUDP_MAX_FRG_SIZE];
        /// <summary>
        /// Started by Connect and stopped on connect failure or by the close-wait callback. The
        /// same instance is passed to RUDPFlowControl, so both objects share the timers.
        /// </summary>
        private readonly RUDPTimerController _rudpTimerCtrl;
        /// <summary>
        /// Not readonly because SetRUDPSocketOpt replaces it. Flow control receives the new object
        /// through SetConfigParams.
        /// </summary>
        private RUDPConfigParams _rudpConfigParams;
        private readonly RUDPFlowControl _rudpFlowControl;

        /// <summary>
        /// Write position in RxBuffer; reset to 0 only by EndReceive.
        /// </summary>
        private int RxCursor = 0;

        /// <summary>
        /// Kept as fields so CloseWaitTimerCallback can fail a pending connect and complete a
        /// pending close. EndConnect and EndClose reset them to null.
        /// </summary>
        private AsynchronousResult<object[], RUDPReplyResult> _connectAsyncResult = null;
        private AsynchronousResult<object[], RUDPReplyResult> _closeAsyncResult = null;

        /// <summary>
        /// Guards _receiveAsyncResult and RxCursor, and makes Receive and the Begin/End receive
        /// calls run one at a time.
        /// </summary>
        private readonly object _receiveAsyncLock = new object();
        private AsynchronousResult<object[], object> _receiveAsyncResult = null;

        /// <summary>
        /// Every access to these lists in this class takes the write lock, so each lock behaves as
        /// an exclusive lock.
        /// </summary>
        private readonly ReaderWriterLockSlim _incomingUserDatasLock = new ReaderWriterLockSlim();
        private readonly List<RUDPUserDataPacket> _incomingUserDataList = new List<RUDPUserDataPacket>();

        private readonly ReaderWriterLockSlim _outgoingUserDatasLock = new ReaderWriterLockSlim();
        private readonly List<RUDPUserDataPacket> _outgoingUserDataList = new List<RUDPUserDataPacket>();

        /// <summary>
        /// Holds the most recent BeginSend result. CloseWaitTimerCallback fails it with 0 if it has
        /// not completed.
        /// </summary>
        private AsynchronousResult<object[], int> _sendAsyncResult = null;

        /// <summary>
        /// These timeout fields are filled from ConnectivityParameters by SetRUDPSocketOpt or set
        /// directly through the properties. EndClose reads its timeout from the config object
        /// instead of _closeTimeout.
        /// </summary>
        private int _sendTimeout = 0;

        private int _receiveTimeout = 0;

        private int _openTimeout = 0;

        private int _closeTimeout = 0;

        /// <summary>
        /// Every session begins closed; opening moves to other states through ChangeState.
        /// </summary>
        private IRUDPState _state = RUDPCloseState.Instance();

        private System.Net.IPAddress IP
        {
            get { return _ipAddress; }
        }

        private int Port
        {
            get { return _port; }
        }

        private EndPoint RemoteEndPoint
        {
            get { return remoteEndpoint; }
        }

        /// <summary>
        /// Free space after the write position. For example, if RxBuffer held 4096 bytes and
        /// RxCursor were 1000, this would be 3096.
        /// </summary>
        private int RxRemainingSize
        {
            get { return RxBuffer.Length - RxCursor; }
        }

        private IRUDPSocket Socket
        {
            get { return _socket; }
        }

        public int SendTimeout
        {
            get { return _sendTimeout; }
            set { _sendTimeout = value; }
        }

        public int ReceiveTimeout
        {
            get { return _receiveTimeout; }
            set { _receiveTimeout = value; }
        }

        public int OpenTimeout
        {
            get { return _openTimeout; }
            set { _openTimeout = value; }
        }

        public int CloseTimeout
        {
            get { return _closeTimeout; }
            set { _closeTimeout = value; }
        }

        public RUDPConfigParams ConfigParams
        {
            get { return _rudpConfigParams; }
        }

        private readonly RUDPBenchmark _benchmark = new RUDPBenchmark();

        internal RUDPBenchmark Benchmark
        {
            get { return _benchmark; }
        }

        internal AsynchronousResult<object[], RUDPReplyResult> ConnectAsyncResult
        {
            get { return _connectAsyncResult; }
        }

        internal AsynchronousResult<object[], RUDPReplyResult> CloseAsyncResult
        {
            get { return _closeAsyncResult; }
        }

        private readonly IRUDPSocket _socket;
        private readonly IRawSocketWrapper _rawSocket;
        private System.Net.IPAddress _ipAddress;
        private int _port;
        private EndPoint remoteEndpoint;
        private readonly ILog _logger;
        #endregion

        #region [MTU]
        public int MAX_PACKET_DATA_SIZE
        {
            // Payload per packet is the negotiated fragment size minus all headers. For example, a
            // fragment size of 1000 with 20 bytes of headers gives 980 data bytes.
            get { return _rudpConfigParams.SynNegociateParameters.maximal_fragment_size - RUDPConstants.ALL_HEADERS_LEN; }
        }
        #endregion

        #region methods for incoming UserData list operations
        /// <summary>
        /// Appends at the tail, so complete user data is delivered in the order flow control
        /// produced it.
        /// </summary>
        private void AddIncomingUserData(RUDPUserDataPacket packet)
        {
            Log("Received One Incoming Integrated USER DATA Packet...");
            _incomingUserDatasLock.EnterWriteLock();
            try
            {
                _incomingUserDataList.Add(packet);
            }
            finally
            {
                _incomingUserDatasLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Puts the packet back at the front so the next receive still gets the data in order.
        /// </summary>
        private void InsertIncomingUserData(RUDPUserDataPacket packet)
        {
            Log("No receive request Currently, push Incoming Integrated USER DATA Packet back to the list...");
            _incomingUserDatasLock.EnterWriteLock();
            try
            {
                _incomingUserDataList.Insert(0, packet);
            }
            finally
            {
                _incomingUserDatasLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Removes the first entry equal to packet. The list is left unchanged if the packet is
        /// absent.
        /// </summary>
        private void RemoveIncomingUserData(RUDPUserDataPacket packet)
        {
            Log("Removed One Incoming Integrated USER DATA Packet...");
            _incomingUserDatasLock.EnterWriteLock();
            try
            {

                _incomingUserDataList.Remove(packet);
            }
            finally
            {
                _incomingUserDatasLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Takes the head of the queue only when it is complete; an incomplete head blocks the
        /// queue and null is returned.
        /// </summary>
        private RUDPUserDataPacket GetAvaialableIncomingUserData()
        {
            RUDPUserDataPacket packet = null;

            _incomingUserDatasLock.EnterWriteLock();
            try
            {
                if (_incomingUserDataList.Count > 0)
                {
                    packet = (RUDPUserDataPacket)_incomingUserDataList[0];

                    if (!packet.IsIntegratedPacket)
                    {
                        LogError("Unintegrated UserData??");

                        return null;
                    }

                    Log("Removed One Incoming Integrated USER DATA Packet...");
                    // Remove deletes the first equal entry, which is the head just read at index
                    // 0.
                    _incomingUserDataList.Remove(packet);
                }
            }
            finally
            {
                _incomingUserDatasLock.ExitWriteLock();
            }

            return packet;
        }

        #endregion

        #region methods for outgoing UserData list operations
        /// <summary>
        /// Entries stay queued until RemoveOutgoingUserData or Clean takes them out.
        /// </summary>
        private void AddOutgoingUserData(RUDPUserDataPacket packet)
        {
            _outgoingUserDatasLock.EnterWriteLock();
            try
            {
                _outgoingUserDataList.Add(packet);
            }
            finally
            {
                _outgoingUserDatasLock.ExitWriteLock();
            }
        }

        public void RemoveOutgoingUserData(RUDPUserDataPacket packet)
        {
            _outgoingUserDatasLock.EnterWriteLock();
            try
            {
                _outgoingUserDataList.Remove(packet);
            }
            finally
            {
                _outgoingUserDatasLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Both locks are taken in the same order everywhere to avoid deadlocks.
        /// </summary>
        private void Clean()
        {
            _incomingUserDatasLock.EnterWriteLock();
            _outgoingUserDatasLock.EnterWriteLock();
            try
            {
                _incomingUserDataList.Clear();
                _outgoingUserDataList.Clear();
            }
            finally
            {
                _incomingUserDatasLock.ExitWriteLock();
                _outgoingUserDatasLock.ExitWriteLock();
            }

            // Flow control is cleared after both list locks are released, so its own cleanup never
            // runs while they are held.
            _rudpFlowControl.Clean();
        }
        #endregion

        /// <summary>
        /// Flow control is built with this connection, the config and the timer controller, so all
        /// three share state. A null raw socket wrapper falls back to RawSocketWrapper, and a null
        /// logger makes Log and LogError use TraceLogger.
        /// </summary>
        public RUDPConnection(IRUDPSocket socket, ILog logger = null, IRawSocketWrapper rawSocketWrapper = null)
        {
            _socket = socket;
            _rudpConfigParams = new RUDPConfigParams();
            _rudpTimerCtrl = new RUDPTimerController();
            _rudpFlowControl = new RUDPFlowControl(this, _rudpConfigParams, _rudpTimerCtrl);

            if (rawSocketWrapper == null)
            {
                _rawSocket = new RawSocketWrapper();
            }
            else
            {
                _rawSocket = rawSocketWrapper;
            }
            _logger = logger;
        }

        /// <summary>
        /// Returns the byte count reported by the raw socket, while the benchmark adds the
        /// serialized length nLen. UDPSendTo throws before Connect has set a port.
        /// </summary>
        public int RUDPSendTo(RUDPPacket packet)
        {
            int nBytes = 0;

            // The shared TxBuffer is serialized and sent under the lock so concurrent senders
            // cannot overwrite each other's bytes.
            lock (TxBuffer)
            {
                int nLen = packet.Serialize(TxBuffer, 0);

                Log("RUDP: Send packet[Length {0}]: {1}", nLen, BitConverter.ToString(TxBuffer, 0, nLen));

                nBytes = UDPSendTo(TxBuffer, 0, nLen);

                _benchmark.RUDP_SENT_BYTES += nLen;
                _benchmark.RUDP_SENT_PACKETS++;

                // Any outgoing traffic counts as activity, so idle detection restarts.
                _rudpFlowControl.ResetInactivityTimer();
            }

            LAST_SENT_PACKET = packet;

            return nBytes;
        }

        /// <summary>
        /// Does a blocking read into RxBuffer and fills the caller's packet in place from the bytes
        /// received.
        /// </summary>
        private int RUDPReceiveFrom(ref RUDPPacket packet)
        {
            int nBytes = 0;

            lock (RxBuffer)
            {
                nBytes = UDPReceiveFrom(RxBuffer, 0, RxBuffer.Length);

                packet.Deserialize(RxBuffer, 0, nBytes);
            }

            return nBytes;
        }

        /// <summary>
        /// The field is assigned before FireExecution because Connect calls
        /// ConnectAsyncResult.SetAsFailed on its failure path.
        /// </summary>
        public IAsyncResult BeginConnect(System.Net.IPAddress ipAddr, int port, AsyncCallback callback, object state)
        {
            _connectAsyncResult = new AsynchronousResult<object[], RUDPReplyResult>(
                new AsynchronousResult<object[], RUDPReplyResult>.SynFunc<object[], RUDPReplyResult>(Connect),
                new object[] { ipAddr, port }, callback, state);

            _connectAsyncResult.FireExecution();

            return _connectAsyncResult;
        }

        public RUDPReplyResult EndConnect(IAsyncResult result)
        {
            AsynchronousResult<object[], RUDPReplyResult> cur = (AsynchronousResult<object[], RUDPReplyResult>)result;

            // Waits up to OpenTimeout (from the settings, or SetOpenTimeout); if the connect has not
            // finished by then, it is reported as failed even if it succeeds later.
            RUDPReplyResult rtnValue = cur.FetchResultsFromAsyncOperation(_openTimeout);

            if (!cur.IsCompleted)
            {
                LogError("RUDP: Connection timeouted! OpenTimeout={0}", _openTimeout);

                return RUDPReplyResult.RUDPReply_ConnectFail;
            }

            if (rtnValue == RUDPReplyResult.RUDPReply_Success)
            {
                _benchmark.StartWatch();
            }

            // Only reached when the connect completed. After a timeout the field is kept, so
            // CloseWaitTimerCallback can still fail it.
            _connectAsyncResult = null;

            return rtnValue;
        }

        /// <summary>
        /// Runs Close(object[], IAsyncResult) with an empty argument array. The field is set first
        /// so the close-wait callback can complete it.
        /// </summary>
        public IAsyncResult BeginClose(AsyncCallback callback, object state)
        {
            _closeAsyncResult = new AsynchronousResult<object[], RUDPReplyResult>(
                new AsynchronousResult<object[], RUDPReplyResult>.SynFunc<object[], RUDPReplyResult>(Close),
                new object[] { }, callback, state);

            _closeAsyncResult.FireExecution();

            return _closeAsyncResult;
        }

        public RUDPReplyResult EndClose(IAsyncResult result)
        {
            AsynchronousResult<object[], RUDPReplyResult> cur = (AsynchronousResult<object[], RUDPReplyResult>)result;

            // After a close timeout the result is still returned and cleared, unlike connect.
            RUDPReplyResult rtnValue = cur.FetchResultsFromAsyncOperation(_rudpConfigParams.ConnectivityParameters.CloseTimeout);

            if (!cur.IsCompleted)
            {
                LogError("RUDP: Close timeouted! CloseTimeout={0}", _rudpConfigParams.ConnectivityParameters.CloseTimeout);
            }

            if (rtnValue == RUDPReplyResult.RUDPReply_Success)
            {
                _benchmark.StopWatch();
            }

            _closeAsyncResult = null;

            return rtnValue;
        }

        /// <summary>
        /// The argument array order (buffer, offset, size) is the order Send unpacks. Send also
        /// gets this result as ar and stores it on the user data entry.
        /// </summary>
        public IAsyncResult BeginSend(byte[] buffer, int offset, int size, AsyncCallback callback, object state)
        {
            _sendAsyncResult = new AsynchronousResult<object[], int>(
                new AsynchronousResult<object[], int>.SynFunc<object[], int>(Send),
                new object[] { buffer, offset, size }, callback, state);

            _sendAsyncResult.FireExecution();

            return _sendAsyncResult;
        }

        public int EndSend(IAsyncResult result)
        {
            AsynchronousResult<object[], int> cur = (AsynchronousResult<object[], int>)result;

            // A timeout of 0 is passed here, not SendTimeout; how the wait behaves is up to
            // AsynchronousResult.
            int rtnvalue = cur.FetchResultsFromAsyncOperation(0);

            _sendAsyncResult = null;

            return rtnvalue;
        }

        /// <summary>
        /// The last argument false tells Receive to write into the caller's buffer and return the
        /// byte count as the result.
        /// </summary>
        public IAsyncResult BeginReceive(byte[] buffer, int offset, int size, AsyncCallback callback, object state)
        {
            lock (_receiveAsyncLock)
            {
                _receiveAsyncResult = new AsynchronousResult<object[], object>(
                    new AsynchronousResult<object[], object>.SynFunc<object[], object>(Receive),
                    new object[] { buffer, offset, size, false }, callback, state);

                _receiveAsyncResult.FireExecution();
            }
            return _receiveAsyncResult;
        }

        /// <summary>
        /// Reads into the internal RxBuffer at RxCursor, and the last argument true makes Receive
        /// return a new byte array holding only the received bytes.
        /// </summary>
        public IAsyncResult BeginReceive(AsyncCallback callback, object state)
        {
            lock (_receiveAsyncLock)
            {
                _receiveAsyncResult = new AsynchronousResult<object[], object>(
                    new AsynchronousResult<object[], object>.SynFunc<object[], object>(Receive),
                    new object[] { RxBuffer, RxCursor, RxBuffer.Length, true }, callback, state);

                _receiveAsyncResult.FireExecution();
            }
            return _receiveAsyncResult;
        }

        /// <summary>
        /// The caller receives whatever FetchResultsFromAsyncOperation gives back within
        /// ReceiveTimeout: a byte count, a byte array, 0 when nothing was queued, or a failure
        /// value.
        /// </summary>
        public object EndReceive(IAsyncResult result)
        {
            AsynchronousResult<object[], object> cur = (AsynchronousResult<object[], object>)result;

            Log("RUDP: Start Async received User Data..timeout={0}", ReceiveTimeout);

            // Clearing _receiveAsyncResult and RxCursor under the lock lets the next BeginReceive
            // start from a clean buffer.
            object rtnValue = cur.FetchResultsFromAsyncOperation(ReceiveTimeout);

            lock (_receiveAsyncLock)
            {
                _receiveAsyncResult = null;

                RxCursor = 0;
            }

            return rtnValue;
        }

        /// <summary>
        /// Always returns Success. The four timeout fields are overwritten, so values set earlier
        /// through the properties are lost.
        /// </summary>
        public RUDPReplyResult SetRUDPSocketOpt(RUDPConfigParams configParams)
        {
            // Later reads of MAX_PACKET_DATA_SIZE use this object, so all settings must be applied
            // before connecting.
            _rudpConfigParams = configParams;

            _openTimeout = configParams.ConnectivityParameters.OpenTimeout;

            _sendTimeout = configParams.ConnectivityParameters.SendTimeout;

            _receiveTimeout = configParams.ConnectivityParameters.ReceiveTimeout;

            _closeTimeout = configParams.ConnectivityParameters.CloseTimeout;

            _rudpFlowControl.SetConfigParams(configParams);

            return RUDPReplyResult.RUDPReply_Success;
        }

        private RUDPReplyResult Connect(object[] args, IAsyncResult ar)
        {
            RUDPReplyResult nRetVal = RUDPReplyResult.RUDPReply_ConnectFail;

            try
            {
                // The first data packet uses the sequence number that follows the initial one.
                INIT_SENT_SEQN = SequenceNumberGenerator.Instance().INIT_SENT;
                NEXT_SENT_SEQN = (ushort)(INIT_SENT_SEQN + 1);

                // Timers must be running before ActiveOpen, since the handshake may depend on
                // them; each failure path stops them again.
                _rudpTimerCtrl.Start();

                // The argument order matches the array built in BeginConnect: address first, then
                // port.
                _ipAddress = (System.Net.IPAddress)args[0];
                _port = (int)args[1];

                Log(string.Format("RUDP Connect -> IP:{0},{1}", _ipAddress, _port));

                // The port and remoteEndpoint are set before ActiveOpen because any send during
                // the handshake goes through UDPSendTo. UDPSendTo refuses to send while Port is 0
                // and sends to remoteEndpoint.
                remoteEndpoint = new IPEndPoint(_ipAddress, _port);

                if (ActiveOpen())
                {
                    nRetVal = RUDPReplyResult.RUDPReply_Success;

                    _rudpFlowControl.StartInactivityTimer();
                }
                else
                {
                    nRetVal = RUDPReplyResult.RUDPReply_ConnectFail;

                    // Marks the pending connect as failed so EndConnect returns ConnectFail
                    // without waiting out the timeout.
                    ConnectAsyncResult.SetAsFailed(nRetVal);

                    _rudpTimerCtrl.Stop();
                }
            }
            catch (Exception)
            {
                // Any exception, including a bad argument cast, ends as ConnectFail. The exception
                // is not logged.
                nRetVal = RUDPReplyResult.RUDPReply_ConnectFail;

                _rudpTimerCtrl.Stop();
            }

            return nRetVal;
        }

        private int Send(object[] args, IAsyncResult ar)
        {
            // The arguments arrive in the order BeginSend packed them.
            byte[] buffer = (byte[])args[0];
            int offset = (int)args[1];
            int size = (int)args[2];
            int nBytes = 0;

            // Empty, null or out-of-range buffers send nothing and return 0.
            if (buffer == null || buffer.Length == 0 || (buffer.Length - offset) < size)
            {
                // For example, a 10-byte buffer with offset 4 and size 7 leaves 6 bytes, fewer
                // than 7, so nothing is sent.
                return nBytes;
            }

            _benchmark.APP_SENT_BYTES += size;

            Log("[RUDPConnection]Send buffer[Length {0}]: {1}", buffer.Length, BitConverter.ToString(buffer));

            // Turns the byte range into a list of data packets, passing this connection so the
            // helper can read its settings.
            List<RUDPPacket> packets = RUDPPacketHelper.MakeDataPackets(this, buffer, offset, size);

            // The packets are grouped under one user data entry that holds the caller's async
            // result, so it can complete when they are all acknowledged.
            RUDPUserDataPacket topPacket = new RUDPUserDataPacket(packets, this);
            topPacket.AsyncResult = ar;
            AddOutgoingUserData(topPacket);

            _benchmark.APP_SENT_PACKETS += packets.Count;

            // The return value is whatever flow control reports for these packets, not the size
            // requested.
            nBytes = _rudpFlowControl.Send(packets);

            return nBytes;
        }

        private object Receive(object[] args, IAsyncResult ar)
        {
            // The arguments arrive in the order one of the two BeginReceive overloads packed them.
            byte[] buffer = (byte[])args[0];
            int offset = (int)args[1];
            int size = (int)args[2];
            bool bCreateRetBuffer = (bool)args[3];   // If the app has already created a buffer withofset, do not generate one; otherwise, allocate a new one.
            int nBytes = 0;
            object result = null;

            lock (_receiveAsyncLock)
            {
                // Taking the packet under the receive lock keeps one queued packet from being
                // delivered to two pending receives.
                RUDPUserDataPacket packet = GetAvaialableIncomingUserData();

                // Returns int 0 when nothing is queued, but null or a byte array on the other
                // paths, so callers must check the type.
                if (packet == null) { return nBytes; } 

                // Writes the packet's data into buffer from offset and returns the number of bytes
                // written.
                nBytes = packet.Serialze(buffer, offset, size);

                result = nBytes;

                Log("RUDP: Received User Data..Len={0}", nBytes);

                if (bCreateRetBuffer)
                {
                    // The copy holds only the received bytes. For example, 5 bytes written at
                    // offset 0 of RxBuffer produce a new 5-byte array.
                    byte[] userDataBuffer = new byte[nBytes];
                    Array.Copy(buffer, offset, userDataBuffer, 0, nBytes);
                    result = userDataBuffer;
                }

                if (_receiveAsyncResult != null)
                {
                    Log("RUDP: Received User Data..Completed..Len={0}", nBytes);

                    // Completes the pending receive and counts the delivered data in the benchmark
                    // only on this path.
                    _receiveAsyncResult.SetAsCompleted(result);

                    _benchmark.APP_RCVD_BYTES += nBytes;
                    _benchmark.APP_RCVD_PACKETS++;
                }
                else
                {
                    // No receive is waiting, so the packet goes back to the front of the queue for
                    // the next request.
                    InsertIncomingUserData(packet);
                }
            }

            return result;
        }

        /// <summary>
        /// Success here means the shutdown has started, not that the session is closed. CloseFail
        /// is returned only when shutting the socket down or starting the timer throws, since
        /// Close() catches errors from the state itself.
        /// </summary>
        private RUDPReplyResult Close(object[] args, IAsyncResult ar)
        {
            RUDPReplyResult nRetVal = RUDPReplyResult.RUDPReply_Success;

            try
            {
                // The socket shuts down first; the close-wait timer then does the final cleanup
                // and completes the pending operations.
                Close();

                Log("RUDP Start SetCloseWaitTimer...");

                SetCloseWaitTimer();
            }
            catch (Exception e)
            {
                LogError("RUDP Close Error: {0}", e.ToString());
                nRetVal = RUDPReplyResult.RUDPReply_CloseFail;
            }

            return nRetVal;
        }

        #region [async receive from]

        /// <summary>
        /// Starts the receive loop. OnEndReceive re-arms it after each datagram.
        /// </summary>
        public IAsyncResult BeginReceiveFrom()
        {
            return BeginReceiveFrom(new AsyncCallback(OnEndReceive));
        }

        private IAsyncResult BeginReceiveFrom(AsyncCallback callback)
        {
            // The connection itself is the async state, which is how the static OnEndReceive finds
            // its instance.
            return _rawSocket.BeginReceiveFrom(RxSegmentBuffer, 0, RUDPConstants.RUDP_MAX_FRG_SIZE, SocketFlags.None, ref remoteEndpoint, callback, this);
        }

        /// <summary>
        /// Only reads with a positive byte count update the benchmark and reset the inactivity
        /// timer.
        /// </summary>
        private int EndReceiveFrom(IAsyncResult result, ref EndPoint endPoint)
        {
            int nBytes = _rawSocket.EndReceiveFrom(result, ref endPoint);

            if (nBytes > 0)
            {
                _benchmark.RUDP_RCVD_BYTES += nBytes;
                _benchmark.RUDP_RCVD_PACKETS++;

                _rudpFlowControl.ResetInactivityTimer();
            }

            return nBytes;
        }

        // never change this method. it is static method
        private static void OnEndReceive(IAsyncResult result)
        {
            // The connection passed as state by BeginReceiveFrom.
            RUDPConnection connection = (RUDPConnection)result.AsyncState;

            EndPoint oldEP = connection.RemoteEndPoint;
            EndPoint newEP = new IPEndPoint(IPAddress.Any, 0);

            int size = -1;

            try
            {
                size = connection.EndReceiveFrom(result, ref newEP);

            }
            catch (SocketException ex)
            {
                // Aborted or reset receives (for example, ICMP port unreachable on UDP) re-arm the
                // loop; any other socket error stops it for good.
                if (ex.SocketErrorCode == SocketError.OperationAborted)
                {
                    connection.BeginReceiveFrom(new AsyncCallback(OnEndReceive));

                    return;
                }
                else if (ex.SocketErrorCode == SocketError.ConnectionReset)
                {
                    connection.BeginReceiveFrom(new AsyncCallback(OnEndReceive));

                    return;
                }
                else
                {
                    connection.LogError("RUDP Async End Rx Error: {0} ", ex.SocketErrorCode);

                    return;
                }
            }

            // Datagrams shorter than a header, or from any endpoint other than the peer, are
            // dropped quietly.
            if (size >= RUDPConstants.RUDP_HEADER_LEN && oldEP.ToString() == newEP.ToString())
            {
                try
                {
                    // A failure while parsing or handling the datagram is logged here so that the
                    // loop is still re-armed below.
                    connection.Receive(size);
                }
                catch (Exception ex)
                {
                    connection.LogError("RUDP: Fatal error occured - {0}", ex.Message);
                }
            }

            // Re-armed after every datagram, including dropped or failed ones, so receiving
            // continues.
            connection.BeginReceiveFrom(new AsyncCallback(OnEndReceive));
        }
        #endregion

        #region [I/O]
        /// <summary>
        /// Throws CommonCommunicationException when Port is still 0, that is, before Connect has
        /// run.
        /// </summary>
        private int UDPSendTo(byte[] buffer, int offset, int size)
        {
            if (!CheckForOperation())
            {
                throw new CommonCommunicationException(CommonCommunicationErrorCode.RUDP_SOCKET_NOT_ESTABLISHED_SEND);
            }

            return _rawSocket.SendTo(buffer, offset, size, SocketFlags.None, remoteEndpoint);
        }

        /// <summary>
        /// Blocking read used by RUDPReceiveFrom, guarded by the same port check as sending.
        /// </summary>
        private int UDPReceiveFrom(byte[] buffer, int offset, int size)
        {
            if (!CheckForOperation())
            {
                throw new CommonCommunicationException(CommonCommunicationErrorCode.RUDP_SOCKET_NOT_ESTABLISHED_SEND);
            }

            return _rawSocket.ReceiveFrom(buffer, offset, size, SocketFlags.None, ref remoteEndpoint);
        }

        #endregion

        #region [callback, internal invoke]

        private bool CheckForOperation()
        {
            // A port of 0 means Connect has not yet set the remote endpoint.
            if (Port == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Parses the datagram in RxSegmentBuffer into a new packet and hands it to flow control,
        /// which owns ordering and acknowledgement.
        /// </summary>
        private void Receive(int size)
        {
            Log("RUDP Rx: Len={0} {1}", size, UtilityMethods.ToHexString(RxSegmentBuffer, 0, size, true));

            RUDPPacket packet = newRUDPPacket(true);

            packet.Deserialize(RxSegmentBuffer, 0, size);

            this._rudpFlowControl.Receive(packet);
        }

        /// <summary>
        /// Sends one packet as a one-item list through flow control. It ignores the flow control
        /// result and always returns 0, and it adds no outgoing user data entry, so no async result
        /// is tied to it.
        /// </summary>
        public int SendWithBlockingMode(RUDPPacket packet)
        {
            List<RUDPPacket> convertedPackets = new List<RUDPPacket>();

            convertedPackets.Add(packet);

            this._rudpFlowControl.Send(convertedPackets);

            return 0;
        }

        /// <summary>
        /// Pop one integrated user data packet 
        /// </summary>
        public void CheckForIntegratedUserData()
        {
            // Null means flow control has no complete user data yet, in which case nothing is
            // queued and no receive runs.
            RUDPUserDataPacket userDataPacket = this._rudpFlowControl.CheckForIntegratedIncomingPacket();

            if (userDataPacket != null)
            {
                this.AddIncomingUserData(userDataPacket);

                // Runs a waiting receive now that complete data is queued.
                if (_receiveAsyncResult != null)
                {
                    if (!_receiveAsyncResult.IsCompleted)
                    {
                        // Re-runs Receive with the arguments stored in the pending result, so it
                        // now finds the queued packet and completes.
                        _receiveAsyncResult.Execute();
                    }
                }
            }
        }

        /// <summary>
        /// Static pass-through to RUDPFlowControl.InstallReceiveTimers for the given packet.
        /// </summary>
        public static void InstallDelayACKTimers(RUDPPacket packet)
        {
            RUDPFlowControl.InstallReceiveTimers(packet);
        }

        public void SetCloseWaitTimer()
        {
            this._rudpFlowControl.StartCloseWaitTimer();
        }

        /// <summary>
        /// Passes the packet to flow control, which buffers it until it can be assembled.
        /// </summary>
        public void AddIncomingPacket(RUDPPacket packet)
        {
            this._rudpFlowControl.AddIncomingPacket(packet);
        }

        /// <summary>
        /// Uses the same close path as BeginClose but with no async result. _closeAsyncResult may
        /// therefore be null when the close-wait callback runs.
        /// </summary>
        public void InactivityTimout()
        {
            this.Close(null, null);
        }

        public void CloseWaitTimerCallback(object state)
        {
            // Runs only while in CLOSE_WAIT, so a late timer after another transition does
            // nothing.
            if (this.SockState != RUDPSockState.CLOSE_WAIT)
            {
                return;
            }

            this.Log("Close Wait Timer Trigger...");

            // Timers are stopped before cleanup so no timer runs against the cleared queues.
            this._rudpTimerCtrl.Stop();

            // Queues are cleared and the state set to closed before pending operations complete,
            // so callbacks see a closed session.
            this.Clean();

            this.ChangeState(RUDPCloseState.Instance());

            if (_connectAsyncResult != null && !_connectAsyncResult.IsCompleted)
            {
                _connectAsyncResult.SetAsFailed(RUDPReplyResult.RUDPReply_ConnectFail);
            }

            if (_sendAsyncResult != null && !_sendAsyncResult.IsCompleted)
            {
                // Pending send and receive results are failed with 0, matching the zero results
                // those paths return when they do nothing.
                _sendAsyncResult.SetAsFailed(0);
            }

            if (_receiveAsyncResult != null && !_receiveAsyncResult.IsCompleted)
            {
                _receiveAsyncResult.SetAsFailed(0);
            }

            if (_closeAsyncResult != null)
            {
                _closeAsyncResult.SetAsCompleted(RUDPReplyResult.RUDPReply_Success);
            }
        }

        /// <summary>
        /// Pass-through that lets states acknowledge a packet through flow control.
        /// </summary>
        public void SendACK(RUDPPacket unackedPacket)
        {
            this._rudpFlowControl.SendACK(unackedPacket);
        }
        #endregion

        #region [state]
        /// <summary>
        /// The current state decides how the handshake goes and whether it succeeded.
        /// </summary>
        private bool ActiveOpen()
        {
            return _state.ActiveOpen(this);
        }

        private void PassiveOpen()
        {
            _state.PassiveOpen(this);
        }

        /// <summary>
        /// Errors from the state's close are logged rather than thrown, so only an error from
        /// Shutdown can escape to the caller.
        /// </summary>
        private void Close()
        {
            try
            {
                _state.Close(this);
            }
            catch (Exception e)
            {
                LogError("Raw Socket Shutdown error: " + e.Message);
            }
            finally
            {
                // The socket shuts down even if the state's close throws.
                _rawSocket.Shutdown();
            }
        }

        private void Synchronize()
        {
            _state.Synchronize(this);
        }

        private void Acknowledge()
        {
            _state.Acknowledge(this);
        }

        /// <summary>
        /// Sends one protocol packet through the current state, which decides how the packet is
        /// handled.
        /// </summary>
        public int Send(RUDPPacket packet)
        {
            return _state.Send(this, packet);
        }

        public void Receive(RUDPPacket packet)
        {
            _state.Receive(this, packet);
        }

        /// <summary>
        /// Replaces the state object, so every later call that delegates to _state, and SockState,
        /// uses the new state.
        /// </summary>
        public void ChangeState(IRUDPState state)
        {
            Log("RUDP State Changed from {0} to {1}.", _state.SockState.ToString(), state.SockState.ToString());

            _state = state;
        }
        #endregion

        /// <summary>
        /// Creates a packet with syn set to true, the form used for every incoming datagram in
        /// Receive(int).
        /// </summary>
        private static RUDPPacket newRUDPPacket(bool syn)
        {
            return new RUDPPacket(syn);
        }

        /// <summary>
        /// With an injected logger, messages go to UserOperation with the format and arguments.
        /// Otherwise they go to TraceLogger as verbose output.
        /// </summary>
        private void Log(string format, params object[] message)
        {
            if (_logger != null)
            {
                _logger.UserOperation(format, message);
            }
            else
            {
                TraceLogger.Instance.WriteVerbose(format, message);
            }
        }

        /// <summary>
        /// For an injected logger the message is formatted first with the invariant culture.
        /// TraceLogger receives the format and the arguments separately.
        /// </summary>
        public void LogError(string format, params object[] message)
        {
            if (_logger != null)
            {
                _logger.Error(string.Format(CultureInfo.InvariantCulture, format, message));
            }
            else
            {
                TraceLogger.Instance.WriteError(format, message);
            }
        }
    }
}
