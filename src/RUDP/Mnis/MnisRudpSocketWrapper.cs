using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Pritatro.Common.Communication.Mnis.Interfaces;
using Pritatro.Common.LogUtility;

namespace Pritatro.Common.Communication.RUDP.Mnis
{
    /// <summary>
    /// The datagram transport of a reliable-UDP connection carried through the MNIS gateway: each
    /// datagram to the radio is sent through the MNIS service, and each one the radio sends comes
    /// back from it. The service is started on first use.
    /// </summary>
    internal class MnisRudpSocketWrapper : IRawSocketWrapper
    {
        private readonly IInternalMnisConfiguration configuration;
        private readonly IMnisService service;
        private readonly ILog logger;
        private readonly IPEndPoint radio;
        private readonly object startLock = new object();
        private bool started;

        public MnisRudpSocketWrapper(IInternalMnisConfiguration configuration, IMnisServiceFactory serviceFactory, ILog logger, IPEndPoint radio)
        {
            this.configuration = configuration;
            // One service per wrapper. It is started lazily by EnsureStarted and stopped only by
            // Shutdown.
            this.service = serviceFactory.Create();
            this.logger = logger;
            this.radio = radio;
        }

        /// <summary>
        /// Returns the bytes sent, or -1 when the gateway does not take them.
        /// </summary>
        public int SendTo(byte[] buffer, int offset, int size, SocketFlags socketFlags, EndPoint remoteEP)
        {
            try
            {
                this.EnsureStarted();
                // Copies just the offset..offset+size slice, because the service takes a whole
                // array.
                byte[] data = new byte[size];
                Buffer.BlockCopy(buffer, offset, data, 0, size);
                // Blocks until the send completes. A remoteEP that is not an IPEndPoint throws
                // InvalidCastException, which the catch below turns into -1.
                this.service.SendDataAsync(data, (IPEndPoint)remoteEP).GetAwaiter().GetResult();
                return size;
            }
            catch (Exception e)
            {
                this.logger?.Error(e, "MNIS RUDP Tx error");
                return -1;
            }
        }

        /// <summary>
        /// Waits for the radio's next datagram; -1 when the gateway connection fails.
        /// </summary>
        public int ReceiveFrom(byte[] buffer, int offset, int size, SocketFlags socketFlags, ref EndPoint remoteEP)
        {
            try
            {
                this.EnsureStarted();
                // Blocks until a datagram from this radio arrives. remoteEP is always set to the
                // radio, whatever the caller passed.
                byte[] data = this.service.Receive(this.radio);
                // A longer datagram is cut to the buffer and the rest is lost. For example, 1500
                // bytes into size 1024 returns 1024.
                int count = Math.Min(size, data.Length);
                Buffer.BlockCopy(data, 0, buffer, offset, count);
                remoteEP = this.radio;
                return count;
            }
            catch (Exception e)
            {
                this.logger?.Error(e, "MNIS RUDP Rx error");
                return -1;
            }
        }

        public IAsyncResult BeginReceiveFrom(byte[] buffer, int offset, int size, SocketFlags socketFlags, ref EndPoint remoteEP,
            AsyncCallback callback, object state)
        {
            var completion = new TaskCompletionSource<int>(state);
            // ReceiveFrom catches everything, so SetResult always runs and the task never faults.
            // A failure shows up as -1.
            Task.Run(() =>
            {
                EndPoint from = this.radio;
                completion.SetResult(this.ReceiveFrom(buffer, offset, size, socketFlags, ref from));
                // The result is set before the callback, so EndReceiveFrom inside the callback
                // returns at once.
                callback?.Invoke(completion.Task);
            });
            return completion.Task;
        }

        public int EndReceiveFrom(IAsyncResult asyncResult, ref EndPoint endPoint)
        {
            endPoint = this.radio;
            return ((Task<int>)asyncResult).GetAwaiter().GetResult();
        }

        public void Shutdown()
        {
            this.service.Stop();
        }

        private void EnsureStarted()
        {
            // The lock makes a concurrent first send and receive start the service only once.
            // started is set only after both steps succeed, so a failed start is retried on the
            // next call.
            lock (this.startLock)
            {
                if (!this.started)
                {
                    this.service.StartAsync(this.configuration.MnisIPAddress, this.configuration.MnisPort).GetAwaiter().GetResult();
                    this.service.SubscribeForDataRXReceived(this.radio);
                    this.started = true;
                }
            }
        }
    }
}
