/*
 * Routes each message to one of several registered executors, chosen by the integer ID carried in
 * a MultiPipeMessageWrapper. Callers register executors with AddExecutor, keyed by ID.
 * SendAndReceiveMessage then checks the message for null, unwraps it in Execute, and forwards the
 * inner message to the executor mapped to the wrapper's ID. The constructor accepts only a
 * MultiPipeCommPipe.
 */
using System;
using System.Collections.Generic;
using Pritatro.Common.Communication.CommunicationPipe;
using System.Linq;

namespace Pritatro.Common.Communication
{
    public class MultiPipeMessageExecutor : MessageExecutorBase, IDisposable
    {
        #region PROPERTIES
        /// <summary>
        /// Executors keyed by the ID that a MultiPipeMessageWrapper names; filled and emptied only
        /// through AddExecutor.
        /// </summary>
        private readonly Dictionary<int, IMessageExecutor> messageExecutorMap;
        #endregion

        #region CONSTRUCTORS
        public MultiPipeMessageExecutor(ICommunicationPipe commPipe)
        {
            CommPipe = commPipe;
            // CommPipe is assigned before the check, so the type test runs on the stored pipe; any
            // other pipe type, or null, throws here.
            if (!(CommPipe is MultiPipeCommPipe)) {
                throw new ArgumentNullException("commPipe", "MultiPipeMessageExecutor requires MultiPipeCommPipe as a communication pipe.");
            }
            this.messageExecutorMap = new Dictionary<int, IMessageExecutor>();
        }
        #endregion

        #region Destructor
        ~MultiPipeMessageExecutor()
        {
            Dispose(false);
        }
        #endregion

        #region Methods
        /// <summary>
        /// A null executor removes the mapping for id, and does nothing if none exists. A non-null
        /// executor goes through Dictionary.Add, so registering a second executor under an ID
        /// already present throws instead of replacing it.
        /// </summary>
        public void AddExecutor(int id, IMessageExecutor executor)
        {
            if (executor == null) {
                if (this.messageExecutorMap.ContainsKey(id)) {
                    this.messageExecutorMap.Remove(id);
                }
            } else {
                this.messageExecutorMap.Add(id, executor);
            }
        }

        /// <summary>
        /// Returns null rather than throwing when no executor is registered under id.
        /// </summary>
        public IMessageExecutor GetExecutor(int id)
        {
            IMessageExecutor executor = null;
            if (this.messageExecutorMap.ContainsKey(id)) {
                executor = this.messageExecutorMap[id];
            }
            return executor;
        }

        public List<KeyValuePair<int, IMessageExecutor>> GetAllExecutors()
        {
            // Returns a new list of the current pairs, so later AddExecutor calls do not change a
            // list already returned.
            return this.messageExecutorMap.ToList();
        }
        #endregion

        #region IDisposable
        private bool m_IsDisposed = false;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only records that disposal happened; the executor map and the pipe are left as they are.
        /// </summary>
        protected virtual void Dispose(bool isDisposing)
        {
            if (!m_IsDisposed) {
                m_IsDisposed = true;
            }
        }
        #endregion

        #region IMessageExecutor Members
        public override void SendAndReceiveMessage(IMessage msg)
        {
            preSendMessage(msg);
            // The send length passed is 0, because Execute uses only the wrapper's ID and inner
            // message.
            Execute(0, msg);
        }

        protected override void validateSendBuffer(byte[] sendBuffer, int length)
        {
        }
        #endregion

        #region PROTECTED     
        protected override void Execute(int sendLength, IMessage msg)
        {
            MultiPipeMessageWrapper multiMsg = msg as MultiPipeMessageWrapper;
            int id = multiMsg.ExecutorID;
            IMessage m = multiMsg.Message;
            // The indexer throws KeyNotFoundException when no executor was added under this ID.
            this.messageExecutorMap[id].SendAndReceiveMessage(m);
        }

        protected override void preSendMessage(IMessage msg)
        {
            if (msg == null) {
                throw new ArgumentNullException("msg", "preSendMessage");
            }
        }
        #endregion

    }
}
