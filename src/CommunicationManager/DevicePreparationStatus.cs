namespace Pritatro.Common.Communication.CommunicationManager
{
    /// <summary>
    /// What a device's family rule decided for a prefetched device: keep it, or it was removed from
    /// the communication manager.
    /// </summary>
    public enum DevicePreparationStatus
    {
        Ready,
        Removed
    }
}
