using System;
using System.Runtime.InteropServices;
using Pritatro.Common.Communication.DeviceDiscovery;

namespace Pritatro.Common.Communication
{
    /// <summary>
    /// The Windows setup-API calls the Tetra radio creator makes to find the device instance of a
    /// COM port: the classes of a setup class name, the devices of a class, their interface details
    /// and registry keys, the port name a key holds. They hand on to the device detectors' native
    /// calls; each returns false where the call fails, and where there is no Windows to call.
    /// </summary>
    public partial class WinAPIWrapper
    {
        private const uint DICS_FLAG_GLOBAL = 1;
        private const uint DIREG_DEV = 1;

        [DllImport("setupapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool SetupDiClassGuidsFromName(string className, [Out] Guid[] classGuidList, uint classGuidListSize, out uint requiredSize);

        /// <summary>
        /// The setup classes a class name ("Ports") stands for.
        /// </summary>
        public bool Wrapper_SetupDiClassGuidsFromName(string className, out Guid[] classGuids)
        {
            Guid[] found = new Guid[0];
            bool ok = Call(() =>
            {
                uint required;
                SetupDiClassGuidsFromName(className, null, 0, out required);
                if (required == 0)
                {
                    return false;
                }
                found = new Guid[required];
                return SetupDiClassGuidsFromName(className, found, required, out required);
            });
            classGuids = found;
            return ok;
        }

        public bool WrapperSetupDiGetClassDevs(ref IntPtr hDevInfo, ref Guid classGuid, IntPtr enumerator)
        {
            IntPtr info = IntPtr.Zero;
            Guid guid = classGuid;
            bool ok = Call(() => NativeAPISet.WrapperSetupDiGetClassDevs(ref info, ref guid, enumerator));
            hDevInfo = info;
            classGuid = guid;
            return ok;
        }

        public bool WrapperSetupDiDestroyDeviceInfoList(IntPtr hDevInfo)
        {
            return Call(() => NativeAPISet.WrapperSetupDiDestroyDeviceInfoList(hDevInfo));
        }

        internal bool WrapperSetupDiEnumDeviceInterfaces(IntPtr hDevInfo, uint index, ref DeviceDiscovery.NativeMethods.SP_DEVICE_INTERFACE_DATA interfaceData, ref Guid classGuid)
        {
            DeviceDiscovery.NativeMethods.SP_DEVICE_INTERFACE_DATA data = interfaceData;
            Guid guid = classGuid;
            bool ok = Call(() => NativeAPISet.WrapperSetupDiEnumDeviceInterfaces(hDevInfo, index, ref data, ref guid));
            interfaceData = data;
            classGuid = guid;
            return ok;
        }

        internal bool WrapperSetupDiGetDeviceInterfaceDetail(IntPtr hDevInfo, ref DeviceDiscovery.NativeMethods.SP_DEVICE_INTERFACE_DATA interfaceData,
            IntPtr detailData, uint detailDataSize, out uint requiredSize, ref DeviceDiscovery.NativeMethods.SP_DEVINFO_DATA devInfoData, out int lastError)
        {
            DeviceDiscovery.NativeMethods.SP_DEVICE_INTERFACE_DATA data = interfaceData;
            DeviceDiscovery.NativeMethods.SP_DEVINFO_DATA info = devInfoData;
            uint required = 0;
            int error = 0;
            bool ok = Call(() => NativeAPISet.WrapperSetupDiGetDeviceInterfaceDetail(hDevInfo, ref data, detailData, detailDataSize, out required, ref info, out error));
            interfaceData = data;
            devInfoData = info;
            requiredSize = required;
            lastError = error;
            return ok;
        }

        /// <summary>
        /// Opens the hardware key of the device, where a COM port keeps its name.
        /// </summary>
        internal bool WrapperSetupDiOpenDevRegKey(IntPtr hDevInfo, ref DeviceDiscovery.NativeMethods.SP_DEVINFO_DATA devInfoData, ref IntPtr hKey)
        {
            DeviceDiscovery.NativeMethods.SP_DEVINFO_DATA info = devInfoData;
            IntPtr key = IntPtr.Zero;
            bool ok = Call(() => NativeAPISet.WrapperSetupDiOpenDevRegKey(hDevInfo, ref info, ref key, DIREG_DEV, DICS_FLAG_GLOBAL));
            devInfoData = info;
            hKey = key;
            return ok;
        }

        /// <summary>
        /// The port name (PortName, "COM5") the device's key holds.
        /// </summary>
        public bool WrapperRegQueryVComName(IntPtr hKey, ref string portName)
        {
            string name = portName;
            bool ok = Call(() => NativeAPISet.WrapperRegQueryValueEx(hKey, "PortName", ref name));
            portName = name;
            return ok;
        }

        public bool WrapperRegCloseKey(IntPtr hKey)
        {
            return Call(() => NativeAPISet.WrapperRegCloseKey(hKey));
        }

        internal bool WrapperSetupDiGetDeviceInstanceId(IntPtr hDevInfo, DeviceDiscovery.NativeMethods.SP_DEVINFO_DATA devInfoData, ref string instanceId, int size)
        {
            string id = instanceId;
            bool ok = Call(() => NativeAPISet.WrapperSetupDiGetDeviceInstanceId(hDevInfo, devInfoData, ref id, size));
            instanceId = id;
            return ok;
        }
    }
}
