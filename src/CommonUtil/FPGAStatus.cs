namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// Status of an FPGA image as the radio reports it: the status byte of the radio status reply
    /// is cast to this enum as it is.
    /// </summary>
    public enum FPGAStatus : byte
    {
        NotLoaded = 0x00,
    }
}
