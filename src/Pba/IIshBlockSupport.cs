/*
 * Declares reading a caller-chosen collection of blocks into a PbaObject.
 */
using System.Collections.Generic;

namespace Pritatro.Common.Communication.Pba
{
    public interface IIshBlockSupport
    {    
        PbaObject ReadBlocks<T>(ICollection<T> blockList);
    }
}
