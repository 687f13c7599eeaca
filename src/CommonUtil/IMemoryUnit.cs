namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// A run of bytes at one radio address. The address is the decimal form of the start address.
    /// </summary>
    public interface IMemoryUnit
    {
        string Address { get; }

        uint Size { get; }

        byte[] Data { get; }
    }
}
