/*
 * Watches for network-adapter PnP arrivals and removals, keeps matching radios in
 * _currentExistDevice and raises attach and detach events for them. ExtractRadioInformationHelper
 * parses VID and PID from the device name and rejects other vendors and device classes. It then
 * walks SetupAPI interfaces to find the instance whose ID contains the device's location, filling
 * IDs, parent ID and location. GetRadioIPInformation reads the adapter's NetCfgInstanceId from its
 * registry key, and RetreiveDeviceIPAddress later maps that ID to a live network interface,
 * copying its name, MAC and peer address. Detach matches tracked profiles by the same location
 * string.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Principal;

using Microsoft.Win32;
using Pritatro.Common.Communication.CommonUtil;

namespace Pritatro.Common.Communication.DeviceDiscovery
{
    // Class that provides notification of RNDIS devices as they are connected and disconnected.
    public class RNDISDetector : PnPDeviceDetectorBase
    {

        public override event DeviceEventHandler deviceAttached;
        public override event DeviceEventHandler deviceDetached;

        /// <summary>
        /// Device setup class enumerated in GetRadioIPInformation. The same GUID appears in the
        /// registry path that ReadNetworkInfoFromRegistry opens.
        /// </summary>
        private static readonly string USB_NET_CLASS_INTERFACE = "4D36E972-E325-11CE-BFC1-08002BE10318";
        /// <summary>
        /// Interface class that becomes _radioClass; arriving device names must contain it.
        /// </summary>
        private static readonly string NETADAPTOR_CLASS_INTERFACE = "AD498944-762F-11D0-8DCB-00C04FC3358C";

        /// <summary>
        /// Registry value holding the adapter's network configuration ID, which
        /// RetreiveValidIpAddress compares with NetworkInterface.Id.
        /// </summary>
        private readonly string _keyValueName = "NetCfgInstanceId";

        public RNDISDetector()
        {
            DetectorType = DeviceDetectorType.RNDISDetector;
        }

        protected override void InitDevClassGUIDList()
        {
            _radioClass = new Guid(NETADAPTOR_CLASS_INTERFACE);
            // _radioClass is the class that ExtractRadioInformationHelper later looks for in
            // device names.
            lstValidGuid.Add(_radioClass);
        }

        protected override void HandleDeviceAttached(OriginalPnPMsg orgPnPMsg)
        {
            // The handler is copied to a local first, so an unsubscribe on another thread between
            // the null check and the call cannot leave a null delegate.
            DeviceEventHandler tempDevChangeEvent = deviceAttached;
            IRadioProfile classRadioInfo = new RNDISRadioProfile();

            if (ExtractRadioInformation(orgPnPMsg, ref classRadioInfo))
            {
                // Only successfully parsed radios are tracked, which lets detach find them later.
                // A failed parse raises no event.
                _currentExistDevice.Add(classRadioInfo);

                if (tempDevChangeEvent != null)
                {
                    DeviceMsgEventArgs argsDeviceChange = new DeviceMsgEventArgs { PnPAction = DevPnPAction.DeviceAttached };
                    argsDeviceChange.RadioInfoSet.Add(classRadioInfo);
                    tempDevChangeEvent(this, argsDeviceChange);
                }
            }
        }

        protected override void HandleDeviceDetached(OriginalPnPMsg orgPnPMsg)
        {
            RNDISRadioProfile tempClassRadioInfo = new RNDISRadioProfile();
            bool isDeviceExist = false;
            int deviceExistIndex = 0;
            DeviceEventHandler tempDevChangeEvent = deviceDetached;
            // The location taken from the departing device's name is searched for inside each
            // tracked DeviceInstanceID, the same containment test used during attach.
            string comparedDeviceLocation = GetDevCurrentLocationFromDevName(orgPnPMsg.sDeviceName);
            comparedDeviceLocation = comparedDeviceLocation.ToUpperInvariant();

            // Stops at the first match, so only one profile is removed and reported even if
            // several contain the location.
            for (int iLoop = 0; iLoop < _currentExistDevice.Count; iLoop++)
            {
                // The cast throws if a tracked entry is not an RNDISRadioProfile.
                tempClassRadioInfo = (RNDISRadioProfile)_currentExistDevice[iLoop];

                if (tempClassRadioInfo.DeviceInstanceID.IndexOf(comparedDeviceLocation, StringComparison.OrdinalIgnoreCase) != -1)
                {
                    isDeviceExist = true;
                    deviceExistIndex = iLoop;
                    break;
                }
            }

            if (isDeviceExist)
            {
                // A departure that matches no tracked radio is ignored and raises no event.
                _currentExistDevice.RemoveAt(deviceExistIndex);

                if (tempDevChangeEvent != null)
                {
                    DeviceMsgEventArgs argsDeviceChange = new DeviceMsgEventArgs();
                    argsDeviceChange.PnPAction = DevPnPAction.DeviceDetached;
                    argsDeviceChange.RadioInfoSet.Add(tempClassRadioInfo);
                    tempDevChangeEvent(this, argsDeviceChange);
                }
            }
        }

        protected override bool ExtractRadioInformationHelper(OriginalPnPMsg orgPnPMsg, ref IRadioProfile radioInfo)
        {
            RNDISRadioProfile rndisRadioInfo = radioInfo as RNDISRadioProfile;

            if (rndisRadioInfo == null)
            {
                return false;
            }

            bool retVal = false;
            bool bSuccess = true;
            IntPtr hDevInfo = IntPtr.Zero;
            NativeMethods.SP_DEVINFO_DATA devInfoData = new NativeMethods.SP_DEVINFO_DATA();
            NativeMethods.SP_DEVICE_INTERFACE_DATA strDevIntfData = new NativeMethods.SP_DEVICE_INTERFACE_DATA();
            string comparedDeviceLocation = "";
            string sInstanceId = "";

            // The name is upper-cased inside the message itself, so the caller's OriginalPnPMsg
            // changes too, and that form is stored as DeviceName.
            orgPnPMsg.sDeviceName = orgPnPMsg.sDeviceName.ToUpperInvariant();
            rndisRadioInfo.DeviceName = orgPnPMsg.sDeviceName;

            string upperDeviceName = orgPnPMsg.sDeviceName;
            // Takes the four characters after each marker: a name containing VID_1234&PID_ABCD
            // yields VID 1234 and PID ABCD. If a marker is absent, IndexOf gives -1 and characters
            // 3 to 6 are taken instead; Substring throws if fewer than four characters remain.
            int startPos = upperDeviceName.IndexOf("VID_", StringComparison.OrdinalIgnoreCase);
            rndisRadioInfo.VID = upperDeviceName.Substring(startPos + 4, 4);

            startPos = upperDeviceName.IndexOf("PID_", StringComparison.OrdinalIgnoreCase);
            rndisRadioInfo.PID = upperDeviceName.Substring(startPos + 4, 4);

            // Any other vendor ID ends the parse with false before any SetupAPI call.
            if (!rndisRadioInfo.VID.ToUpperInvariant().Equals("0CAD"))
            {
                return retVal;
            }

            TraceLogger.Instance.WriteVerbose("Detected a pritatro rndis radio - PID : " + rndisRadioInfo.PID);

            // Guid.ToString gives lowercase hex, so it is upper-cased to match the already
            // upper-cased name. Names without this class are rejected.
            if (orgPnPMsg.sDeviceName.Contains(_radioClass.ToString().ToUpperInvariant()))
            {
                _devClass = _radioClass;
            }
            else
            {
                return retVal;
            }

            // The wrapper takes the GUID by ref, so it works on a copy and the result is written
            // back to _devClass.
            Guid classCopy = _devClass;

            // Builds a device information set for the interface class. On failure, the enumeration
            // below is skipped and false is returned.
            if (!NativeAPISet.WrapperSetupDiGetClassDevs(ref hDevInfo,
                                                     ref classCopy, IntPtr.Zero))
            {
                _devClass = classCopy;
                bSuccess = false;

                if (hDevInfo != IntPtr.Zero)
                {
                    NativeAPISet.WrapperSetupDiDestroyDeviceInfoList(hDevInfo);
                }
            }
            _devClass = classCopy;

            if (bSuccess)
            {
                // SetupAPI needs cbSize set to each structure's size before it fills them.
                devInfoData.cbSize = (uint)Marshal.SizeOf(typeof(NativeMethods.SP_DEVINFO_DATA));
                strDevIntfData.cbSize = (uint)Marshal.SizeOf(typeof(NativeMethods.SP_DEVICE_INTERFACE_DATA));
                comparedDeviceLocation = GetDevCurrentLocationFromDevName(orgPnPMsg.sDeviceName);
                comparedDeviceLocation = comparedDeviceLocation.ToUpperInvariant();
            }

            if (bSuccess)
            {
                Guid classCopy1 = _devClass;

                // Enumerates interfaces by index until the wrapper returns false. A match is an
                // instance ID that contains the location derived from the PnP device name.
                for (int iLoop = 0; NativeAPISet.WrapperSetupDiEnumDeviceInterfaces(hDevInfo, (uint)iLoop, ref strDevIntfData, ref classCopy1); iLoop++)
                {
                    _devClass = classCopy1;
                    int buf = 0;
                    uint datasize = 0;

                    // No detail buffer is passed. The call serves here to fill devInfoData for the
                    // instance ID and devnode lookups that follow.
                    if (NativeAPISet.WrapperSetupDiGetDeviceInterfaceDetail(hDevInfo, ref strDevIntfData, IntPtr.Zero, 0, out datasize, ref devInfoData, out buf))
                    {
                        // Reads the instance ID with a 1024-character limit.
                        if (NativeAPISet.WrapperSetupDiGetDeviceInstanceId(hDevInfo, devInfoData, ref sInstanceId, 1024))
                        {
                            if (sInstanceId.IndexOf(comparedDeviceLocation, StringComparison.OrdinalIgnoreCase) != -1)
                            {
                                // Set before the parent lookups, so a later failure leaves it
                                // filled even though false is returned.
                                rndisRadioInfo.DeviceInstanceID = sInstanceId;

                                uint dwParent = 0;
                                // If the parent devnode or its ID cannot be read, the scan stops
                                // with the result still false.
                                bool bWrapperCallSuccess = NativeAPISet.Wrapper_CM_Get_Parent(devInfoData.DevInst, ref dwParent);

                                if (!bWrapperCallSuccess)
                                {
                                    break;
                                }

                                rndisRadioInfo.InstanceId = devInfoData.DevInst;

                                string deviceInstanceID = "";
                                bWrapperCallSuccess = NativeAPISet.Wrapper_CM_Get_Device_ID(dwParent, ref deviceInstanceID);

                                if (!bWrapperCallSuccess)
                                {
                                    break;
                                }

                                rndisRadioInfo.ParentDeviceInstanceID = deviceInstanceID;
                                // UniqueLocation copies PhysicalLocation, so
                                // RNDISRadioProfile.RadioIdString becomes the PID plus this
                                // location.
                                rndisRadioInfo.PhysicalLocation = GetPhysicalLocationFromDeviceInstance(sInstanceId);
                                rndisRadioInfo.UniqueLocation = rndisRadioInfo.PhysicalLocation;

                                // Fills NetCfgInstanceId when it is found; its outcome does not
                                // affect retVal.
                                GetRadioIPInformation(ref rndisRadioInfo);

                                retVal = true;
                                break;
                            }
                        }
                    }
                }

                _devClass = classCopy1;
            }

            // Releases the device information set once enumeration is over.
            NativeAPISet.WrapperSetupDiDestroyDeviceInfoList(hDevInfo);

            return retVal;
        }

        public override bool DeviceChanged(OriginalPnPMsg pnpMsg)
        {
            RNDISRadioProfile device = pnpMsg.radioProfile as RNDISRadioProfile;
            // Simulated messages must carry an RNDIS profile. Other simulated messages are
            // rejected before the base class sees them.
            if (pnpMsg.isSimulated && device == null)
            {
                return false;
            }

            return base.DeviceChanged(pnpMsg);
        }

        /// <summary>
        /// Returns true whatever happens; success shows only as profile.NetCfgInstanceId being set.
        /// </summary>
        private bool GetRadioIPInformation(ref RNDISRadioProfile profile)
        {
            bool blSuccess = false;
            bool retVal = true;

            IntPtr hDevInfo = IntPtr.Zero;
            IntPtr hKey = IntPtr.Zero;
            NativeMethods.SP_DEVINFO_DATA devInfoData = new NativeMethods.SP_DEVINFO_DATA();

            Guid USBClass = new Guid(USB_NET_CLASS_INTERFACE);

            try
            {
                // Limits enumeration to devices under the USB enumerator.
                IntPtr enumerateStr = Marshal.StringToHGlobalUni("USB");

                if (!NativeAPISet.WrapperSetupDiGetClassDevs(ref hDevInfo,
                                                          ref USBClass,
                                                          enumerateStr))
                {
                    retVal = false;
                }

                devInfoData.cbSize = (uint)Marshal.SizeOf(typeof(NativeMethods.SP_DEVINFO_DATA));

                if (retVal)
                {
                    // Walks the class's USB devices until one has the instance ID found in
                    // ExtractRadioInformationHelper.
                    for (int iLoop = 0; NativeAPISet.WrapperSetupDiEnumDeviceInfo(hDevInfo, (uint)iLoop, ref devInfoData); iLoop++)
                    {
                        // Checked at the top, so after a successful read the loop ends on the next
                        // enumerated device.
                        if (blSuccess)
                        {
                            break;
                        }

                        string tempInstanceId = "";
                        bool bWrapperCallSuccess = NativeAPISet.Wrapper_CM_Get_Device_ID(devInfoData.DevInst, ref tempInstanceId);

                        // A failed ID lookup ends the whole scan rather than skipping just that
                        // device.
                        if (!bWrapperCallSuccess)
                        {
                            break;
                        }

                        if (profile.DeviceInstanceID != tempInstanceId)
                        {
                            continue;
                        }

                        if (NativeAPISet.WrapperSetupDiOpenDevRegKey(hDevInfo,
                            ref devInfoData,
                            ref hKey,
                            2,
                            1))
                        {

                            string sValue = string.Empty;

                            // A missing value closes the key and scanning continues. hKey is reset
                            // to zero after every close.
                            if (!NativeAPISet.WrapperRegQueryValueEx(hKey, _keyValueName, ref sValue))
                            {
                                NativeAPISet.WrapperRegCloseKey(hKey);
                                hKey = IntPtr.Zero;
                                continue;
                            }

                            profile.NetCfgInstanceId = sValue;
                            NativeAPISet.WrapperRegCloseKey(hKey);
                            hKey = IntPtr.Zero;
                            blSuccess = true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions are written to Trace and swallowed, and the finally block still
                // releases the device set.
                Trace.WriteLine("Exception in RNDISDetector::GetRadioIPInformation: " + e);
            }
            finally
            {
                if (hDevInfo != IntPtr.Zero)
                {
                    NativeAPISet.WrapperSetupDiDestroyDeviceInfoList(hDevInfo);
                }
            }

            return true;
        }

        /// <summary>
        /// Needs NetCfgInstanceId from GetRadioIPInformation. On success, the profile gets a fixed
        /// port name plus the adapter's name and MAC. Its IPAddress is the gateway or DHCP server
        /// address the adapter reports, not the host's own IP.
        /// </summary>
        public static bool RetreiveDeviceIPAddress(ref RNDISRadioProfile profile)
        {
            bool success = false;

            // find the RNDIS device by Id
            NetworkAdapterInfo radioNetwork = RetreiveValidIpAddress(profile.NetCfgInstanceId);

            // if the rndis interface is found
            if (radioNetwork != null)
            {
                profile.PortName = "8002";
                profile.DeviceDescription = radioNetwork.Name;
                profile.MacAddress = radioNetwork.MacAddress;
                profile.IPAddress = radioNetwork.IPAddress;

                success = true;

                TraceLogger.Instance.WriteVerbose("Extract RNDIS device IP Address : {0} DhcpEnabled={1}",
                  profile.IPAddress, radioNetwork.IsDhcpEnabled.ToString());
            }
            else
            {
                // When no usable interface exists yet, the calling thread is blocked for one
                // second before false is returned.
                TraceLogger.Instance.WriteVerbose("RNDIS Device was not UP, waiting...");
               System.Threading.Thread.Sleep(1000);
               success = false;
            }

            return success;
        }


        // read the primary dhcp ip address from the RNDIS network interface
        private static NetworkAdapterInfo RetreiveValidIpAddress(string NetCfgInstanceId)
        {
            // Only the interface whose Id equals the given ID is examined, and only if it supports
            // IPv4. The first such interface ends the search, either with a result or with null.
            foreach (NetworkInterface item in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (item.Id != NetCfgInstanceId)
                    continue;

                IPInterfaceProperties adapterProps = item.GetIPProperties();
                if (item.Supports(NetworkInterfaceComponent.IPv4))
                {
                    IPv4InterfaceProperties ipv4 = adapterProps.GetIPv4Properties();
                    if (ipv4 != null)
                    {
                        // When DHCP is turned on for the interface WinPE generates default IP,
                        // and the DHCP server address will be "0.0.0.0".
                        // Attemps to use this client IP will fail for discovery process.
                        if (ipv4.IsDhcpEnabled == false)
                        {
                            GatewayIPAddressInformationCollection gateways = adapterProps.GatewayAddresses;
                            if (gateways.Count > 0)
                            {
                                if (gateways[0].Address.ToString() != "255.255.255.255" &&
                                    gateways[0].Address.ToString() != "0.0.0.0")
                                {
                                    return (new NetworkAdapterInfo(item.Name, item.GetPhysicalAddress().ToString(), gateways[0].Address.ToString(), false));
                                }
                           }
                            // no valid ip on the interface.
                            return null;
                        }

                        IPAddressCollection dhcps = adapterProps.DhcpServerAddresses;

                        // With DHCP, the first DHCP server address is used under the same two
                        // exclusions, and IsDhcpEnabled is reported as true.
                        if (dhcps.Count > 0)
                        {
                            if (dhcps[0].ToString() != "255.255.255.255" &&
                                dhcps[0].ToString() != "0.0.0.0")
                            {
                               return (new NetworkAdapterInfo(item.Name, item.GetPhysicalAddress().ToString(), dhcps[0].ToString(), true));
                            }
                        }

                        // no valid ip on the interface.
                        return null;
                    }
                }
            }

            return null;
        }

        // read connection from registry table
        [RegistryPermissionAttribute(SecurityAction.Assert, Read = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\services\Tcpip\Parameters\Interface")]
        private static NetworkAdapterInfo ReadNetworkInfoFromRegistry(string id)
        {
            // Reads DHCP data for the interface ID from the Tcpip registry key. Both the leased
            // address and the server must be present and be neither broadcast nor unspecified. The
            // connection's display name comes from a second key and stays empty if that key is
            // missing or fails to open. Any other failure is logged and yields null.
            RegistryKey rksub = null;
            NetworkAdapterInfo retVal = null;

            string keyName = @"SYSTEM\CurrentControlSet\services\Tcpip\Parameters\Interfaces\" + id;

            try
            {

                rksub = Registry.LocalMachine.OpenSubKey(keyName);

                if (rksub != null)
                {
                    // Get DHCP Ip Address
                    string dhcpIpAddress = (string)rksub.GetValue("DhcpIPAddress");

                    // Get DHCP Server
                    string dhcpServerIp = (string)rksub.GetValue("DhcpServer");

                    // if there is dhcp server set on the interface
                    if ((dhcpServerIp != null) &&
                        (dhcpServerIp != "255.255.255.255" && dhcpServerIp != "0.0.0.0") &&
                        (dhcpIpAddress != null) &&
                        (dhcpIpAddress != "255.255.255.255" && dhcpIpAddress != "0.0.0.0"))
                    {
                        string ConnectionName = "";
                        string connectionKeyName = "";
                        RegistryKey ConnectionKey = null;

                        try
                        {
                            connectionKeyName = @"SYSTEM\CurrentControlSet\Control\Network\{4D36E972-E325-11CE-BFC1-08002BE10318}\" + id + @"\Connection";
                            ConnectionKey = Registry.LocalMachine.OpenSubKey(connectionKeyName);

                            if (ConnectionKey != null)
                            {
                                ConnectionName = (string)ConnectionKey.GetValue("Name");
                            }
                        }
                        catch (Exception evt)
                        {
                            TraceLogger.Instance.WriteError("Open Registry Key Failed: {0}, {1}", connectionKeyName, evt.Message);
                        }
                        finally
                        {
                            if (ConnectionKey != null)
                            {
                                ConnectionKey.Close();
                            }
                        }


                        // Built only when both DHCP values pass. The DHCP server becomes the
                        // address, the MAC is empty and the name may be empty.
                        retVal = new NetworkAdapterInfo(ConnectionName, string.Empty, dhcpServerIp, true);
                    }
                }
                else
                {
                    TraceLogger.Instance.WriteError("Open Registry Key Failed: {0}", keyName);
                }

            }
            catch (Exception evt)
            {
                // A non-string registry value makes the casts above throw; that ends up here and
                // null is returned.
                TraceLogger.Instance.WriteError("Open Registry Key Failed: {0}, {1}", keyName, evt.Message);
            }
            finally
            {
                if (rksub != null)
                {
                    rksub.Close();
                }
            }

            return retVal;
        }

    }

    /// <summary>
    /// RetreiveValidIpAddress and ReadNetworkInfoFromRegistry put the gateway or DHCP server
    /// address in IPAddress, not the host's own address.
    /// </summary>
    internal class NetworkAdapterInfo
    {
        public string Name;
        public string MacAddress;
        public string IPAddress;
        public bool IsDhcpEnabled;
        public NetworkAdapterInfo(string name, string macAddress, string ipAddress, bool isDhcpEnabled)
        {
            Name = name;
            MacAddress = macAddress;
            IPAddress = ipAddress;
            IsDhcpEnabled = isDhcpEnabled;
        }
    }
}
