/*
 * Listens on a fixed UDP port on a background thread and turns each 10-byte datagram into an
 * LDTRadioProfile connected over USB. The profile's IP is the sender's address and its password
 * identifier is the trimmed payload. Start launches the thread, which retries binding the port
 * every second and then receives until Stop or Dispose sets _isStopping, after which it closes the
 * socket. Each new profile takes its key from the shared _passwords list, is appended to the
 * static _arrivedDevices list and is announced through OnDeviceAdd, so every detector built on
 * LDTDetectorBase sees the same devices.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Pritatro.Common.Communication;
using Pritatro.Common.Communication.CommonUtil;
using System.Linq;

namespace Pritatro.Common.Communication.DeviceDiscovery
{
    // Class that provides notification of RNDIS devices as they are connected and disconnected.
    public class LDTDetector: LDTDetectorBase, IDisposable
    {
        /// <summary>
        /// Created by the background thread once binding succeeds, and null until then, which
        /// Dispose checks for.
        /// </summary>
        private UdpClient _client;
        private readonly int port = 9998; 

        public LDTDetector()
        {
            _detectorType = DeviceDetectorType.LTEDetector;
        }

        public override bool Start()
        {
            _isStopping = false;
            // Each call creates and starts a new thread, and true is returned while the port bind
            // may still be retrying.
            _receiveThread = new Thread(new ThreadStart(BackgroundThread));
            _receiveThread.Start();
            return true;
        }

        public override void Stop()
        {
            // Only sets the flag. The thread sees it after the current Receive returns or times
            // out and the one-second pause ends, so stopping can take about six seconds.
            _isStopping = true;
        }

        private void BackgroundThread()
        {
            while (true)
            {
                try
                {
                    if (_isStopping)
                    {
                        return;
                    }
                    // Binding throws while the port is taken. The catch waits a second and tries
                    // again, and _isStopping is checked before each attempt.
                    _client = new UdpClient(port);
                    // Makes Receive throw a SocketException with TimedOut after 5000 ms of
                    // silence, so the loop gets a chance to recheck _isStopping.
                    _client.Client.ReceiveTimeout = 5000;
                    break;
                }
                catch
                {
                    Thread.Sleep(1000);
                }
            }

            IPEndPoint remote = null;

            while (!_isStopping)
            {
                try
                {
                    ReceiveUDP(remote);
                }
                catch (Exception ex)
                {
                    SocketException e = ex as SocketException;
                    // Timeouts are the normal idle case and are not logged; any other failure is
                    // logged and the loop carries on.
                    if (e == null || e.SocketErrorCode != SocketError.TimedOut)
                    {
                        TraceLogger.Instance.WriteError(ex.Message);
                    }
                }
                finally
                {
                    Thread.Sleep(1000);
                }
            }

            _client.Close();
        }

        private void ReceiveUDP(IPEndPoint remote)
        {
           // Receive fills this method's copy of remote with the sender's endpoint, which then
           // supplies the profile's IPAddress.
           byte[] res = _client.Receive(ref remote);
            
           if (_isStopping)
           {
               return;
           }

           if (res != null && res.Length != 0)
           {
               string response = Encoding.UTF8.GetString(res).Trim();

               // Only datagrams of exactly 10 raw bytes, counted before trimming, are treated as
               // announcements; other lengths are ignored.
               if (res.Length == 10)
               {
                   LDTRadioProfile profile = new LDTRadioProfile();
                   profile.PID = LTE_REPEATER_PID;
                   profile.IPAddress = remote.Address.ToString();
                   profile.PasswordId = response;
                   profile.ConnectMode = LDTConnectMode.USB;
                   // The identifier is looked up among pre-shared-key entries. On a match, the
                   // first entry's key material becomes the password; otherwise an error is logged
                   // and the profile is still added with no password.
                   if (_passwords.Count(m => m.AuthType == AuthenticationType.PreSharedKey && m.PreSharedKey_ID == profile.PasswordId) > 0)
                   {
                       profile.Password = _passwords.First(m => m.AuthType == AuthenticationType.PreSharedKey && m.PreSharedKey_ID == profile.PasswordId).PreSharedKey_Material;
                   }
                   else
                   {
                       TraceLogger.Instance.WriteError(string.Format("Password identifier <{0}> in broadcast messge from IP: <{1}> invalid",
                       profile.PasswordId, profile.IPAddress));
                   }
                   // Only when LDT and DNSSD not arrived do the process
                   if (_arrivedDevices.Count(m => m.IPAddress == profile.IPAddress && string.IsNullOrEmpty(m.IMEI)) == 0)
                   {
                       _arrivedDevices.Add(profile);
                       OnDeviceAdd(profile);
                   } 
               }
           }
        }

        #region IDisposable Members
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion IDisposable Members

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _isStopping = true;
                if (_client != null)
                    _client.Close();
            }
        }
    }
}
