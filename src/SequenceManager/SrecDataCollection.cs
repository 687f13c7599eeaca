using System.Collections.ObjectModel;

namespace Pritatro.Common.Communication.SequenceManager
{
    /// <summary>
    /// The records of an S-record file, in file order.
    /// </summary>
    public class SrecDataCollection : Collection<SrecData>
    {
    }
}
