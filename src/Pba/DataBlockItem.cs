using System;

namespace Pritatro.Common.Communication.Pba
{
    /// <summary>
    /// One data block of a PBA whose hash input is read from the radio and validated.
    /// </summary>
    [Serializable]
    public class DataBlockItem
    {
    }
}
