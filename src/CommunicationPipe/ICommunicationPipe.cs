/*
 * Declares the byte-level channel to a device: open and close it, send a slice of a buffer,
 * receive into a new array or into a caller buffer at an offset, peek, or send and wait for a
 * reply in one RequestData call.
 */
#region Using Directives

using System.IO;

#endregion

namespace Pritatro.Common.Communication.CommunicationPipe
{
    public interface ICommunicationPipe
    {
        int ReceiveTimeout { get; set; }

        bool IsOpen { get; set; }
        
        void OpenPort(int timeout);

        void ClosePort();

        void SendData(byte [] buffer,int start, int length);

        byte [] ReceiveData();

        byte[] ReceiveData(int timeout);

        int ReceiveData(byte [] buffer, int start);

        int ReceiveData(byte [] buffer, int start,int timeout);

        int ReceiveData(byte[] buffer, int start, int timeout, int expectedlength);

        /// <summary>
        /// MessageExecutorBase treats a null result from this call as a failed receive.
        /// </summary>
        byte [] RequestData(byte[] buffer,int start, int length);

        byte[] RequestData(byte[] buffer, int start, int length, int timeout);

        byte[] PeekData(int length, int timeOut);

        int AvailableReadBytesCount { get;}

        Stream GetStream();
    }
}
