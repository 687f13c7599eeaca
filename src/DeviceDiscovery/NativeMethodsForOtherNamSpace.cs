/*
 * Exposes NativeMethods.CM_Request_Device_Eject through a public static method that passes all
 * five arguments unchanged and returns its result.
 */
using System;
using System.Runtime.CompilerServices;

namespace Pritatro.Common.Communication.DeviceDiscovery
{
    public class NativeMethodsForOtherNamSpace
    {
        public static int CM_Request_Device_Eject(uint dnDevInst,
                                                  UIntPtr unknown1,
                                                  UIntPtr unknown2,
                                                  uint unknown3,
                                                  uint unknown4)
        {
            return NativeMethods.CM_Request_Device_Eject(dnDevInst, unknown1, unknown2, unknown3, unknown4);
        }
    }
}
