namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// The version of the RP protocol a Tetra radio speaks, as its version reply gives it.
    /// </summary>
    public enum RPProtocolVersion
    {
        V2 = 2
    }
}
