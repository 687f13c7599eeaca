/*
 * Declares writing a new MAC address given as raw bytes.
 */
namespace Pritatro.Common.Communication.Pba
{
    public interface IUpdatesMacAddress
    {
        void UpdateMACAddress(byte[] macAddress);
    }
}
