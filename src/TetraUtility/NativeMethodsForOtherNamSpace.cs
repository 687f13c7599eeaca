/*
 * Public static pass-throughs: each method hands its arguments unchanged to the same-named member
 * of NativeMethods and returns that member's result. No checking, conversion or state is added
 * here, so handle ownership and error reporting are whatever NativeMethods and the calls behind it
 * define.
 */
using System;

namespace Pritatro.Common.Communication.TetraUtility
{
    public class NativeMethodsForOtherNamSpace
    {
        /// <summary>
        /// The four trailing arguments are forwarded as they are; their meaning is set by
        /// NativeMethods, not here.
        /// </summary>
        public static int CM_Request_Device_Eject(uint dnDevInst, UIntPtr unknown1, UIntPtr unknown2, uint unknown3, uint unknown4)
        {
            return NativeMethods.CM_Request_Device_Eject(dnDevInst, unknown1, unknown2, unknown3, unknown4);
        }

        public static IntPtr GetDC(IntPtr ptr)
        {
            return NativeMethods.GetDC(ptr);
        }

        public static int ReleaseDC(IntPtr hWnd, IntPtr hDC)
        {
            return NativeMethods.ReleaseDC(hWnd, hDC);
        }

        public static IntPtr CreateDC(
            string lpszDriver, // driver name pointer
            string lpszDevice, // device name pointer
            string lpszOutput, // not used. must be NULL.
            IntPtr lpInitData // initialization data pointer
        )
        {
            return NativeMethods.CreateDC(lpszDriver, lpszDevice, lpszOutput, lpInitData);
        }

        public static int GetDeviceCaps(
          IntPtr hdc, // handle to DC
          int nIndex // index of capability
        )
        {
            return NativeMethods.GetDeviceCaps(hdc, nIndex);
        }

        /// <summary>
        /// Nothing is cached, so every call reaches NativeMethods again and returns its current
        /// answer.
        /// </summary>
        public static bool SetProcessDPIAware()
        {
            return NativeMethods.SetProcessDPIAware();
        }
    }

}
