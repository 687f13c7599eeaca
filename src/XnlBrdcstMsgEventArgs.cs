/*
 * Event data holding one XNL broadcast packet, settable only within this assembly.
 */
using System;

namespace Pritatro.Common.Communication
{
    public class XnlBrdcstMsgEventArgs : System.EventArgs
    {
        public XnlPacket packet { get; internal set; }

        public XnlBrdcstMsgEventArgs()
        {
        }
    }
}
