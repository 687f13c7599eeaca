/*
 * Carries byte packets to and from one radio endpoint through an MNIS service that the constructor
 * builds from the given configuration. OpenPort starts the service, checks that it is connected
 * and subscribes for data from the radio endpoint, so it must run before sends and receives. Sends
 * and receives block on the service's async calls, and positive timeouts are enforced by racing
 * each call against Task.Delay. Service errors come back as CommonCommunicationException with an
 * open, send or receive code. Buffer-based receives, peeking and the byte count throw
 * NotSupportedException.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Pritatro.Common.Communication.Mnis.Interfaces;
using CommonCommunicationError;
using Pritatro.Common.Communication.Mnis.Factory;
using System.IO;

namespace Pritatro.Common.Communication.CommunicationPipe
{
    public class SwitchOverMnisPipe : ISwitchOverPipe
    {
        private readonly IPEndPoint _radioIpEndpoint;
        private readonly IInternalMnisConfiguration _mnisConfiguration;
        private readonly IMnisService _mnisService;

        private bool _isDisposed;

        /// <summary>
        /// Holds a receive call that outlived its timeout. The next ReceiveData waits on this call
        /// instead of starting a new one, so its result goes to that caller rather than being
        /// dropped.
        /// </summary>
        private Task<byte[]> _pendingReceive;

        public SwitchOverMnisPipe(IPEndPoint radioIpEndpoint, IInternalMnisConfiguration mnisConfiguration)
        {
            _radioIpEndpoint = radioIpEndpoint;
            _mnisConfiguration = mnisConfiguration;

            var factory = new MnisServiceFactory<int>(_mnisConfiguration);

            _mnisService = factory.Create();
        }
        public int ReceiveTimeout { get; set; }
        public bool IsOpen { get; set; }
        public int AvailableReadBytesCount
        {
            get { throw new NotSupportedException(); }
        }

        public void OpenPort(int timeout)
        {
            try
            {
                var timeoutTask = _mnisService.StartAsync(_mnisConfiguration.MnisIPAddress, _mnisConfiguration.MnisPort);

                // With a positive timeout, the start task races a delay. If the delay finishes
                // first, ConnectFailed is thrown and the start task keeps running. A timeout of
                // zero or less waits with no limit.
                if (timeout > 0)
                {
                    var whenAnyTask = Task.WhenAny(timeoutTask, Task.Delay(timeout));
                    if (whenAnyTask.GetAwaiter().GetResult() != timeoutTask)
                    {
                        throw new CommonCommunicationException(CommonCommunicationErrorCode.ConnectFailed);
                    };

                }
                else
                {
                    timeoutTask.GetAwaiter().GetResult();
                }

            }
            catch (Exception ex) when (!(ex is CommonCommunicationException))
            {
                // The exception filter lets ConnectFailed and any other
                // CommonCommunicationException pass unchanged. Any other error becomes OpenFailed,
                // keeping only the original message.
                throw new CommonCommunicationException(CommonCommunicationErrorCode.OpenFailed, ex.Message);
            }


            // A finished start is not enough: the service must also report a connection. Otherwise
            // OpenFailed is thrown and IsOpen stays false.
            if (!_mnisService.IsConnected())
            {
                throw new CommonCommunicationException(CommonCommunicationErrorCode.OpenFailed);
            }

            IsOpen = true;

            // Subscribing happens after IsOpen is set, so an exception here still leaves IsOpen
            // true.
            _mnisService.SubscribeForDataRXReceived(_radioIpEndpoint);
        }

        public byte[] ReceiveData(int timeout)
        {
            try
            {
                // Receive is run on the thread pool so the wait can be bounded. On timeout, that
                // call keeps running and its result is returned by the next receive.
                var task = _pendingReceive ?? Task.Run(() => _mnisService.Receive(_radioIpEndpoint));
                _pendingReceive = null;

                // For example, a timeout of 500 throws ReceiveTimeOut after about 500 ms and keeps
                // the task for the next call. A timeout of zero or less waits for the receive with
                // no limit.
                if (timeout > 0)
                {
                    var delay = Task.Delay(timeout);
                    var anyTask = Task.WhenAny(task, delay);
                    if (anyTask.GetAwaiter().GetResult() == delay)
                    {
                        _pendingReceive = task;
                        throw new CommonCommunicationException(CommonCommunicationErrorCode.ReceiveTimeOut);
                    }
                }

                // If the receive task faulted, its exception is rethrown here. A non-communication
                // exception is then wrapped as ReceiveFailed.
                return task.GetAwaiter().GetResult();

            }
            catch (Exception ex) when(!(ex is CommonCommunicationException))
            {
                throw new CommonCommunicationException(CommonCommunicationErrorCode.ReceiveFailed, ex.Message);
            }

        }

        public byte[] ReceiveData()
        {
            return ReceiveData(ReceiveTimeout);
        }

        public byte[] ReceiveDataFromAnyIp(int timeout)
        {
            // Still reads only from the radio endpoint given at construction, the same as
            // ReceiveData(timeout).
            return ReceiveData(timeout);
        }

        public void SendData(byte[] buffer, int start, int length)
        {
            try
            {
                // The requested range is copied into an array of exactly that length. A null
                // buffer or a bad start or length fails here and is reported through
                // HandleWriteException as SendFailed.
                var byteData = new byte[length];
                Buffer.BlockCopy(buffer, start, byteData, 0, length);
                _mnisService.SendDataAsync(byteData, _radioIpEndpoint).GetAwaiter().GetResult();
            }
            catch (Exception exception)
            {
                HandleWriteException(exception);
            }
        }

        private static void HandleWriteException(Exception ex)
        {
            // Cases match on the simple type name, so an exception with that name from any
            // namespace takes the case. A disconnect gives SendFailed without the message, a
            // timeout gives SendTimeOut, and anything else gives SendFailed with the message.
            switch (ex.GetType().Name)
            {
                case "TcpConnectionDisconnectedException":
                    throw new CommonCommunicationException(CommonCommunicationErrorCode.SendFailed);
                case "TimeoutException":
                    throw new CommonCommunicationException(CommonCommunicationErrorCode.SendTimeOut, ex.Message);
                default:
                    throw new CommonCommunicationException(CommonCommunicationErrorCode.SendFailed, ex.Message);
            };
        }

        public byte[] RequestData(byte[] buffer, int start, int length)
        {
            SendData(buffer, start, length);
            // Uses ReceiveTimeout, which is 0 unless set, so by default the receive waits with no
            // limit.
            return ReceiveData();
        }

        public byte[] RequestData(byte[] buffer, int start, int length, int timeout)
        {
            SendData(buffer, start, length);

            return ReceiveData(timeout);
        }

        public void ClosePort()
        {
            Dispose();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool isDisposing)
        {
            // The flag makes Stop run only on the first close or dispose, and later calls do
            // nothing. With isDisposing false, only the flag is set.
            if (_isDisposed) return;

            if (isDisposing)
            {
                _mnisService.Stop();
                IsOpen = false;
            }

            _isDisposed = true;
        }

        public byte[] PeekData(int length, int timeOut)
        {
            throw new NotSupportedException();
        }

        public int ReceiveData(byte[] buffer, int start)
        {
            throw new NotSupportedException();
        }

        public int ReceiveData(byte[] buffer, int start, int timeout)
        {
            throw new NotSupportedException();
        }

        public int ReceiveData(byte[] buffer, int start, int timeout, int expectedlength)
        {
            throw new NotSupportedException();
        }

        public Stream GetStream()
        {
            return null;
        }
    }
}
