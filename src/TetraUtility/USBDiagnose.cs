using System;
using System.Runtime.InteropServices;

namespace Pritatro.Common.Communication.TetraUtility
{
    using static Pritatro.Common.Communication.TetraUtility.NativeMethods;

    /// <summary>
    /// USB diagnosis of a radio on a virtual COM port (Windows only): the status of its hub port,
    /// a control request or a port reset through the radio's serial driver.
    /// </summary>
    public static class USBDiagnose
    {
        /// <summary>
        /// Hub I/O control: the connection information of one hub port.
        /// </summary>
        private const uint IOCTL_USB_GET_NODE_CONNECTION_INFORMATION = 0x0022040C;

        /// <summary>
        /// The radio serial driver's own control codes (device type serial port, functions 0x800
        /// and 0x801, buffered): pass a USB control request to the device, reset its USB port.
        /// </summary>
        private const uint IOCTL_VCOM_USB_CONTROL_REQUEST = (0x1B << 16) | (0x800 << 2);
        private const uint IOCTL_VCOM_USB_RESET_PORT = (0x1B << 16) | (0x801 << 2);

        /// <summary>
        /// GUID_DEVINTERFACE_USB_HUB: the interface path of a hub is built from its instance ID.
        /// </summary>
        private const string UsbHubInterface = "{f18a0e88-c30c-11d0-8815-00a0c906bed8}";

        /// <summary>
        /// USB_NODE_CONNECTION_INFORMATION (packed): ConnectionIndex, the 18-byte device descriptor,
        /// configuration value, low speed, is hub, address (2), open pipes (4), then the status.
        /// </summary>
        private const int ConnectionStatusOffset = 31;
        private const int ConnectionInformationSize = 512;

        /// <summary>
        /// Reads the connection status of port portNumber of the hub with instance ID hubInstance;
        /// false when the hub cannot be asked. devicePath names the radio in the caller's logs.
        /// </summary>
        public static bool GetUSBPortStatus(string hubInstance, uint portNumber, string devicePath, out USB_CONNECTION_STATUS status)
        {
            status = USB_CONNECTION_STATUS.NoDeviceConnected;
            byte[] info;
            if (!ReadConnectionInformation(hubInstance, portNumber, out info))
            {
                return false;
            }

            status = (USB_CONNECTION_STATUS)BitConverter.ToInt32(info, ConnectionStatusOffset);
            return true;
        }

        /// <summary>
        /// Offset of the device descriptor's bcdDevice in USB_NODE_CONNECTION_INFORMATION: the
        /// ConnectionIndex (4), then the descriptor, whose bcdDevice is at its byte 12.
        /// </summary>
        private const int DeviceReleaseOffset = 16;

        /// <summary>
        /// Asks the hub about the radio on port portNumber: false when the hub cannot be asked or
        /// no device is connected there. A radio whose boot ROM (MTI loader) enumerated reports
        /// device release 0 (mtiDetected); a radio that runs its flashstrap kernel reports its
        /// kernel's release. devicePath names the radio in the caller's logs.
        /// </summary>
        public static bool IsFlashstrapRadio(string hubInstance, uint portNumber, string devicePath, out bool mtiDetected)
        {
            mtiDetected = false;
            byte[] info;
            try
            {
                if (!ReadConnectionInformation(hubInstance, portNumber, out info)
                    || (USB_CONNECTION_STATUS)BitConverter.ToInt32(info, ConnectionStatusOffset) != USB_CONNECTION_STATUS.DeviceConnected)
                {
                    return false;
                }
            }
            catch (DllNotFoundException)
            {
                return false;
            }

            mtiDetected = BitConverter.ToInt16(info, DeviceReleaseOffset) == 0;
            return true;
        }

        /// <summary>
        /// The hub's USB_NODE_CONNECTION_INFORMATION for port portNumber; false when the hub cannot
        /// be opened or does not answer with the status.
        /// </summary>
        private static bool ReadConnectionInformation(string hubInstance, uint portNumber, out byte[] info)
        {
            info = null;
            string hubPath = @"\\?\" + hubInstance.Replace('\\', '#') + "#" + UsbHubInterface;
            IntPtr hub = CreateFile(hubPath, DESIRED_ACCESS_GENERIC_WRITE, FILE_SHARE_WRITE, IntPtr.Zero, CREATION_DISPOSITION_OPEN_EXISTING, 0, IntPtr.Zero);
            if (hub == INVALIDHANDLEVALUE)
            {
                return false;
            }

            IntPtr buffer = Marshal.AllocHGlobal(ConnectionInformationSize);
            try
            {
                for (int i = 0; i < ConnectionInformationSize; i++)
                {
                    Marshal.WriteByte(buffer, i, 0);
                }

                Marshal.WriteInt32(buffer, 0, (int)portNumber);
                uint returned;
                if (!DeviceIoControl(hub, IOCTL_USB_GET_NODE_CONNECTION_INFORMATION, buffer, ConnectionInformationSize,
                        buffer, ConnectionInformationSize, out returned, IntPtr.Zero)
                    || returned < ConnectionStatusOffset + 4)
                {
                    return false;
                }

                info = new byte[ConnectionInformationSize];
                Marshal.Copy(buffer, info, 0, ConnectionInformationSize);
                return true;
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
                CloseHandle(hub);
            }
        }

        public static string ConnectionStatusCodeToStr(USB_CONNECTION_STATUS status)
        {
            switch (status)
            {
                case USB_CONNECTION_STATUS.NoDeviceConnected:
                    return "No device connected (device disconnected)";
                case USB_CONNECTION_STATUS.DeviceConnected:
                    return "Device connected";
                case USB_CONNECTION_STATUS.DeviceFailedEnumeration:
                    return "Device failed enumeration";
                case USB_CONNECTION_STATUS.DeviceGeneralFailure:
                    return "Device general failure";
                case USB_CONNECTION_STATUS.DeviceCausedOvercurrent:
                    return "Device caused overcurrent";
                case USB_CONNECTION_STATUS.DeviceNotEnoughPower:
                    return "Device not enough power";
                case USB_CONNECTION_STATUS.DeviceNotEnoughBandwidth:
                    return "Device not enough bandwidth";
                case USB_CONNECTION_STATUS.DeviceHubNestedTooDeeply:
                    return "Device hub nested too deeply";
                case USB_CONNECTION_STATUS.DeviceInLegacyHub:
                    return "Device in legacy hub";
                case USB_CONNECTION_STATUS.DeviceEnumerating:
                    return "Device enumerating";
                case USB_CONNECTION_STATUS.DeviceReset:
                    return "Device reset";
                default:
                    return "Unknown status " + (int)status;
            }
        }

        /// <summary>
        /// Sends the 8-byte setup packet to the device through the open port handle; the answer
        /// goes to data.
        /// </summary>
        public static bool SendUSBCtrlRequest(IntPtr portHandle, IntPtr overlapped, string portName, byte[] request, byte[] data)
        {
            return Control(portHandle, overlapped, IOCTL_VCOM_USB_CONTROL_REQUEST, request, data);
        }

        public static bool ResetUSBPort(IntPtr portHandle, IntPtr overlapped, string portName)
        {
            return Control(portHandle, overlapped, IOCTL_VCOM_USB_RESET_PORT, new byte[0], new byte[0]);
        }

        private static bool Control(IntPtr portHandle, IntPtr overlapped, uint code, byte[] input, byte[] output)
        {
            GCHandle inPinned = GCHandle.Alloc(input, GCHandleType.Pinned);
            GCHandle outPinned = GCHandle.Alloc(output, GCHandleType.Pinned);
            try
            {
                uint returned;
                if (DeviceIoControl(portHandle, code, inPinned.AddrOfPinnedObject(), (uint)input.Length,
                        outPinned.AddrOfPinnedObject(), (uint)output.Length, out returned, overlapped))
                {
                    return true;
                }

                // Overlapped: wait for the driver to finish before the buffers are unpinned.
                return Marshal.GetLastWin32Error() == ERROR_IO_PENDING
                    && GetOverlappedResult(portHandle, overlapped, out returned, true);
            }
            finally
            {
                inPinned.Free();
                outPinned.Free();
            }
        }
    }
}
