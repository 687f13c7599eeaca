using System;
using System.Collections.Generic;

namespace Pritatro.Common.Communication.TetraUtility
{
    /// <summary>
    /// The radios one plug-and-play change concerns.
    /// </summary>
    public class TetraPnPMsgEventArgs : EventArgs
    {
        public List<TetraPnPMsg> MsgList { get; } = new List<TetraPnPMsg>();
    }
}
