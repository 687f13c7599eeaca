using System.IO;

namespace Pritatro.Common.Communication.CommunicationPipe
{
    /// <summary>
    /// Base for one layer of a transport chain. Every member forwards to the lower transport given
    /// to the constructor. Without a lower transport, calls do nothing and return null or 0, and
    /// OpenPort/ClosePort leave IsOpen unchanged.
    /// </summary>
    public class CommPipeChains : ICommunicationPipe
    {
        /// <summary>
        /// lowerTransport object.
        /// The lowerTransport object is set by the constructor.
        /// </summary>
        private ICommunicationPipe lowerTransport = null;

        /// <summary>
        /// Protected member _lowerTransport.
        /// This member is marked as protected, so the derived class can make use of it.
        /// Moreover, the chain author can construct such an object that is an instance
        /// of the CommPipeChains class and then pass such an object instance to the
        /// constructor of the upper chain as its lower transport.
        /// </summary>
        protected ICommunicationPipe _lowerTransport
        {
            get { return lowerTransport; }
            // The setter is private, so the lower transport is fixed at construction. Derived
            // layers can read it but cannot replace it.
            private set { lowerTransport = value; }
        }

        /// <summary>
        /// A null transport is accepted. The layer then ends the chain, and its calls return null
        /// or 0.
        /// </summary>
        public CommPipeChains(ICommunicationPipe transport)
        {
            _lowerTransport = transport;
        }

        /// <summary>
        /// This member holds the ReceiveTimeout value of this chain.
        /// </summary>
        public int ReceiveTimeout { get; set; }

        /// <summary>
        /// This member holds the value indicating whether the port on the bottom of the communication 
        /// chain has been successfully opened.
        /// </summary>
        public bool IsOpen { get; set; }

        /// <summary>
        /// This virtual method can be overridden by the derived class.
        /// The derived class should call base.OpenPort(...) in the first or
        /// in the last place of its own overwritten OpenPort(...) method depending
        /// on the placement of the derived chain on top of or on the buttom of 
        /// the communication chain, respectively.
        /// </summary>
        /// <param name="timeout"></param>
        public virtual void OpenPort(int timeout)
        {
            // IsOpen becomes true only after the lower OpenPort returns. If that call throws,
            // IsOpen keeps its earlier value.
            if (_lowerTransport != null)
            {
                _lowerTransport.OpenPort(timeout);
                IsOpen = true;
            }
        }

        /// <summary>
        /// This virtual method can be overridden by the derived class.
        /// The derived class should call base.ClosePort() in the first or
        /// in the last place of its own overwritten ClosePort() method depending
        /// on the placement of the derived chain on top of or on the buttom of 
        /// the communication chain, respectively.
        /// </summary>
        public virtual void ClosePort()
        {
            if (_lowerTransport != null)
            {
                // IsOpen is cleared only after the lower ClosePort returns. If that call throws,
                // the layer still reports open.
                _lowerTransport.ClosePort();
                IsOpen = false;
            }
        }

        /// <summary>
        /// This virtual method can be overridden by the derived class.
        /// The derived class can call base.SendData(...) in the first or
        /// in the last place of its own overwritten SendData(...) method depending
        /// on how the derived chain sends data over the communication chain. The convention 
        /// is send-down-latter, i.e., lower chain first and then upper chain.
        /// </summary>
        public virtual void SendData(byte[] buffer, int start, int length)
        {
            if (_lowerTransport != null)
                _lowerTransport.SendData(buffer, start, length);
        }

        /// <summary>
        /// This virtual method can be overridden by the derived class.
        /// The derived class can call base.ReceiveData(...) in the first or
        /// in the last place of its own overwritten ReceiveData(...) method depending
        /// on how the derived chain receives data over the communication chain. The convention 
        /// is receive-latter-up, i.e., upper chain first and then lower chain.
        /// </summary>
       public virtual byte[] ReceiveData()
        {
            if (_lowerTransport != null)
                return _lowerTransport.ReceiveData();
            return null;
        }
        /// <summary>
        /// This virtual method can be overridden by the derived class.
        /// The derived class can call base.ReceiveData(...) in the first or
        /// in the last place of its own overwritten ReceiveData(...) method depending
        /// on how the derived chain receives data over the communication chain. The convention 
        /// is receive-latter-up, i.e., upper chain first and then lower chain.
        /// </summary>
        public virtual byte[] ReceiveData(int timeout)
        {
            if (_lowerTransport != null)
                return _lowerTransport.ReceiveData(timeout);
            return null;
        }

        public virtual int ReceiveData(byte[] buffer, int start)
        {
            if (_lowerTransport != null)
                return _lowerTransport.ReceiveData(buffer, start);
            return 0;
        }

        public virtual int ReceiveData(byte[] buffer, int start, int timeout)
        {
            if (_lowerTransport != null)
                return _lowerTransport.ReceiveData(buffer, start, timeout);
            return 0;
        }


        public virtual int ReceiveData(byte[] buffer, int start, int timeout, int expectedlength)
        {
            if (_lowerTransport != null)
                return _lowerTransport.ReceiveData(buffer, start, timeout, expectedlength);
            return 0;
        }

        /// <summary>
        /// RequestData goes straight to the lower transport's RequestData. A layer that overrides
        /// SendData or ReceiveData must also override this, or requests bypass its own send and
        /// receive logic.
        /// </summary>
        public virtual byte[] RequestData(byte[] buffer, int start, int length)
        {
            if (_lowerTransport != null)
                return _lowerTransport.RequestData(buffer, start, length);
            return null;
        }

        public virtual byte[] RequestData(byte[] buffer, int start, int length, int timeout)
        {
            if (_lowerTransport != null)
                return _lowerTransport.RequestData(buffer, start, length, timeout);
            return null;
        }

        /// <summary>
        /// This virtual method can be overridden by the derived class.
        /// The derived class can call base.PeekData(...) in the first or
        /// in the last place of its own overwritten PeekData(...) method depending
        /// on how the derived chain peeks data over the communication chain. The convention 
        /// is receive-latter-up, i.e., upper chain first and then lower chain.
        /// </summary>
        public virtual byte[] PeekData(int length, int timeOut)
        {
            if (_lowerTransport != null)
                return _lowerTransport.PeekData(length, timeOut);
            return null;
        }

        /// <summary>
        /// This virtual method can be overridden by the derived class.
        /// It returns the number of available Read Bytes on the lower transport,
        /// or 0 if there is no lower transport.
        /// </summary>
        public virtual int AvailableReadBytesCount
        {
            get
            {
                if (_lowerTransport != null)
                    return _lowerTransport.AvailableReadBytesCount;
                return 0;
            }
        }
        /// <summary>
        /// Returns whatever the lower transport returns, and null when there is none.
        /// </summary>
        public virtual Stream GetStream()
        {
            if (_lowerTransport != null)
                return _lowerTransport.GetStream();
            return null;
        }
    }
}
