/*
 * Drives a USB device through a native driver API using two handles on the same device path: one
 * opened on pipe "1" for reading and one on pipe "0" for writing. Open must succeed before Read,
 * Write, ResetDevice, ResetPipes or Close, and each of these throws NotOpen if it has not. Open
 * checks the device descriptor through the read handle before it opens the write handle.
 * ListConnectedDevices is static and lists device paths without needing an open instance.
 */
namespace Pritatro.Common.Communication.CommunicationPipe.Fudally
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using Microsoft.Win32.SafeHandles;

    using Pritatro.Common.Communication;

    /// <summary>
    /// Summary description for FudallyUSBPort.cs.
    /// </summary>
    public class FudallyUSBPort
    {
        /// <summary>
        /// Used for reads, the descriptor check and ResetDevice, while hWrite serves Write and one
        /// of the two pipe resets.
        /// </summary>
        private SafeFileHandle hRead;
        private SafeFileHandle hWrite;
        /// <summary>
        /// Set only after both handles are open and the descriptor matches; Close clears it.
        /// </summary>
        private bool isOpen;

        public FudallyUSBPort()
        {
            this.hRead = null;
            this.hWrite = null;
            this.isOpen = false;
        }

        internal bool Open(string path)
        {
            // A null, empty or whitespace path throws InvalidLength instead of returning false
            // like the other failures.
            if (String.IsNullOrWhiteSpace(path))
            {
                throw new GeneralError.GeneralException(GeneralError.GeneralErrorCode.InvalidLength);
            }

            StringBuilder writePipe = new StringBuilder("0");
            StringBuilder readPipe = new StringBuilder("1");
            StringBuilder usbPath = new StringBuilder(path);

            // open fudally device for read
            hRead = NativeMethods.fudallyUSB_openRead(usbPath, readPipe);

            // Returns false without throwing, and isOpen stays false.
            if (hRead.IsInvalid) return false;

            // verify correct device by checking USB Vendor ID and Product ID
            fudallyUSB_DEVICE_DESCRIPTOR desc = new fudallyUSB_DEVICE_DESCRIPTOR();

            // The descriptor call must return 0 and both IDs must match; otherwise the read handle
            // is closed before returning false.
            if (((NativeMethods.fudallyUSB_getDevDescriptor(hRead, ref desc)) != 0)
                || (desc.idVendor != 0x0CA5) || (desc.idProduct != 0x1000))
            {
                hRead.Close();
                return false;
            }

            // open fudally device for write
            hWrite = NativeMethods.fudallyUSB_openWrite(usbPath, writePipe);

            // If the write side fails, the already-open read handle is closed, so a failed Open
            // leaves isOpen false.
            if (hWrite.IsInvalid)
            {
                hRead.Close();
                return false;
            }

            this.isOpen = true;

            return true;
        }

        internal void Close()
        {
            // Closing a port that was never opened, or closing it a second time, throws NotOpen.
            if (!this.isOpen)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.NotOpen);
            }

            this.isOpen = false;

            if (!this.hRead.IsClosed)
            {
                this.hRead.Close();
            }

            this.hRead = null;

            if (!this.hWrite.IsClosed)
            {
                this.hWrite.Close();
            }

            this.hWrite = null;
        }

        internal int Read(byte[] buffer, uint timeout)
        {
            if (!this.isOpen)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.NotOpen);
            }

            if (buffer == null)
            {
                throw new GeneralError.GeneralException(GeneralError.GeneralErrorCode.ParameterIsNull);
            }

            if (buffer.Length == 0)
            {
                throw new GeneralError.GeneralException(GeneralError.GeneralErrorCode.InvalidLength);
            }

            // The whole buffer length and the caller's timeout are passed to the driver, and its
            // int result is returned unchanged.
            return NativeMethods.fudallyUSB_read(this.hRead, buffer, (uint)buffer.Length, timeout);
        }

        internal int Write(byte[] buffer, uint timeout)
        {
            if (!this.isOpen)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.NotOpen);
            }

            if (buffer == null)
            {
                throw new GeneralError.GeneralException(GeneralError.GeneralErrorCode.ParameterIsNull);
            }

            if (buffer.Length == 0)
            {
                throw new GeneralError.GeneralException(GeneralError.GeneralErrorCode.InvalidLength);
            }

            return NativeMethods.fudallyUSB_write(this.hWrite, buffer, (uint)buffer.Length, timeout);
        }

        public static List<string> ListConnectedDevices()
        {
            List<string> devices = new List<string>();
            StringBuilder path = new StringBuilder(1024);

            int index = 0;
            // The index is post-incremented, so the first query uses 0, and listing stops at the
            // first index whose call returns non-zero. For example, if indexes 0 and 1 return 0
            // and index 2 does not, two paths are returned. The 1024-character builder is reused,
            // and ToString takes a copy of its current text on each pass.
            while (NativeMethods.fudallyUSB_getFilename(index++, path) == 0)
            {
                devices.Add(path.ToString());
            }

            return devices;
        }

        internal int ResetDevice()
        {
            if (!this.isOpen)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.NotOpen);
            }

            // The reset is sent through the read handle.
            return NativeMethods.fudallyUSB_resetDevice(this.hRead);
        }

        internal void ResetPipes()
        {
            if (!this.isOpen)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.NotOpen);
            }

            // The write pipe is reset before the read pipe, and both return values are ignored.
            NativeMethods.fudallyUSB_resetPipe(this.hWrite);
            NativeMethods.fudallyUSB_resetPipe(this.hRead);
        }
    }
}
