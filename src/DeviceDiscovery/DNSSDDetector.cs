/*
 * Discovers radios on the local network with DNS-SD over multicast UDP and turns their
 * advertisements into attach and detach events for the base detector. The constructor loads the
 * config and builds one PTR query in advance. Start then launches two threads: a receive thread,
 * which binds the shared UDP client, joins the multicast group on usable adapters and keeps
 * re-sending the query, and a handling thread, which decodes the queued packets into radio
 * profiles. Attached profiles live in LDTDetectorBase._arrivedDevices, guarded by
 * arrivedDeviceListLocker, and are removed on a zero-TTL record, a conflicting newer advertisement
 * or a timer expiry. Network address changes rejoin the group on new or returning adapters.
 */
using System;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using DeviceDiscovery.DNSSDDecoder;
using System.Linq;
using Pritatro.Common.Communication;
using Pritatro.Common.Communication.CommonUtil;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Timers;
using System.Collections;

namespace Pritatro.Common.Communication.DeviceDiscovery
{
    /// <summary>
    /// The two worker threads share packets through _UDPRawMessages, and _newUDPMsgArrived wakes
    /// the consumer. The UDP client, the config and the query bytes are static, so constructing a
    /// second instance replaces the first one's config and query.
    /// </summary>
    public class DNSSDDetector : LDTDetectorBase, IDisposable
    {
        /// <summary>
        /// Static so that the static QueryDevices can read the port without an instance. Each
        /// constructor call sets it again.
        /// </summary>
        static DnsConfig _config = null;
        static readonly object sendingLocker = new object();
        /// <summary>
        /// Parsed from the config once in the constructor. It is used for joining and dropping the
        /// group and as the destination of every query.
        /// </summary>
        readonly IPAddress multicastIP = null;
        /// <summary>
        /// Sender of the latest datagram. It is reset to null before each Receive, so the endpoint
        /// queued with a packet is the one that Receive filled in.
        /// </summary>
        IPEndPoint remote = null;
        /// <summary>
        /// Bound by ReceiveThread and null until that thread first creates it, which is why the
        /// network-change callback checks it before joining.
        /// </summary>
        static UdpClient client = null;

        // Reach from threads all the os adapters available on the machine.
        public NetworkInterface[] networkAdapterArray = NetworkInterface.GetAllNetworkInterfaces();

        // This list is updated each time the network adapters change (up/down). It is used to keep track of adapters where we didn't enter the multicast group
        // (because of adapters 'down'), then joining the multicast group in later network adapters. It is reset if the multicast group loop fails once to (dropping all multicast group entries).
        public List<NetworkInterface> multicastConnectedAdapterList = new List<NetworkInterface>();

        /// <summary>
        /// Adapters from multicastConnectedAdapterList that were later seen down or missing.
        /// Finding one of them up again triggers a full rejoin. Adapters are compared by their
        /// physical address string throughout.
        /// </summary>
        public List<NetworkInterface> multicastDisconnectedAdapterList = new List<NetworkInterface>();

        private Thread _deviceHandleThread = null;
        private readonly AutoResetEvent _newMDNSArrived = new AutoResetEvent(false);
        /// <summary>
        /// Receives detach messages from deviceTimer_Elapsed. Writers lock its SyncRoot because
        /// that timer callback runs on a thread-pool thread.
        /// </summary>
        private readonly ArrayList _DNSSDMsgList = new ArrayList();
        private readonly AutoResetEvent _newUDPMsgArrived = new AutoResetEvent(false);
        /// <summary>
        /// Carries packets from ReceiveThread to DeviceHandleThread. A concurrent queue lets the
        /// two threads enqueue and dequeue without a shared lock.
        /// </summary>
        private readonly ConcurrentQueue<RawMDNSMessage> _UDPRawMessages = new ConcurrentQueue<RawMDNSMessage>();

        /// <summary>
        /// 5000 ms interval. Each tick runs deviceTimer_Elapsed, which turns the pending entries in
        /// detachFusion into detach messages.
        /// </summary>
        readonly System.Timers.Timer deviceDetachTimer = new System.Timers.Timer(Convert.ToDouble(5000));// 5 second
        /// <summary>
        /// The key is (sender IP, PTR domain name) and the value marks a pending detach.
        /// ProcessMDNSMessage fills it for zero-TTL records whose names contain FUSION_Prefix or
        /// FUTON_Prefix, and the timer drains it. It is locked because those two run on different
        /// threads.
        /// </summary>
        readonly Dictionary<KeyValuePair<string, string>, bool> detachFusion = new Dictionary<KeyValuePair<string, string>, bool>();
        /// <summary>
        /// Keyed by sender IP string. The timer callback removes an IP's entry when it queues that
        /// IP's pending detach.
        /// </summary>
        readonly Dictionary<string, long> iptimeDict = new Dictionary<string, long>();

        /// <summary>
        /// These become profile.PID. Joined with "_" and the serial number, they also form IMEI and
        /// DeviceInstanceID.
        /// </summary>
        public const string PCR_WIFI_PID = "WiFi_TorlalioTrbo";
        public const string PCR_BT_PID = "BT_TorlalioTrbo";
        public const string ASTRO_WIFI_PID = "WiFi_APX";
        public const string RC_WIFI_PID = "WiFi_RC";
        public const string RC_USB_PID = "USB_RC";
        /// <summary>
        /// Matched with Contains anywhere in the PTR domain name, not only at its start. The order
        /// of the checks in GenerateProfile therefore decides which branch a name takes.
        /// </summary>
        private const string MOTOTRBO_Prefix = "MOTOTRBO_";
        private const string ASTRO_Prefix = "APX ";
        private const string FUTON_Prefix = "Futon";
        private const string FUSION_Prefix = "Fusion";
        private const string VERTEX_Prefix = "Vertex";
        private const string VX_Prefix = "VX";
        private const string MackenziePrefix = "MOTOTRBO Ion_";
        /// <summary>
        /// Prepended to the exception text that is logged when joining or dropping the multicast
        /// group fails on an adapter.
        /// </summary>
        private const string RM_DP_WiFiConnectionErrorMessage = "The Device Programmer might not be connected to a Network Interfaces." +
            "This might affect programming radios via Wi-Fi. " +
            "If affected, please check the network connection and restart the RM Device Programmer.";

        /// <summary>
        /// Querying messages
        /// </summary>
        static byte[] queryMessage;

        /// <summary>
        /// TXT record keys read in GenerateProfile. Each lookup checks ContainsKey first; depending
        /// on the field, a missing key either leaves the field unset or rejects the advertisement.
        /// </summary>
        private const string AccessoryConnectionType = "acctype";

        private const string RadioModelNumber = "mn";

        private const string RadioSerialNumber = "sn";

        private const string TlsPsk = "tlsPsk";

        private const string FirmwareVersion = "fwvers";

        private const string FirmwareType = "fwtype";

        /// <summary>
        /// Accepted values of the AccessoryConnectionType key. Any value a branch does not handle
        /// makes GenerateProfile return null.
        /// </summary>
        private const string WiFiConnectionType = "WIFI";

        private const string BluetoothConnectionType = "BLUETOOTH";

        private const string UsbConnectionType = "USB";

        /// <summary>
        /// Prepended to the device name to form NetCfgInstanceId, chosen by connection type.
        /// </summary>
        private const string WiFiPrefix = "WiFi_";

        private const string BluetoothPrefix = "BT_";

        private const string UsbPrefix = "USB_";

        /// <summary>
        /// Milliseconds. It is the handling thread's longest wait for a new packet and the pause
        /// after a socket error other than a timeout.
        /// </summary>
        private const Int32 WAIT_MDNS_INTERVAL = 1000;

        /// <summary>
        /// Guards LDTDetectorBase._arrivedDevices during attach handling, detach handling and the
        /// timeout scan in DeviceHandleThread.
        /// </summary>
        private readonly object arrivedDeviceListLocker = new object(); // Object locker

        /// <summary>
        /// Loads the config from DnsConfigConstants.ConfigFilePath, parses the group address and
        /// builds the PTR query for the OTAPTCP service name once. Every later query sends these
        /// same bytes.
        /// </summary>
        public DNSSDDetector()
        {
            _detectorType = DeviceDetectorType.DNSSDDetector;

            // Replaced on every construction, so the most recently constructed detector's settings
            // are the ones the static members use.
            _config = new DnsConfig();
            _config.LoadConfig(DnsConfigConstants.ConfigFilePath);
            // IPAddress.Parse throws FormatException on a malformed GroupIP, so construction fails
            // in that case.
            multicastIP = IPAddress.Parse(_config.GroupIP);

            // Build Query Packet, store in query
            byte[] outPutBuffer = new byte[65535];
            // BuildCommandMessage writes into the 65535-byte scratch buffer, the largest value of
            // the UDP length field, and returns the number of bytes used. Only that many bytes are
            // copied into queryMessage.
            int templen = (new DnsQueryMessage(_config.OTAPTCP, (ushort)DnsQueryType.PTR).BuildCommandMessage(outPutBuffer));
            queryMessage = new byte[templen];
            Array.Copy(outPutBuffer, queryMessage, templen);
        }

        /// <summary>
        /// The one detector of the process, which the devices reach to detach or clear themselves.
        /// </summary>
        public static DNSSDDetector Instance()
        {
            return SingletonBase<DNSSDDetector>.Instance();
        }

        /// <summary>
        /// Rejects an empty group IP, service name or password index, or a zero port, before any
        /// thread exists. Otherwise it clears the stop flag and starts the handling and receive
        /// threads, which run until _isStopping is set.
        /// </summary>
        public override bool Start()
        {
            _isStopping = false;
            if (string.IsNullOrEmpty(_config.GroupIP) || string.IsNullOrEmpty(_config.OTAPTCP) || string.IsNullOrEmpty(_config.PasswordIndex) || _config.Port == 0)
            {
                TraceLogger.Instance.WriteVerbose("DNSSDDetector receive thread start failed...");
                return false;
            }
            _deviceHandleThread = new Thread(DeviceHandleThread);
            _deviceHandleThread.Start();
            // thread to receive device event/message since attached
            _receiveThread = new Thread(ReceiveThread);
            _receiveThread.Start();
            TraceLogger.Instance.WriteVerbose("DNSSDDetector receive thread started");
            return true;
        }

        
        /// <summary>
        /// Only raises the stop flag and stops the detach timer. Both threads see the flag on their
        /// next loop pass, so the receive thread may still finish a 20-second sleep or a 5-second
        /// Receive first. That thread's finally block closes the socket.
        /// </summary>
        public override void Stop()
        {
            _isStopping = true;
            TraceLogger.Instance.WriteVerbose("DNSSDDetector receive thread stopped");
            _newMDNSArrived.Set();
            deviceDetachTimer.Stop();
        }

        /// <summary>
        /// With reset, it drops the group and clears both adapter lists so every adapter is judged
        /// afresh. It then joins the group on each eligible adapter and finishes with a query so
        /// devices answer at once. The client must already be bound. A failure on one adapter is
        /// logged and the loop goes on.
        /// </summary>
        public void JoinMulticastGroupAndRequestServiceRecord(NetworkInterface[] latestNetworkAdapterArray, bool reset)
        {
            if (reset)
            {
                foreach (NetworkInterface connectedAdapter in multicastConnectedAdapterList)
                {
                    try
                    {
                        client.DropMulticastGroup(multicastIP);
                    }
                    catch (Exception e)
                    {
                        TraceLogger.Instance.WriteVerbose(RM_DP_WiFiConnectionErrorMessage + e.Message);
                    }
                }

                // We refill those 2 lists below
                multicastConnectedAdapterList.Clear();
                multicastDisconnectedAdapterList.Clear();

                TraceLogger.Instance.WriteVerbose("Multicast group dropped on all adapters");
            }
                                 
            foreach (NetworkInterface adapterCard in latestNetworkAdapterArray)
            {
                // This is the same eligibility test used for newcomers in
                // ResolveNetworkAddressChangedCallback.
                if (adapterCard.SupportsMulticast
                    && (adapterCard.OperationalStatus == OperationalStatus.Up)
                    && (adapterCard.NetworkInterfaceType != NetworkInterfaceType.Loopback))
                {
                    try
                    {
                        IPAddress selected_ip_address = null;
                        // The first IPv4 unicast address chooses the interface for the join. An
                        // adapter with no IPv4 address is skipped and recorded in neither list.
                        foreach (IPAddressInformation ip_Address in adapterCard.GetIPProperties().UnicastAddresses)
                        {
                            if (ip_Address.Address.AddressFamily == AddressFamily.InterNetwork)
                            {
                                selected_ip_address = ip_Address.Address;
                                break;
                            }
                        }
                        if (selected_ip_address == null)
                        {
                            continue;
                        }
                        client.JoinMulticastGroup(multicastIP, selected_ip_address);
                        
                        // Recorded only after the join succeeds, so an adapter whose join failed
                        // is treated as a newcomer on the next address change.
                        multicastConnectedAdapterList.Add(adapterCard);

                        TraceLogger.Instance.WriteVerbose("Joining multicast group IP:{0} on adapter IP:{1}", multicastIP, selected_ip_address);
                    }
                    catch (Exception e)
                    {
                        TraceLogger.Instance.WriteVerbose(RM_DP_WiFiConnectionErrorMessage + e.Message);
                    }
                }
            }

            // Now that we are good on joining a multicast group, request a service record
            DetectAllWiFiDevices();
        }

        /// <summary>
        /// Sends the prebuilt PTR query to the multicast group address on the configured port.
        /// </summary>
        public void DetectAllWiFiDevices()
        {
            QueryDevices(multicastIP.ToString());
        }


        /// <summary>
        /// Runs on each NetworkChange.NetworkAddressChanged event. First it joins the group on any
        /// eligible adapter found in neither list. If no adapter is new, it checks the recorded
        /// adapters for ones that went down or vanished and for ones that came back; a return
        /// triggers a full rejoin with reset.
        /// </summary>
        public void ResolveNetworkAddressChangedCallback(Object sender, EventArgs e)
        {
            try
            {
                NetworkInterface[] currentNetworkInterfaceArray = NetworkInterface.GetAllNetworkInterfaces();
                bool resetMulticastGroupOnAllAdapter = false;

                // Iterate on latest adapter list to find some newcomers
                foreach (NetworkInterface adapterCard in currentNetworkInterfaceArray)
                {
                    // A newcomer must be up, support multicast, not be loopback, and be absent
                    // from both lists by physical address.
                    if (adapterCard.SupportsMulticast
                        && (adapterCard.OperationalStatus == OperationalStatus.Up)
                        && (adapterCard.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                        && ((multicastConnectedAdapterList.Count(m => m.GetPhysicalAddress().ToString() == adapterCard.GetPhysicalAddress().ToString())) == 0)  // not already connected
                        && ((multicastDisconnectedAdapterList.Count(m => m.GetPhysicalAddress().ToString() == adapterCard.GetPhysicalAddress().ToString())) == 0)) // and not already disconnected)
                    {
                        // Set before the join attempt, so even a newcomer that fails or has no
                        // IPv4 address suppresses the down/up check for this event.
                        resetMulticastGroupOnAllAdapter = true; // newcomers adapter added, we should reset the loop on all adapter

                        // this is newcomers - join multicast group
                        try
                        {
                            IPAddress selected_ip_address = null;
                            foreach (IPAddressInformation ip_Address in adapterCard.GetIPProperties().UnicastAddresses)
                            {
                                if (ip_Address.Address.AddressFamily == AddressFamily.InterNetwork)
                                {
                                    selected_ip_address = ip_Address.Address;
                                    break;
                                }
                            }
                            if (selected_ip_address == null)
                            {
                                continue;
                            }

                            // Address changes can arrive before the bind, because ReceiveThread
                            // subscribes to them before its bind loop.
                            if (client != null)
                            {
                                client.JoinMulticastGroup(multicastIP, selected_ip_address);

                                TraceLogger.Instance.WriteVerbose("Joining multicast group IP:{0} on adapter IP:{1}", multicastIP, selected_ip_address);

                                multicastConnectedAdapterList.Add(adapterCard);
                            }
                            else
                            { 
                                TraceLogger.Instance.WriteVerbose("DNS-SD UDP client null!");
                            }                             
                        }
                        catch (Exception ex)
                        {
                            TraceLogger.Instance.WriteVerbose(RM_DP_WiFiConnectionErrorMessage + ex.Message);
                        }
                    }
                }

                // No reset in case of newcomers adapters.
                if (!resetMulticastGroupOnAllAdapter)
                {
                    // Let's check if any 'formerly disconnected' adapter have now joined the party / multicast group
                    bool joinMulticastGroup = false;
                    NetworkInterface foundAdapterCard = null;

                    // Each recorded adapter counts as disconnected if it is missing from the
                    // current adapter array, or if it is present with status Down.
                    foreach (NetworkInterface connectedAdapter in multicastConnectedAdapterList)
                    {
                        // Skip this check if adapter has either be dumped
                        if ((currentNetworkInterfaceArray.Count(m => m.GetPhysicalAddress().ToString() == connectedAdapter.GetPhysicalAddress().ToString())) > 0)
                        {
                            foundAdapterCard = currentNetworkInterfaceArray.First(m => m.GetPhysicalAddress().ToString() == connectedAdapter.GetPhysicalAddress().ToString());
                            joinMulticastGroup = (foundAdapterCard.OperationalStatus == OperationalStatus.Down);
                        }
                        else
                        {
                           joinMulticastGroup = true;
                        }
                        

                        // If adapter has been disconnected, append that adapter to this 'Formerly Disconnected adapter list'
                        if (joinMulticastGroup
                            && ((multicastDisconnectedAdapterList.Count(m => m.GetPhysicalAddress().ToString() == connectedAdapter.GetPhysicalAddress().ToString())) == 0))
                        {
                            multicastDisconnectedAdapterList.Add(connectedAdapter);
                        }

                        // or, if now connected, reset the loop on all adapter (over formerly disconnected ones)
                        else if ((foundAdapterCard != null)
                            && (foundAdapterCard.OperationalStatus != OperationalStatus.Down)
                            && ((multicastDisconnectedAdapterList.Count(m => m.GetPhysicalAddress().ToString() == connectedAdapter.GetPhysicalAddress().ToString())) > 0))
                        {
                            JoinMulticastGroupAndRequestServiceRecord(currentNetworkInterfaceArray, true);
                            // Needed because the rejoin clears and refills
                            // multicastConnectedAdapterList while it is being enumerated;
                            // continuing the foreach would throw InvalidOperationException.
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TraceLogger.Instance.WriteError("DNSSDDetector: " + ex.Message);
            }
        }

        /// <summary>
        /// Moves the last label of a three-label name to the front and appends ".local":
        /// "alpha.beta.gamma" becomes "gamma.alpha.beta.local". Names with any other number of
        /// labels are returned unchanged.
        /// </summary>
        string ResolveSRVRecordName(string srvName)
        {
            string arrivedDeviceName = srvName;
            string[] temp = srvName.Split('.');
            if (temp.Length == 3)
            {
                arrivedDeviceName = temp[2] + "." + temp[0] + "." + temp[1] + ".local";
            }
            return arrivedDeviceName;
        }

        /// <summary>
        /// Uses the static client, config port and queryMessage, so it needs a constructed detector
        /// and a bound client. The lock serialises sends from the receive thread, the
        /// network-change callback and other callers. Send errors are logged, not thrown.
        /// </summary>
        internal static void QueryDevices(string ip)
        {
            lock (sendingLocker)
            {
                try
                {
                    client.Send(queryMessage, queryMessage.Length, new IPEndPoint(IPAddress.Parse(ip), _config.Port));
                    TraceLogger.Instance.WriteVerbose("Send DNS-SD Query Packet to " + ip);
                }
                catch (Exception ex)
                {
                    TraceLogger.Instance.WriteError("Exception when sending query DNS-SD packet: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Builds a profile from one PTR record plus the other records of the same response, or
        /// returns null when required data is missing. Substrings of the domain name pick one of
        /// three branches, and each branch needs a TXT record named like the PTR domain. An SRV
        /// record with that name then supplies the port and the target. An A record for the target,
        /// or for some names the sender address, supplies the IP.
        /// </summary>
        LDTRadioProfile GenerateProfile(DnsResponseMessage response, IPEndPoint remotePoint, RecordPTR ptr)
        {
            LDTRadioProfile profile = new LDTRadioProfile();
            // DeviceName starts as the full domain name; the branches below may shorten or rewrite
            // it.
            profile.DomainName = profile.DeviceName = ptr.DomainName;
            profile.ConnectMode = LDTConnectMode.WIFI;
            profile.TTL = ((ResourceRecord)ptr).TTL;//Record TTL
            if (ptr.DomainName.Contains(ASTRO_Prefix) || ptr.DomainName.Contains(VERTEX_Prefix) || ptr.DomainName.Contains(VX_Prefix)) //Astro25 & Fusion
            {
                // DeviceName becomes the text before the first underscore; when ASTRO_Prefix
                // matched, the first space in it is then removed. For a name whose first
                // underscore is at index 5, the first 5 characters are kept.
                profile.DeviceName = ptr.DomainName.Substring(0, ptr.DomainName.IndexOf('_'));

                if (ptr.DomainName.Contains(ASTRO_Prefix))
                {
                    profile.DeviceName = profile.DeviceName.Remove(profile.DeviceName.IndexOf(' '), 1);
                }
                
                profile.DeviceDescription = ptr.DomainName;
                profile.PID = ASTRO_WIFI_PID;
                profile.UniqueLocation = "";
                profile.RadioType = RadioType.WIFI;
                profile.InstanceId = (uint)0;
                profile.NetCfgInstanceId = WiFiPrefix + profile.DeviceName;
                // Without a TXT record named like the PTR domain, the advertisement is rejected.
                if (response.TXTS.Count((m) => ((ResourceRecord)m).NAME == ptr.DomainName) > 0)
                {
                    var records = response.TXTS.First(m => ((ResourceRecord)m).NAME == ptr.DomainName);
                    if (records.Txts.ContainsKey(RadioSerialNumber))
                    {
                        profile.RadioSerialNumber = records.Txts[RadioSerialNumber];
                    }
                    else
                    {
                        // get radio serial number from Domain name
                        profile.RadioSerialNumber = ptr.DomainName.Substring(ptr.DomainName.IndexOf('_') + 1, ptr.DomainName.IndexOf('.') - (ptr.DomainName.IndexOf('_') + 1));
                    }
                }
                else
                {
                    return null;
                }
                // Serial-based identity. For PID "P" and serial "345", both IMEI and
                // DeviceInstanceID become "P_345".
                profile.UniqueLocation = profile.RadioSerialNumber;
                profile.IMEI = profile.PID + "_" + profile.RadioSerialNumber;
                profile.DeviceInstanceID = profile.PID + "_" + profile.RadioSerialNumber;
                profile.PhysicalLocation = profile.RadioSerialNumber;

                // Rewrites every SRV name of the shared response in place. The SRV lookup after
                // the branches then compares these rewritten names with the PTR domain name.
                if (response.SRVS.Count > 0)
                {
                    foreach (RecordSRV s in response.SRVS)
                    {
                        s.NAME = ResolveSRVRecordName(s.NAME);
                    }
                }
            }
            else if (ptr.DomainName.Contains(MOTOTRBO_Prefix))//MOTOTRBO
            {
                // In this branch RadioType and ProductFamily are fixed whatever connection type is
                // read below, so the SRV step gives every profile from it port "8002".
                profile.DeviceName = ptr.DomainName;
                profile.DeviceDescription = ptr.DomainName;
                profile.UniqueLocation = "";
                profile.RadioType = RadioType.BLUETOOTH;
                profile.ProductFamily = ProductFamily.MOTOTRBO_ION;
                profile.InstanceId = (uint)0;
                if (response.TXTS.Count((m) => ((ResourceRecord)m).NAME == ptr.DomainName) > 0)
                {
                    var records = response.TXTS.First(m => ((ResourceRecord)m).NAME == ptr.DomainName);
                    // Unlike the first branch, a missing serial key rejects the advertisement
                    // instead of taking the serial from the name.
                    if (records.Txts.ContainsKey(RadioSerialNumber))
                    {
                        profile.RadioSerialNumber = records.Txts[RadioSerialNumber];
                    }
                    else
                    {
                        return null;
                    }
                    // WIFI maps to PCR_WIFI_PID and BLUETOOTH to PCR_BT_PID. A missing or
                    // different value rejects the advertisement.
                    if (records.Txts.ContainsKey(AccessoryConnectionType))
                    {
                        if (records.Txts[AccessoryConnectionType] == WiFiConnectionType)
                        {
                            profile.NetCfgInstanceId = WiFiPrefix + profile.DeviceName;
                            profile.PID = PCR_WIFI_PID;
                        }
                        else if (records.Txts[AccessoryConnectionType] == BluetoothConnectionType)
                        {
                            profile.NetCfgInstanceId = BluetoothPrefix + profile.DeviceName;
                            profile.PID = PCR_BT_PID;
                        }
                        else
                        {
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }
                    
                }
                else
                {
                    return null;
                }
                profile.UniqueLocation = profile.RadioSerialNumber;
                profile.IMEI = profile.PID + "_" + profile.RadioSerialNumber;
                profile.DeviceInstanceID = profile.PID + "_" + profile.RadioSerialNumber;
                profile.PhysicalLocation = profile.RadioSerialNumber;

                if (response.SRVS.Count > 0)
                {
                    foreach (RecordSRV s in response.SRVS)
                    {
                        s.NAME = ResolveSRVRecordName(s.NAME);
                    }
                }
            }
            else if(ptr.DomainName.Contains(MackenziePrefix)) //Mackenzie
            {
                // Spaces become underscores, so "Ab Cd" gives "Ab_Cd" and NetCfgInstanceId has no
                // spaces.
                profile.DeviceName = ptr.DomainName.Replace(' ', '_');;
                profile.DeviceDescription = ptr.DomainName;
                profile.RadioType = RadioType.BLUETOOTH;
                profile.ProductFamily = ProductFamily.MACKENZIE;
                RecordTXT txt = response.TXTS.FirstOrDefault(m => ((ResourceRecord)m).NAME == ptr.DomainName);
                if (txt != null)
                {
                    if (txt.Txts.ContainsKey(RadioSerialNumber))
                    {
                        profile.RadioSerialNumber = txt.Txts[RadioSerialNumber];
                    }
                    else
                    {
                        return null;
                    }

                    // Model number and firmware fields are optional; keys that are absent leave
                    // these fields at their defaults.
                    if (txt.Txts.ContainsKey(RadioModelNumber))
                    {
                        profile.RadioModelNumber = txt.Txts[RadioModelNumber];
                    }

                    if (txt.Txts.ContainsKey(FirmwareVersion))
                    {
                        profile.BpFirmwareVersion = txt.Txts[FirmwareVersion];
                    }

                    if (txt.Txts.ContainsKey(FirmwareType))
                    {
                        profile.BpFirmwareType = txt.Txts[FirmwareType];
                    }

                    bool irmcSecure;
                    // TlsPsk is set only when the value parses as a boolean, "true" or "false" in
                    // any letter case. Otherwise the profile keeps its default.
                    if (txt.Txts.ContainsKey(TlsPsk) && (bool.TryParse(txt.Txts[TlsPsk], out irmcSecure)))
                    {
                        profile.TlsPsk = irmcSecure;
                    }

                    // Here the connection type also sets ConnectMode: WIFI or USB. Any other value
                    // rejects the advertisement.
                    if (txt.Txts.ContainsKey(AccessoryConnectionType))
                    {
                        if (txt.Txts[AccessoryConnectionType] == WiFiConnectionType)
                        {
                            profile.ConnectMode = LDTConnectMode.WIFI;
                            profile.NetCfgInstanceId = WiFiPrefix + profile.DeviceName;
                            profile.PID = RC_WIFI_PID;
                        }
                        else if (txt.Txts[AccessoryConnectionType] == UsbConnectionType)
                        {
                            profile.ConnectMode = LDTConnectMode.USB;
                            profile.NetCfgInstanceId = UsbPrefix + profile.DeviceName;
                            profile.PID = RC_USB_PID;
                        }
                        else
                        {
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
                profile.UniqueLocation = profile.RadioSerialNumber;
                profile.IMEI = profile.PID + "_" + profile.RadioSerialNumber;
                profile.DeviceInstanceID = profile.PID + "_" + profile.RadioSerialNumber;
                profile.PhysicalLocation = profile.RadioSerialNumber;
            }
            else
            {
                // An unrecognised name is logged but not rejected here. It goes on to the SRV step
                // with only the common fields set.
                TraceLogger.Instance.WriteError("Unknown MDNS Packet. " + ptr.DomainName);
            }

            // Every branch needs an SRV record named like the PTR domain; without one the result
            // is null.
            if (response.SRVS.Count(m => ((ResourceRecord)m).NAME == ptr.DomainName) > 0)
            {
                string target = response.SRVS.First(m => ((ResourceRecord)m).NAME == ptr.DomainName).Target;
                if (profile.RadioType == RadioType.BLUETOOTH && profile.ProductFamily == ProductFamily.MOTOTRBO_ION)
                {
                    // Profiles from the second branch pass this check and get the fixed port. All
                    // others take the port from the SRV record.
                    profile.PortName = "8002";
                }
                else
                {
                    profile.PortName = response.SRVS.First(m => ((ResourceRecord)m).NAME == ptr.DomainName).Port.ToString();
                }

                if (!string.IsNullOrEmpty(target))
                {
                    // The IP is chosen in this order: an A record named like the SRV target.
                    // Failing that, second-branch names take the first A record, or the sender
                    // address when there is none. Names containing FUSION_Prefix, FUTON_Prefix or
                    // the third branch's prefix take the sender address. Anything else is
                    // rejected, as is an empty target.
                    if (response.AS.Count((m) => ((ResourceRecord)m).NAME == target) > 0)
                    {
                        profile.IPAddress = response.AS.First(m => ((ResourceRecord)m).NAME == target).IP;
                    }
                    else if (ptr.DomainName.Contains(MOTOTRBO_Prefix))
                    {
                        if (response.AS.Count > 0)
                        {
                            profile.IPAddress = response.AS[0].IP;
                        }
                        else
                        {
                            profile.IPAddress = remotePoint.Address.ToString();
                        }
                    }
                    else if (ptr.DomainName.Contains(FUSION_Prefix) || ptr.DomainName.Contains(FUTON_Prefix) || ptr.DomainName.Contains(MackenziePrefix))
                    {
                        profile.IPAddress = remotePoint.Address.ToString();
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }

            return profile;
        }

        /// <summary>
        /// Owns the socket. It validates the config, subscribes to address changes, binds the
        /// client with retries, joins the group and sends the first query, and starts the detach
        /// timer. It then receives datagrams into _UDPRawMessages until stopped. An exception
        /// outside the inner handlers ends the thread, and the finally block closes the client in
        /// every case.
        /// </summary>
        private void ReceiveThread()
        {
            TraceLogger.Instance.WriteVerbose("Entering DNS-SD UDP client binding on port {1} with stop flag set to {0}", _isStopping, _config.Port);

            try
            {
                if (string.IsNullOrEmpty(_config.GroupIP) || string.IsNullOrEmpty(_config.OTAPTCP) || string.IsNullOrEmpty(_config.PasswordIndex) || _config.Port == 0)
                {
                    // Caught by the outer catch, which logs it, and the thread ends.
                    throw new GeneralError.GeneralException("DNS Config invalid");
                }

                // Subscribe to network change events
                NetworkChange.NetworkAddressChanged += new NetworkAddressChangedEventHandler(ResolveNetworkAddressChangedCallback);

                IPEndPoint multicastLocalEndPoint = new IPEndPoint(IPAddress.Any, _config.Port);

                // Wait up until we get the socket bound on the right port
                while (true)
                {
                    try
                    {
                        if (_isStopping)
                        {
                            return;
                        }
                        client = new UdpClient();
                        // ReuseAddress is set before Bind because a socket option that controls
                        // address sharing only affects binds made after it is set.
                        client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                        // Receive then gives up after 5 seconds with a TimedOut SocketException,
                        // which the loop below treats as routine.
                        client.Client.ReceiveTimeout = 5000;
                        client.Client.Bind(multicastLocalEndPoint);
                        TraceLogger.Instance.WriteVerbose("DNS-SD UDP client on port {0} successfully created.", _config.Port);

                        break;
                    }
                    catch (Exception e)
                    {
                        // Binding on the DNS-SD port failed (e.g. the port is already bound by another socket), wait and try again
                        TraceLogger.Instance.WriteError("DNSSDDetector error, DNS-SD UDP client creation on port {0} failed with exception: " + e.Message, _config.Port);

                        // Retries every 2 seconds until the bind succeeds or Stop raises the flag.
                        Thread.Sleep(2000);
                    }
                }
                
                // Join first adapter multicast group
                try
                {
                    // loop on all network adapter a first time, and multiple time as long as a new network adapter is detected using that function again.
                    JoinMulticastGroupAndRequestServiceRecord(networkAdapterArray, false);
                }
                catch (Exception grpError)
                {
                    TraceLogger.Instance.WriteError("JoinMulticastGroupAndRequestServiceRecord failed: " + grpError.Message);
                }
                // The detach timer starts only after the socket is bound and the first join has
                // run.
                deviceDetachTimer.Elapsed += (sender, args) => deviceTimer_Elapsed(sender);
                deviceDetachTimer.Start();

                TraceLogger.Instance.WriteVerbose("Starting MDNS packet listening loop with stop flag set to {0}", _isStopping);

                // Start receiving datagrams
                while (_isStopping == false)
                {
                    try
                    {
                        // Windows Firewall prevents out-in going connection, so no TCP socket fail over
                        remote = null;

                        // blocking call to wait until device package arrives
                        // first time send query otherwise no thing received
                        // if client.capacity is 0, then no udp packet to read, if client.capacity > 0, it means still data to read, so don't need to call queryDevice
                        if (client.Client.Available == 0)
                        {
                            // With nothing pending, it waits 20 seconds and queries again. With no
                            // traffic, each pass is the 20-second sleep plus up to 5 seconds
                            // blocked in Receive, so a query goes out about every 25 seconds.
                            System.Threading.Thread.Sleep(20000);
                            QueryDevices(multicastIP.ToString());
                        }

                        // Blocks until a datagram arrives or the 5-second timeout throws; remote
                        // is set to the sender's endpoint.
                        byte[] packageReceived = client.Receive(ref remote);
                        TraceLogger.Instance.WriteVoid("DNS-SD raw UDP received");

                        // Checked after Receive because Stop cannot interrupt the blocking call. A
                        // packet that arrives after Stop is dropped.
                        if (_isStopping)
                        {
                            break;
                        }                        
                     
                        // in case of bad package, filter
                        if (packageReceived == null || packageReceived.Length == 0 || remote == null || remote.Port != _config.Port)
                        {
                            // Empty packets, a missing sender, and a source port other than the
                            // configured one are discarded.
                            TraceLogger.Instance.WriteVoid("DNS-SD raw UDP discarded");
                            continue;
                        }

                        RawMDNSMessage rawMsg = new RawMDNSMessage
                        {
                            Message = packageReceived,
                            RemotePoint = remote
                        };
                        // Hands the packet to DeviceHandleThread; the event wakes it before its
                        // 1-second wait runs out.
                        _UDPRawMessages.Enqueue(rawMsg);
                        _newUDPMsgArrived.Set();
                    }
                    catch (SocketException e)
                    {
						// Only log socket 'Timed out' error if an actual error occurred (other than time-out)
                        if (e.SocketErrorCode != SocketError.TimedOut)
                        {
                            // Errors other than a timeout are logged and followed by a 1-second
                            // pause, so a persistent error does not spin the loop.
                            TraceLogger.Instance.WriteError("DNS-SD UDP socket exception: " + e.Message);
                            Thread.Sleep(WAIT_MDNS_INTERVAL);
                        }

                        // Written for every SocketException, timeouts included.
                        TraceLogger.Instance.WriteVoid("DNS-SD UDP receive timeout - no packet within {0}s", (client.Client.ReceiveTimeout / 1000));
                    }
                }
                TraceLogger.Instance.WriteVerbose("Exitting DNS-SD listening loop");
            }
            catch (Exception ex)
            {
                TraceLogger.Instance.WriteError("DNS-SD Detector threading exits with exception: " + ex.Message);
            }
            finally
            {
                // Closes the static client on every exit path of this thread, including a return
                // from the bind loop.
                try { if (client != null) client.Close(); } catch { /* Do nothing */ }
            }
        }

        /// <summary>
        /// Decodes one raw packet. A packet the decoder rejects yields null, which the handling
        /// thread skips instead of leaving its loop.
        /// </summary>
        internal OriginalPnPMsg DecodeMDNSMessage(RawMDNSMessage rawMsg)
        {
            DnsResponseMessage response = new DnsResponseMessage();
            try
            {
                response.DecodeReplyMessage(rawMsg.Message, 0, rawMsg.Message.Length);
            }
            catch
            {
				// Bad/unexpected packet received. Discard it to continue with the processing.
                return null;
            }

            return ProcessMDNSMessage(response, rawMsg.RemotePoint);
        }

        /// <summary>
        /// Looks only at PTR records named like the configured service name and returns at most one
        /// message per packet. That message is an attach for the first record with a positive TTL
        /// that yields a profile, or a detach for a record with a non-positive TTL. Goodbyes for
        /// names containing FUSION_Prefix or FUTON_Prefix return nothing. The result is null when
        /// no record produces a message.
        /// </summary>
        internal OriginalPnPMsg ProcessMDNSMessage(DnsResponseMessage response, IPEndPoint remotePoint)
        {
            foreach (RecordPTR ptr in response.PTRS.Where(m=>((ResourceRecord)m).NAME == _config.OTAPTCP))
            {
                DNSSDDecoderCreator.CreateDNSSDDecoder(ptr.DomainName);
                if (((ResourceRecord)ptr).TTL > 0)
                {
                    LDTRadioProfile profile = GenerateProfile(response, remotePoint, ptr);
                    if (profile == null)
                    {
                        continue;
                    }

                    return new OriginalPnPMsg
                    {
                        m_DeviceAction = DevPnPAction.DeviceAttached,
                        sDeviceName = ptr.DomainName,
                        radioProfile = profile
                    };
                }
                else
                {
                    // A non-positive TTL is a goodbye. For these names the detach is deferred: the
                    // pair (sender IP, domain) is flagged, and the timer queues the detach within
                    // about 5 seconds.
                    if (ptr.DomainName.Contains(FUSION_Prefix) || ptr.DomainName.Contains(FUTON_Prefix))
                    {
                        lock (detachFusion)
                        {
                            // Dictionary.Add would throw on an existing key, so an existing entry
                            // is only flagged again.
                            if (detachFusion.ContainsKey(new KeyValuePair<string, string>(remotePoint.Address.ToString(), ptr.DomainName)))
                            {
                                detachFusion[new KeyValuePair<string, string>(remotePoint.Address.ToString(), ptr.DomainName)] = true;
                                continue;  //Don't detach, waiting for ip time check
                            }
                            else
                            {
                                detachFusion.Add(new KeyValuePair<string, string>(remotePoint.Address.ToString(), ptr.DomainName), true);
                                continue;  //Don't detach, waiting for ip time check
                            }                            
                        }
                    }

                    // The detach carries the stored profile with the same domain name, or null if
                    // none is stored, in which case HandleDeviceDetached does nothing.
                    return new OriginalPnPMsg
                    {
                        m_DeviceAction = DevPnPAction.DeviceDetached,
                        sDeviceName = ptr.DomainName,
                        //Add DNS-SD already arrived radio profile for hander detached device
                        radioProfile = LDTDetectorBase._arrivedDevices.FirstOrDefault(m => m.DomainName == ptr.DomainName)
                    };
                }
            }
            return null;
        }

        /// <summary>
        /// Each pass waits up to 1 second and drains every queued packet into attach or detach
        /// handling. It then expires stored devices that were not advertised again in that batch.
        /// Because receivedMsgs covers only one pass, expiry depends on each profile's own timer,
        /// which is restarted on every matching advertisement.
        /// </summary>
        private void DeviceHandleThread()
        {
            List<OriginalPnPMsg> receivedMsgs = new List<OriginalPnPMsg>();
            TraceLogger.Instance.WriteVerbose("Entering DNS-SD message handling loop with stop flag set to {0}", _isStopping);
            while (_isStopping == false)
            {
                try
                {
                    //wait for 1s to receive new DNS-SD message
                    _newUDPMsgArrived.WaitOne(WAIT_MDNS_INTERVAL);
                    RawMDNSMessage rawMsg;
                    while (_UDPRawMessages.TryDequeue(out rawMsg))
                    {
                        var mdnsMsg = DecodeMDNSMessage(rawMsg);
                        if (mdnsMsg != null)
                        {
                            receivedMsgs.Add(mdnsMsg);
                            OnMDNSDeviceEvent(mdnsMsg);
                            // Stop ends the draining early; any remaining packets stay in the
                            // queue.
                            if (_isStopping == true)
                            {
                                break;
                            }
                        }
                    }

                    //check if some device not send advertisement for a while, means it was removed   
                    lock (arrivedDeviceListLocker)
                    {
                        List<LDTRadioProfile> timeoutDevices = new List<LDTRadioProfile>();
                        foreach (LDTRadioProfile radioProf in LDTDetectorBase._arrivedDevices)
                        {
                            // A device counts as seen if this batch had a message with its domain
                            // name and either no profile or the same ConnectMode. Unseen devices
                            // are detached only when CheckTimer returns false.
                            if (receivedMsgs.Any(s => s.sDeviceName == radioProf.DomainName &&
                            (s.radioProfile == null || (s.radioProfile as LDTRadioProfile).ConnectMode == radioProf.ConnectMode)) == false)
                            {
                                if (radioProf.CheckTimer() == false)
                                {
                                    timeoutDevices.Add(radioProf);
                                }
                            }
                        }
                        // Detached after the scan because DetachWifiDevice removes from
                        // _arrivedDevices, and removing during the foreach would throw.
                        timeoutDevices.ForEach(s => DetachWifiDevice(s));
                        // Cleared on each pass, so the next check counts only the next batch.
                        receivedMsgs.Clear(); 
                    }
                }
                catch (Exception e)
                {
                    TraceLogger.Instance.WriteError("Exception on DeviceHandleThread:" + e.Message);
                }
            }
            TraceLogger.Instance.WriteVerbose("Exitting DNS-SD message handling loop");
        }

        //Handle MDNS message when a device is attached or detached
        private void OnMDNSDeviceEvent(OriginalPnPMsg mdnsMsg)
        {
            TraceLogger.Instance.WriteVerbose("MDNS message event handling start...");           
            // Each handler's exceptions are caught here, so one bad message does not stop the
            // drain loop.
            if (mdnsMsg.m_DeviceAction == DevPnPAction.DeviceAttached)
            {
                try
                {
                    HandleDeviceAttached(mdnsMsg);
                }
                catch (Exception ex)
                {
                    TraceLogger.Instance.WriteError("Exception in DeviceDetectorBase::ProcessPnPMsgThread: " + ex);
                }
            }
            else if (mdnsMsg.m_DeviceAction == DevPnPAction.DeviceDetached)
            {
                try
                {
                    HandleDeviceDetached(mdnsMsg);
                }
                catch (Exception ex)
                {
                    TraceLogger.Instance.WriteError("Exception in DeviceDetectorBase::ProcessPnPMsgThread: " + ex);
                }
            }
            else
            {
                string sDebugMsg = "Received An Unclean PnP Message!";
                TraceLogger.Instance.WriteVerbose(sDebugMsg);
            }
        }

        /// <summary>
        /// A new domain name adds the profile and raises OnDeviceAdd. A known name is matched by
        /// serial number: the same IP and ConnectMode only restart the stored timer and raise no
        /// event. Otherwise the stored profile is removed with OnDeviceRemove, and the new one is
        /// added and announced.
        /// </summary>
        internal void HandleDeviceAttached(OriginalPnPMsg tmpMsg)
        {
            LDTRadioProfile profile = tmpMsg.radioProfile as LDTRadioProfile;
            lock (arrivedDeviceListLocker)
            {                
                bool notExistingDevice = true;                
                if (!LDTDetectorBase._arrivedDevices.Any(m => m.DomainName == profile.DomainName))//Add new device if it wasn't registered
                {
                    AddDeviceProfile(profile);
                }
                else
                {
                    LDTRadioProfile radioProfile = LDTDetectorBase._arrivedDevices.Find(m => m.RadioSerialNumber == profile.RadioSerialNumber);
                    //Reset timer if device with same domain name exist, or with same IP address, same connect mode
                    if (radioProfile.IPAddress == profile.IPAddress && radioProfile.ConnectMode == profile.ConnectMode)
                    {
                        radioProfile.StartTimer();
                        notExistingDevice = false;
                        TraceLogger.Instance.WriteVerbose("Device with IPAddress: {0} and SerialNumber: {1} is already connected, only resetting timer", profile.IPAddress, profile.RadioSerialNumber);
                    }
                    else 
                    {
                        // In this order the stale profile leaves the list and is announced as
                        // removed before the replacement is added and announced by OnDeviceAdd
                        // below.
                        LDTDetectorBase._arrivedDevices.Remove(radioProfile);
                        OnDeviceRemove(radioProfile);
                        AddDeviceProfile(profile);
                    }
                }

                if (notExistingDevice)
                {
                    OnDeviceAdd(profile);
                }
            }
        }

        /// <summary>
        /// Connects the profile's detach event to DetachWifiDevice before starting its timer, then
        /// stores the profile. Both callers hold arrivedDeviceListLocker.
        /// </summary>
        private void AddDeviceProfile(LDTRadioProfile profile)
        {
            profile.detach += new LDTRadioProfile.detachDeviceEventHandler(DetachWifiDevice);
            profile.StartTimer();
            LDTDetectorBase._arrivedDevices.Add(profile);
        }

        /// <summary>
        /// Takes the list lock and detaches the profile carried by the message. A message without a
        /// profile is ignored.
        /// </summary>
        private void HandleDeviceDetached(OriginalPnPMsg tmpMsg)
        {
            lock (arrivedDeviceListLocker)
            {
                LDTRadioProfile profile = tmpMsg.radioProfile as LDTRadioProfile;
                if (profile != null)
                {
                    DetachWifiDevice(profile);
                }
            }
        }

        /// <summary>
        /// Acts only if a stored profile matches on serial number, domain name and ConnectMode. It
        /// raises OnDeviceRemove first, then removes every match. It is called under
        /// arrivedDeviceListLocker from the timeout scan and from detach handling, and also runs as
        /// the profile's detach event handler.
        /// </summary>
        private void DetachWifiDevice(object sender, EventArgs e = null)
        {
            LDTRadioProfile profile = sender as LDTRadioProfile;
            if (profile != null && LDTDetectorBase._arrivedDevices.Any(m => m.RadioSerialNumber == profile.RadioSerialNumber && m.DomainName == profile.DomainName && m.ConnectMode == profile.ConnectMode))
            {
                OnDeviceRemove(profile);
                LDTDetectorBase._arrivedDevices.RemoveAll(m => m.RadioSerialNumber == profile.RadioSerialNumber && m.DomainName == profile.DomainName && m.ConnectMode == profile.ConnectMode);
            }
        }

        /// <summary>
        /// Runs on each 5-second tick. For every flagged (IP, name) pair, it queues a detach
        /// message for the name into _DNSSDMsgList, drops the IP from iptimeDict and collects the
        /// key. The keys are removed after the loop because a Dictionary cannot be changed while it
        /// is being enumerated.
        /// </summary>
        private void deviceTimer_Elapsed(object sender)
        {
            lock (detachFusion)
            {
                //Check if it's timer for detach fusion
                List<KeyValuePair<string, string>> removeFlag = new List<KeyValuePair<string, string>>();
                foreach (KeyValuePair<KeyValuePair<string, string>, bool> kvp in detachFusion)
                {
                    if (kvp.Value == true)
                    {
                        removeFlag.Add(kvp.Key);
                        //Create a DevicePnPMsg here, and add into queue waiting for UI hander
                        lock (_DNSSDMsgList.SyncRoot)
                        {
                            OriginalPnPMsg msg = new OriginalPnPMsg();
                            msg.m_DeviceAction = DevPnPAction.DeviceDetached;
                            msg.sDeviceName = kvp.Key.Value;
                            _DNSSDMsgList.Add(msg);
                        }
                        //Also remove this device in ip timestamp dictionary
                        iptimeDict.Remove(kvp.Key.Key);
                    }
                }
                foreach(KeyValuePair<string, string> remove in removeFlag)
                {
                    detachFusion.Remove(remove);
                }
            }
        }

        /// <summary>
        /// Dispose(true) releases the timer and the wait handles and raises the stop flag.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Sets the stop flag so both threads leave on their next pass, then closes the timer and
        /// both events. The receive thread closes the socket itself.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _isStopping = true;
                deviceDetachTimer.Close();
                _newMDNSArrived.Close();
                _newUDPMsgArrived.Close();
            }
        }
    }
}
