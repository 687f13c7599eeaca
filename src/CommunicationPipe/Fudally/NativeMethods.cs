using System;
using System.Runtime.InteropServices;
using System.Text;

// ReSharper disable InconsistentNaming

namespace Pritatro.Common.Communication.CommunicationPipe.Fudally
{
    // 32-bit x86 architecture
    // Operating systems          sizeof(int)  sizeof(long)  sizeof(void*)
    // Windows 64-bit (64/32)     4            4             8
    // Linux 64-bit (LP64)        4            8             8

    /// <summary>
    /// NativeMethods wrap methods from fudally_usb.dll.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// Gets the device path.
        /// </summary>
        /// <param name="index">The device index.</param>
        /// <param name="devPath">The device path buffer. Must not be null. Size must be FUDALLY_MAX_PATH_LEN.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">devPath</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">devPath</exception>
        [DllImport("fudally_usb.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int fudallyUSB_getFilename(int index, StringBuilder devPath);

        /// <summary>
        /// Opens the device for data receiving.
        /// </summary>
        /// <param name="devPath">The device path buffer. Must not be null. Size must be FUDALLY_MAX_PATH_LEN.</param>
        /// <param name="outPipe">Must not be null. Size must be 32 bytes</param>
        /// <returns>
        /// A safe file handle to the device or INVALID_HANDLE_VALUE.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">devPath</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">devPath</exception>
        [DllImport("fudally_usb.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Microsoft.Win32.SafeHandles.SafeFileHandle fudallyUSB_openRead(
            StringBuilder devPath, StringBuilder outPipe);

        /// <summary>
        /// Opens the device for data transmission.
        /// </summary>
        /// <param name="devPath">The device path buffer. Must not be null. Size must be FUDALLY_MAX_PATH_LEN.</param>
        /// <param name="inPipe">Must not be null. Size must be 32 bytes / 256 bits.</param>
        /// <returns>
        /// A safe file handle to the device or INVALID_HANDLE_VALUE.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">devPath</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">devPath</exception>
        [DllImport("fudally_usb.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Microsoft.Win32.SafeHandles.SafeFileHandle fudallyUSB_openWrite(
            StringBuilder devPath, StringBuilder inPipe);

        /// <summary>
        /// Gets the device descriptor.
        /// </summary>
        /// <param name="handle">The device handle.</param>
        /// <param name="descriptor">The device descriptor.</param>
        /// <returns>
        ///    Zero on success and fails if the value is nonzero.
        /// </returns>
        /// <exception cref="System.ArgumentOutOfRangeException">handle;handle is closed/invalid</exception>
        /// <exception cref="System.ArgumentNullException">descriptor</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">descriptor;The device descriptor size is not 18 bytes.</exception>
        [DllImport("fudally_usb.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int fudallyUSB_getDevDescriptor(Microsoft.Win32.SafeHandles.SafeFileHandle handle,
            [MarshalAs(UnmanagedType.Struct)] ref fudallyUSB_DEVICE_DESCRIPTOR descriptor);

        /// <summary>
        /// Reads the specified data buffer.
        /// </summary>
        /// <param name="handle">The device handle.</param>
        /// <param name="data">The buffer for receiving the data.</param>
        /// <param name="length">The length of data which shall be read from the device.</param>
        /// <param name="timeout">The timeout in ms.</param>
        /// <returns>
        /// Zero on success and fails if the value is nonzero.
        /// </returns>
        /// <exception cref="System.ArgumentOutOfRangeException">handle;handle is closed/invalid</exception>
        /// <exception cref="System.ArgumentNullException">data</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">length</exception>
        [DllImport("fudally_usb.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int fudallyUSB_read(Microsoft.Win32.SafeHandles.SafeFileHandle handle,
            byte[] data, uint length, uint timeout);

        /// <summary>
        /// Writes the specified data buffer.
        /// </summary>
        /// <param name="handle">The device handle.</param>
        /// <param name="data">The buffer with the data to write to the device.</param>
        /// <param name="length">The length of data bytes to write to the device.</param>
        /// <param name="timeout">The timeout in ms.</param>
        /// <returns>
        /// Zero on success and fails if the value is nonzero.
        /// </returns>
        /// <exception cref="System.ArgumentOutOfRangeException">handle;handle is closed/invalid</exception>
        /// <exception cref="System.ArgumentNullException">data</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">length</exception>
        [DllImport("fudally_usb.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int fudallyUSB_write(Microsoft.Win32.SafeHandles.SafeFileHandle handle,
            byte[] data, uint length, uint timeout);

        /// <summary>
        /// Resets the stalled bulk IN endpoint of the device.
        /// This can be used to force communication over the bulk pipe, if data loss may have occurs.
        /// </summary>
        /// <param name="handle">The handle.</param>
        /// <returns>
        ///   Zero on success and fails if the value is nonzero.
        /// </returns>
        /// <exception cref="System.ArgumentOutOfRangeException">handle;handle is closed/invalid</exception>
        [DllImport("fudally_usb.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int fudallyUSB_resetPipe(Microsoft.Win32.SafeHandles.SafeFileHandle handle);

        /// <summary>
        /// Resets the device and the name of the device changes after a successful call.
        /// This can be used to force a device reset, if data loss may have occurs.
        /// </summary>
        /// <param name="handle">The handle.</param>
        /// <returns>
        ///   Zero on success and fails if the value is nonzero.
        /// </returns>
        /// <exception cref="System.ArgumentOutOfRangeException">handle;handle is closed/invalid</exception>
        [DllImport("fudally_usb.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int fudallyUSB_resetDevice(Microsoft.Win32.SafeHandles.SafeFileHandle handle);
    }

    /// <summary>
    /// Sequential layout keeps the fields in declared order for marshaling to the native call. The
    /// fields add up to 18 bytes (seven one-byte fields before idVendor take 7 of them plus 4 for
    /// bLength through bdcUSB, then three UInt16 fields make 6 and four bytes close it), matching
    /// the 18-byte size named in the fudallyUSB_getDevDescriptor documentation. Fields must not be
    /// added, removed or reordered without matching the native definition.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct fudallyUSB_DEVICE_DESCRIPTOR
    {
        /// <summary>
        /// Size of descriptor
        /// </summary>
        public byte bLength;
        /// <summary>
        /// Device Descriptor (0x01)
        /// </summary>
        public byte bDescriptorType;
        /// <summary>
        /// USB Spec Release Number in BCD format
        /// </summary>
        public UInt16 bdcUSB;
        /// <summary>
        /// Class Code
        /// </summary>
        public byte bDeviceClass;
        /// <summary>
        /// Subclass Code
        /// </summary>
        public byte bDeviceSubClass;
        /// <summary>
        /// Protocol Code
        /// </summary>
        public byte bDeviceProtocol;
        /// <summary>
        /// Maximum packet size for endpoint 0
        /// </summary>
        public byte bMaxPacketSize;
        /// <summary>
        /// Vendor ID
        /// </summary>
        public UInt16 idVendor;
        /// <summary>
        /// Product ID
        /// </summary>
        public UInt16 idProduct;
        /// <summary>
        /// Device release number in BCD format
        /// </summary>
        public UInt16 bcdDevice;
        /// <summary>
        /// Index of the manufacturer string
        /// </summary>
        public byte iManufacturer;
        /// <summary>
        /// Index of the product string
        /// </summary>
        public byte iProduct;
        /// <summary>
        /// Index of the serial number string
        /// </summary>
        public byte iSerialNumber;
        /// <summary>
        /// Number of Configurations
        /// </summary>
        public byte bNumConfigurations;
    };
}
