using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Pritatro.Common.Communication.DeviceDiscovery
{
    /// <summary>
    /// The native device calls in the form the detectors use: each returns whether it succeeded
    /// and hands its result back through ref/out arguments.
    /// </summary>
    internal static class NativeAPISet
    {
        private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);
        private const uint DIGCF_PRESENT = 0x02;
        private const uint DIGCF_DEVICEINTERFACE = 0x10;
        private const int ERROR_INSUFFICIENT_BUFFER = 122;
        private const int CR_SUCCESS = 0;
        private const int KEY_READ = 0x20019;
        private const int DBT_DEVTYP_DEVICEINTERFACE = 5;
        private const uint DEVICE_NOTIFY_WINDOW_HANDLE = 0;

        /// <summary>
        /// Present devices of the class: with an enumerator (such as "USB") the GUID is a setup
        /// class, without one it is a device interface class.
        /// </summary>
        public static bool WrapperSetupDiGetClassDevs(ref IntPtr hDevInfo, ref Guid classGuid, IntPtr enumerator)
        {
            uint flags = enumerator == IntPtr.Zero ? DIGCF_PRESENT | DIGCF_DEVICEINTERFACE : DIGCF_PRESENT;
            hDevInfo = NativeMethods.SetupDiGetClassDevs(ref classGuid, enumerator, IntPtr.Zero, flags);
            if (hDevInfo == INVALID_HANDLE_VALUE)
            {
                hDevInfo = IntPtr.Zero;
                return false;
            }
            return true;
        }

        public static bool WrapperSetupDiDestroyDeviceInfoList(IntPtr hDevInfo)
        {
            return NativeMethods.SetupDiDestroyDeviceInfoList(hDevInfo);
        }

        public static bool WrapperSetupDiEnumDeviceInterfaces(IntPtr hDevInfo, uint index, ref NativeMethods.SP_DEVICE_INTERFACE_DATA interfaceData, ref Guid classGuid)
        {
            return NativeMethods.SetupDiEnumDeviceInterfaces(hDevInfo, IntPtr.Zero, ref classGuid, index, ref interfaceData);
        }

        /// <summary>
        /// Fills devInfoData for the interface. Without a detail buffer the call reports an
        /// insufficient buffer, which counts as success here; lastError holds the error code.
        /// </summary>
        public static bool WrapperSetupDiGetDeviceInterfaceDetail(IntPtr hDevInfo, ref NativeMethods.SP_DEVICE_INTERFACE_DATA interfaceData,
            IntPtr detailData, uint detailDataSize, out uint requiredSize, ref NativeMethods.SP_DEVINFO_DATA devInfoData, out int lastError)
        {
            bool ok = NativeMethods.SetupDiGetDeviceInterfaceDetail(hDevInfo, ref interfaceData, detailData, detailDataSize, out requiredSize, ref devInfoData);
            lastError = ok ? 0 : Marshal.GetLastWin32Error();
            return ok || lastError == ERROR_INSUFFICIENT_BUFFER;
        }

        public static bool WrapperSetupDiGetDeviceInstanceId(IntPtr hDevInfo, NativeMethods.SP_DEVINFO_DATA devInfoData, ref string instanceId, int size)
        {
            StringBuilder buffer = new StringBuilder(size);
            int required;
            if (!NativeMethods.SetupDiGetDeviceInstanceId(hDevInfo, ref devInfoData, buffer, size, out required))
            {
                return false;
            }
            instanceId = buffer.ToString();
            return true;
        }

        public static bool WrapperSetupDiEnumDeviceInfo(IntPtr hDevInfo, uint index, ref NativeMethods.SP_DEVINFO_DATA devInfoData)
        {
            return NativeMethods.SetupDiEnumDeviceInfo(hDevInfo, index, ref devInfoData);
        }

        /// <summary>
        /// Opens the device's registry key of the given kind (1 hardware, 2 driver) and scope
        /// (1 global) for reading.
        /// </summary>
        public static bool WrapperSetupDiOpenDevRegKey(IntPtr hDevInfo, ref NativeMethods.SP_DEVINFO_DATA devInfoData, ref IntPtr hKey, uint keyType, uint scope)
        {
            hKey = NativeMethods.SetupDiOpenDevRegKey(hDevInfo, ref devInfoData, scope, 0, keyType, KEY_READ);
            if (hKey == INVALID_HANDLE_VALUE)
            {
                hKey = IntPtr.Zero;
                return false;
            }
            return true;
        }

        public static bool Wrapper_CM_Get_Parent(uint devInst, ref uint parent)
        {
            return NativeMethods.CM_Get_Parent(out parent, devInst, 0) == CR_SUCCESS;
        }

        public static bool Wrapper_CM_Get_Device_ID(uint devInst, ref string deviceId)
        {
            StringBuilder buffer = new StringBuilder(1024);
            if (NativeMethods.CM_Get_Device_ID(devInst, buffer, buffer.Capacity, 0) != CR_SUCCESS)
            {
                return false;
            }
            deviceId = buffer.ToString();
            return true;
        }

        public static bool WrapperRegQueryValueEx(IntPtr hKey, string valueName, ref string value)
        {
            StringBuilder buffer = new StringBuilder(1024);
            uint size = (uint)buffer.Capacity * 2;
            uint type;
            if (NativeMethods.RegQueryValueEx(hKey, valueName, IntPtr.Zero, out type, buffer, ref size) != 0)
            {
                return false;
            }
            value = buffer.ToString();
            return true;
        }

        public static bool WrapperRegCloseKey(IntPtr hKey)
        {
            return NativeMethods.RegCloseKey(hKey) == 0;
        }

        /// <summary>
        /// Has arrivals and removals of devices with the interface class sent to the window;
        /// returns the notification handle, or zero.
        /// </summary>
        public static IntPtr WrapperRegisterDeviceNotification(IntPtr hWnd, Guid interfaceClass)
        {
            // DEV_BROADCAST_DEVICEINTERFACE: size, device type, reserved, class GUID, empty name.
            int size = 12 + 16 + 4;
            IntPtr filter = Marshal.AllocHGlobal(size);
            try
            {
                for (int i = 0; i < size; i += 4)
                {
                    Marshal.WriteInt32(filter, i, 0);
                }
                Marshal.WriteInt32(filter, 0, size);
                Marshal.WriteInt32(filter, 4, DBT_DEVTYP_DEVICEINTERFACE);
                Marshal.StructureToPtr(interfaceClass, filter + 12, false);
                return NativeMethods.RegisterDeviceNotification(hWnd, filter, DEVICE_NOTIFY_WINDOW_HANDLE);
            }
            finally
            {
                Marshal.FreeHGlobal(filter);
            }
        }

        public static bool WrapperUnregisterDeviceNotification(IntPtr handle)
        {
            return NativeMethods.UnregisterDeviceNotification(handle);
        }
    }
}
