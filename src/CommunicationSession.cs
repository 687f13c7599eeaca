/*
 * Holds the parts of one open session: its id, the operation, the pipe and the sequence manager
 * that runs over it.
 */
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationPipe;

namespace Pritatro.Common.Communication
{
    public class CommunicationSession
    { 
        /// <summary>
        /// The id and pipe are fixed at construction, while the operation and sequence manager can
        /// be replaced later.
        /// </summary>
        public ushort ID { get; private set; }
        public RadioOperation OperationType { get; set; }
        public ISequenceManager SequenceManager { get; set; }
        public ICommunicationPipe CommunicationPipe { get; private set; }
      
        public CommunicationSession(ushort sessionID, RadioOperation operationType, ICommunicationPipe communicationPipe, ISequenceManager sequenceManager)
        {
            ID = sessionID;
            CommunicationPipe = communicationPipe;
            SequenceManager = sequenceManager;
            OperationType = operationType;
        }
    }
}
