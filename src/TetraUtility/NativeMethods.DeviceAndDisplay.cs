/*
 * P/Invoke declarations with no logic of their own: each call goes straight to the DLL named in
 * its attribute, and any handle it returns belongs to the caller, so a GetDC result is released
 * with ReleaseDC on the same window handle.
 */
using System;
using System.Runtime.InteropServices;

namespace Pritatro.Common.Communication.TetraUtility
{
    /// <summary>
    /// The Windows calls NativeMethodsForOtherNamSpace hands on: device eject (cfgmgr32) and the
    /// display context and DPI calls (user32, gdi32).
    /// </summary>
    internal static partial class NativeMethods
    {
        /// <summary>
        /// Returns a CONFIGRET code, zero on success; passing zero for the veto pointers asks for
        /// no veto details.
        /// </summary>
        [DllImport("cfgmgr32.dll", CharSet = CharSet.Unicode)]
        internal static extern int CM_Request_Device_Eject(uint dnDevInst, UIntPtr pVetoType, UIntPtr pszVetoName, uint ulNameLength, uint ulFlags);

        [DllImport("user32.dll")]
        internal static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("user32.dll")]
        internal static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        [DllImport("gdi32.dll", CharSet = CharSet.Unicode)]
        internal static extern IntPtr CreateDC(string lpszDriver, string lpszDevice, string lpszOutput, IntPtr lpInitData);

        [DllImport("gdi32.dll")]
        internal static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

        [DllImport("user32.dll")]
        internal static extern bool SetProcessDPIAware();
    }
}
