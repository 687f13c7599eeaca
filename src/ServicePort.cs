namespace Pritatro.Common.Communication
{
    /// <summary>
    /// File partition (service) a radio file is read through.
    /// </summary>
    public enum ServicePort : ushort
    {
        STANDARD = 0,
    }
}
