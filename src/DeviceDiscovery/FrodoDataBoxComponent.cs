namespace Pritatro.Common.Communication.DeviceDiscovery
{
    /// <summary>
    /// Which part of a Frodo data box a Tetra profile stands for.
    /// </summary>
    public enum FrodoDataBoxComponent
    {
        unknown = 0
    }
}
