using System;

namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// What the info a PBB unit reports tells of the unit.
    /// </summary>
    public static class PbbDeviceInfoConverters
    {
        /// <summary>
        /// True when the product identifier contains the name this method is called by, in any case;
        /// an unknown identifier is not one.
        /// </summary>
        public static bool IsFusionByProductIdentifier(this string productIdentifier)
        {
            return productIdentifier != null && productIdentifier.IndexOf("Fusion", StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
