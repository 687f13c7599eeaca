using System;

namespace Pritatro.Common.Communication.Pba
{
    /// <summary>
    /// One check of a device info property against an expected value, carried with the codeplug;
    /// a failing check throws ErrorCodeToThrow/ErrorIdToThrow when they are set.
    /// </summary>
    [Serializable]
    public class ValidationInfo
    {
        /// <summary>
        /// Name of the DeviceInfo property or field to check
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// Expected value
        /// </summary>
        public string Value { get; set; }

        public ValidationMethod ValidationMethod { get; set; }

        public int ErrorCodeToThrow { get; set; }

        public string ErrorIdToThrow { get; set; }
    }
}
