/*
 * Mirrors the Win32 structures and constants for using a COM port as a file, so each managed
 * layout must match the native one field for field. Win32 expects CreateFile, then SetCommState
 * and SetCommTimeouts, then ReadFile or WriteFile with an OVERLAPPED whose event is waited on,
 * then GetOverlappedResult and finally CloseHandle. Every kernel32 import sets SetLastError, so
 * Marshal.GetLastWin32Error must be read right after a failing call.
 */
using System;
using System.Runtime.InteropServices;

namespace Pritatro.Common.Communication.TetraUtility
{
    /// <summary>
    /// Win32 serial-port, overlapped I/O, device I/O control and socket declarations used by the
    /// Tetra serial link and the USB diagnosis (Windows only).
    /// </summary>
    internal static partial class NativeMethods
    {
        public const uint DESIRED_ACCESS_GENERIC_READ = 0x80000000;
        public const uint DESIRED_ACCESS_GENERIC_WRITE = 0x40000000;
        /// <summary>
        /// A share mode of zero gives exclusive access, so a second open of the same port fails
        /// until this handle is closed.
        /// </summary>
        public const uint FILE_SHARE_NONE = 0;
        public const uint FILE_SHARE_WRITE = 0x00000002;
        public const uint CREATION_DISPOSITION_OPEN_EXISTING = 3;
        /// <summary>
        /// Goes in CreateFile's flagsAndAttributes argument, not desiredAccess, even though its
        /// value equals GENERIC_WRITE; with it set, every ReadFile and WriteFile on the handle
        /// needs an OVERLAPPED.
        /// </summary>
        public const uint FILE_FLAG_OVERLAPPED = 0x40000000;

        /// <summary>
        /// PurgeComm flags: abort and clear the output (TXABORT | TXCLEAR) or input (RXABORT | RXCLEAR).
        /// </summary>
        public const uint DISCARDOUTPUTFLAG = 0x0001 | 0x0004;
        public const uint DISCARDINPUTFLAG = 0x0002 | 0x0008;

        /// <summary>
        /// Port names are COM1 to COM255.
        /// </summary>
        public const string PORTNAMEPREFIX = "COM";
        /// <summary>
        /// Three prefix characters plus three digits, the size of the longest name, COM255.
        /// </summary>
        public const int PORTNAMELENGTH = 6;

        /// <summary>
        /// These are codes for DCB.StopBits, not counts, so the value 1 means one and a half stop
        /// bits.
        /// </summary>
        public const byte ONESTOPBIT = 0;
        public const byte ONEPOINTFIVESTOPBIT = 1;
        public const byte TWOSTOPBITS = 2;

        /// <summary>
        /// CreateFile reports failure with minus one rather than a zero handle, so the result must
        /// be compared against this value.
        /// </summary>
        public static readonly IntPtr INVALIDHANDLEVALUE = new IntPtr(-1);

        public const uint INFINITE = 0xFFFFFFFF;
        public const uint WAIT_OBJECT_0 = 0;
        /// <summary>
        /// On an overlapped handle, ReadFile or WriteFile returning false with this last error
        /// means the transfer is still running, not that it failed.
        /// </summary>
        public const int ERROR_IO_PENDING = 997;

        /// <summary>
        /// A serial port handle reports Char; GetFileType returns a uint that is compared against
        /// these values.
        /// </summary>
        public enum FileType : uint
        {
            Unknown = 0x0000,
            Disk = 0x0001,
            Char = 0x0002,
            Pipe = 0x0003,
            Remote = 0x8000,
        }

        public enum RtsControl : uint
        {
            Disable = 0,
            Enable = 1,
            Handshake = 2,
            Toggle = 3,
        }

        public enum DtrControl : uint
        {
            Disable = 0,
            Enable = 1,
            Handshake = 2,
        }

        /// <summary>
        /// Win32 DCB; the flag bits are reached through RtsControl and DtrControl.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct DCB
        {
            /// <summary>
            /// Must be set to Marshal.SizeOf(typeof(DCB)) before SetCommState, which uses it to
            /// recognise the structure.
            /// </summary>
            public uint DCBLength;
            public uint BaudRate;
            /// <summary>
            /// Holds the packed bit fields of the native DCB; change the DTR and RTS modes through
            /// the properties below so the other bits survive.
            /// </summary>
            public uint Flags;
            public ushort Reserved;
            public ushort XonLim;
            public ushort XoffLim;
            public byte ByteSize;
            public byte Parity;
            public byte StopBits;
            public byte XonChar;
            public byte XoffChar;
            public byte ErrorChar;
            public byte EofChar;
            public byte EvtChar;
            public ushort Reserved1;

            /// <summary>
            /// fDtrControl, bits 4-5 of the flags.
            /// </summary>
            public DtrControl DtrControl
            {
                get { return (DtrControl)((this.Flags >> 4) & 0x3); }
                // Clears bits 4-5 and writes the new mode there: Handshake (2) on flags 0 gives
                // 0x20, and the 0x3 mask keeps a larger value from spilling into other bits.
                set { this.Flags = (this.Flags & ~(0x3u << 4)) | (((uint)value & 0x3) << 4); }
            }

            /// <summary>
            /// fRtsControl, bits 12-13 of the flags.
            /// </summary>
            public RtsControl RtsControl
            {
                get { return (RtsControl)((this.Flags >> 12) & 0x3); }
                // Uses the same pattern at bit 12: Toggle (3) on flags 0x20 gives 0x3020, leaving
                // the DTR bits untouched.
                set { this.Flags = (this.Flags & ~(0x3u << 12)) | (((uint)value & 0x3) << 12); }
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct CommTimeouts
        {
            public uint ReadIntervalTimeout;
            public uint ReadTotalTimeoutMultiplier;
            public uint ReadTotalTimeoutConstant;
            public uint WriteTotalTimeoutMultiplier;
            public uint WriteTotalTimeoutConstant;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct OVERLAPPED
        {
            /// <summary>
            /// The system fills this while the I/O runs; the structure must stay at a fixed address
            /// until the operation completes, which is why the I/O calls take it as an IntPtr.
            /// </summary>
            public UIntPtr Internal;
            public UIntPtr InternalHigh;
            public uint Offset;
            public uint OffsetHigh;
            /// <summary>
            /// This event is signalled on completion; WaitForSingleObject returning WAIT_OBJECT_0
            /// on it means the transfer finished.
            /// </summary>
            public IntPtr EventHandle;

            public OVERLAPPED(UIntPtr internalLow, UIntPtr internalHigh, uint offset, uint offsetHigh, IntPtr eventHandle)
            {
                this.Internal = internalLow;
                this.InternalHigh = internalHigh;
                this.Offset = offset;
                this.OffsetHigh = offsetHigh;
                this.EventHandle = eventHandle;
            }
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern IntPtr CreateFile(string fileName, uint desiredAccess, uint shareMode, IntPtr securityAttributes,
            uint creationDisposition, uint flagsAndAttributes, IntPtr templateFile);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern uint GetFileType(IntPtr file);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern IntPtr CreateEvent(IntPtr eventAttributes, bool manualReset, bool initialState, string name);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool SetCommState(IntPtr file, ref DCB dcb);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool SetCommTimeouts(IntPtr file, ref CommTimeouts timeouts);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool PurgeComm(IntPtr file, uint flags);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool CloseHandle(IntPtr handle);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool ReadFile(IntPtr file, IntPtr buffer, uint numberOfBytesToRead, out uint numberOfBytesRead, IntPtr overlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool WriteFile(IntPtr file, IntPtr buffer, uint numberOfBytesToWrite, out uint numberOfBytesWritten, IntPtr overlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern uint WaitForSingleObject(IntPtr handle, uint milliseconds);

        /// <summary>
        /// Passing false for wait after the event is signalled returns the byte count at once.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool GetOverlappedResult(IntPtr file, IntPtr overlapped, out uint numberOfBytesTransferred, bool wait);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool CancelIo(IntPtr file);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool DeviceIoControl(IntPtr device, uint ioControlCode, IntPtr inBuffer, uint inBufferSize,
            IntPtr outBuffer, uint outBufferSize, out uint bytesReturned, IntPtr overlapped);

        [DllImport("ws2_32.dll", SetLastError = true)]
        internal static extern int setsockopt(IntPtr socket, int level, int optionName, ref int optionValue, int optionLength);
    }
}
