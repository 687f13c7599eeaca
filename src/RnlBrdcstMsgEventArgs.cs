/*
 * Carries one received RNL broadcast packet to listeners; only code in this assembly can set the
 * packet.
 */
using CommonCommunicationError;
using System;

namespace Pritatro.Common.Communication
{
    public class RnlBrdcstMsgEventArgs : System.EventArgs
    {
        public XnlPacket packet { get; internal set; }
        /// <summary>
        /// Constructor
        /// </summary>
        public RnlBrdcstMsgEventArgs() : base()
        {
        }
    }
}
