namespace Pritatro.Common.Communication.CommunicationPipe
{
    /// <summary>
    /// The radio connector a serial host is attached to, as the radio reports it.
    /// </summary>
    public enum HostPortOnRadio
    {
        FRONT,
        REAR,
        SIDE,
        HPD_MOTOTRBO,
        REMOTE,
    }
}
