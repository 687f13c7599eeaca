/*
 * Listens for UDP broadcasts on a fixed port and turns each 10-byte datagram into a wired device
 * profile whose payload is treated as a password identifier. BackgroundThread first retries
 * binding the socket once a second until it succeeds or a stop is requested. It then calls
 * ReceiveUDP in a loop until the stop flag is set. ReceiveUDP looks up the matching pre-shared key
 * in UDPDeviceManager and raises OnDeviceAdd only when the manager accepts the profile as new.
 * Dispose sets the shared stop flag and closes the socket so both loops can exit.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Pritatro.Common.Communication.CommonUtil;

namespace Pritatro.Common.Communication.DeviceDiscovery
{
    /// <summary>
    /// Implements the UDP-based device detector for PBB devices (via DevSwitch UDP forwarding mechanism)
    /// </summary>
    public class PBBDetector : UDPDetectorBase, IDisposable
    {
        /// <summary>
        /// Every profile this detector creates gets this PID, so it marks a device as found through
        /// this UDP path.
        /// </summary>
        public static readonly string PBB_PID = "_PBB_Device";

        private UdpClient _client;
        /// <summary>
        /// The port is bound in BackgroundThread, and every later receive uses it.
        /// </summary>
        private int port = 9998;

        public PBBDetector()
        {
            // The base class reads this value to tell which kind of detector raised a device
            // event.
            base._detectorType = DeviceDetectorType.PBBDeviceDetector;
        }

        protected override void BackgroundThread()
        {
            TraceLogger.Instance.WriteVerbose("Entering UDP client binding on port {1} with stop flag set to {0}", _isStopping, port);
            while (!_isStopping)
            {
                try
                {
                    // The 5 second receive timeout stops Receive from blocking forever, so the
                    // loop can see the stop flag even when no packets arrive.
                    _client = new UdpClient(port)
                    {
                        Client =
                        {
                            ReceiveTimeout = 5000 //5 Sec recieve timeout
                        }
                    };
                    TraceLogger.Instance.WriteVerbose("UDP client on port {0} successfully created.", port);
                    break;
                }
                catch
                {
                    TraceLogger.Instance.WriteVerbose("UDP client binding on port {0} failed, trying again...", port);
                    // If the port is busy, the bind is retried every second, so the listening loop
                    // cannot start until the bind succeeds.
                    Thread.Sleep(1000);
                }

            }


            //Enter the listening loop, receiving broadcast announcements from phones
            TraceLogger.Instance.WriteVerbose("Starting UDP listening loop with stop flag set to {0}", _isStopping);
            while (!_isStopping)
            {
                try
                {
                    ReceiveUDP();
                }
                catch (Exception ex)
                {
                    var sockEx = ex as SocketException;
                    // A timeout only means nothing arrived within 5 seconds and is not logged; any
                    // other error is logged and listening carries on.
                    if (sockEx != null && sockEx.SocketErrorCode == SocketError.TimedOut)
                        continue;

                    TraceLogger.Instance.WriteError(ex.Message);
                    continue;
                }
                finally
                {
                    // This pause runs after every pass, including timeouts and errors, so at most
                    // one datagram is read per second.
                    Thread.Sleep(1000);
                }
            }

            TraceLogger.Instance.WriteVerbose("Exitting UDP listening loop");
        }

        private void ReceiveUDP()
        {
            IPEndPoint ep = null;
            // Receive fills ep with the sender's address, which becomes the profile's IPAddress.
            byte[] data = _client.Receive(ref ep);
            TraceLogger.Instance.WriteVerbose("Received UDP packet of length {0} from IP {1}", data == null ? "null" : (object)data.Length, ep.Address.ToString());
            if ((data != null) && (data.Length > 0))
            {
                string passwordId = Encoding.UTF8.GetString(data).Trim();
                // The length check uses the raw byte count before trimming, so padded payloads of
                // another length are ignored.
                if (data.Length == 10) // if password_identifier 0 length==5  if password_identifier 6 length==10
                {
                    UDPRadioProfile _profile = new UDPRadioProfile();
                    _profile.PID = PBB_PID;
                    _profile.IPAddress = ep.Address.ToString();
                    _profile.PasswordId = passwordId;
                    _profile.DeviceConnectionMode = UDPDeviceConnectionMode.Wired;
                    _profile.HostDetector = this;

                    TraceLogger.Instance.WriteVerbose(" Received password identifier: <{0}>", _profile.PasswordId);

                    // Only pre-shared-key entries whose ID matches are used, and the first match
                    // supplies the key material.
                    if (UDPDeviceManager.Instance.Passwords.Count(m => m.AuthType == AuthenticationType.PreSharedKey && m.PreSharedKey_ID == _profile.PasswordId) > 0)
                    {
                        _profile.Password = UDPDeviceManager.Instance.Passwords.First(m => m.AuthType == AuthenticationType.PreSharedKey && m.PreSharedKey_ID == _profile.PasswordId).PreSharedKey_Material;
                    }
                    else
                    {
                        // If no entry matches, the profile is still passed to AddProfile, but with
                        // no Password set.
                        TraceLogger.Instance.WriteError("Password identifier <{0}> in broadcast messge from IP: <{1}> invalid", _profile.PasswordId, _profile.IPAddress);
                        // ultimately, will not complete handshake with devices unless device is built with that password..
                    }

                    //Add profile to device manager, device manager will decide if this is a new device
                    //or not and return appropriate value.                
                    if (UDPDeviceManager.Instance.AddProfile(_profile))
                    {
                        OnDeviceAdd(_profile); //send message out            
                    }
                }
            }
        }

        /// <summary>
        /// This method tears down the detection utility and cleans up after itself
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Closing the socket makes any pending Receive throw; the loop catches it and then
            // sees the stop flag.
            _isStopping = true;
            if (_client != null)
            {
                _client.Close();
                _client = null;
            }
        }
    }
}
