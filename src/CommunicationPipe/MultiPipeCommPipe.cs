using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Pritatro.Common.CustomException;
using Pritatro.Common.Communication;
using Pritatro.Common.Communication.PCRRemoteProgramming;
using CommonCommunicationError;
using Pritatro.Common.Communication.TLS;
using Pritatro.Common.Communication.CommonUtil;
using VerifyUtility;

namespace Pritatro.Common.Communication.CommunicationPipe
{
    using CmnCommErrorHandling = Pritatro.Common.Communication.CommonUtil.HandleErrors;
    /// <summary>
    /// Communication pipe that chooses from a map of channel ids to communication pipes
    /// </summary>
    public class MultiPipeCommPipe : ICommunicationPipe
    {
        /// <summary>
        /// Used to determine if the caller is authorized to instantiate this class.
        /// Newly added Hubble assemblies should be added to the dictionary.
        /// Other assemblies are blocked by default.
        /// </summary>
        static MultiPipeCommPipe()
        {
            // Runs once before first use; if it throws, every later use of this type throws
            // TypeInitializationException.
            AssemblyValidator.IsCallerAuthorized();
        }
        /// <summary>
        /// Constructor
        /// </summary>
        public MultiPipeCommPipe() 
        {
            // Routes by channel id only. Its own transfer members throw NotSupportedException, and
            // IsOpen is just a flag.
            pipeMap = new Dictionary<int, ICommunicationPipe>();
        }

        /// <summary>
        /// Map to the specified pipe on channel id
        /// </summary>
        /// <param name="id">Channel ID to map</param>
        /// <param name="pipe">Pipe to map (or null to remove)</param>
        public void MapPipe(int id, ICommunicationPipe pipe)
        {
            if (pipe == null)
            {
                // Removing an unmapped id is a no-op.
                if (pipeMap.ContainsKey(id))
                {
                    pipeMap.Remove(id);
                }
            }
            else
            {
                // Dictionary.Add throws ArgumentException for an id already mapped. To replace a
                // pipe, map null first, then the new pipe.
                pipeMap.Add(id, pipe);
            }
        }

        /// <summary>
        /// Retrieves pipe for specified channel id
        /// </summary>
        /// <param name="id">Channel ID to retrieve</param>
        /// <returns>Pipe mapped (or null if no mapping exists)</returns>
        public ICommunicationPipe GetPipe(int id)
        {
            ICommunicationPipe retVal = null;
            if (pipeMap.ContainsKey(id))
            {
                retVal = pipeMap[id];
            }
            return retVal;
        }

        /// <summary>
        /// Retrieves a list of all the pipes already mapped in task executor
        /// </summary>
        /// <returns></returns>
        public List<KeyValuePair<int, ICommunicationPipe>> GetAllPipes()
        {
            // Returns a copy, so callers may change the map or dispose pipes while iterating the
            // result.
            return this.pipeMap.ToList();
        }
        #region ICommunicationPipe Members

        public int ReceiveTimeout
        {
            get;
            set;
        }

        public bool IsOpen
        {
            get;
            set;
        }

        public void OpenPort(int timeout)
        {
            IsOpen = true;
        }

        public void ClosePort()
        {
            IsOpen = false;
        }

        public void SendData(byte[] buffer, int start, int length)
        {
            throw new NotSupportedException();
        }

        public byte[] ReceiveData()
        {
            return ReceiveData(ReceiveTimeout);
        }

        public byte[] ReceiveData(int timeout)
        {
            throw new NotSupportedException();
        }

        public int ReceiveData(byte[] buffer, int start)
        {
            return ReceiveData(buffer, start, ReceiveTimeout);
        }

        public int ReceiveData(byte[] buffer, int start, int timeout)
        {
            throw new NotSupportedException();
        }

        public int ReceiveData(byte[] buffer, int start, int timeout, int expectedlength)
        {
            throw new NotSupportedException();
        }

        public byte[] RequestData(byte[] buffer, int start, int length)
        {
            return RequestData(buffer, start, length, ReceiveTimeout);
        }

        public byte[] RequestData(byte[] buffer, int start, int length, int timeout)
        {
            throw new NotSupportedException();
        }

        public byte[] PeekData(int length, int timeOut)
        {
            throw new NotSupportedException();
        }

        public int AvailableReadBytesCount
        {
            get { throw new NotSupportedException(); }
        }

        public Stream GetStream()
        {
            return null;
        }
        #endregion

        #region IDisposable Members

        private readonly Dictionary<int, ICommunicationPipe> pipeMap;
        private bool m_IsDisposed;
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool isDisposing)
        {
            // Makes repeated Dispose calls no-ops.
            if (!m_IsDisposed)
            {
                if (isDisposing)
                {
                    // Disposes each mapped pipe that implements IDisposable. The entries stay in
                    // the map, so GetPipe can still return disposed pipes.
                    foreach (var pipe in GetAllPipes())
                    {
                        if (pipe.Value is IDisposable)
                        {
                            ((IDisposable)pipe.Value).Dispose();
                        }
                    }
                    ClosePort();
                }
                // These are native resources that do not exist in this component.
                // (none)

                m_IsDisposed = true;
            }
        }
        #endregion
    }
}
