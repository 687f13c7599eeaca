/*
 * Declares the contract for a serial port: line settings, buffer sizes and timeouts as read-write
 * properties, plus open, close, buffer purge and byte-range read and write. IsOpen is read-only,
 * so the open state can change only through Open and Close.
 */
using System;
using System.IO.Ports;

namespace Pritatro.Common.Communication.CommunicationPipe
{
    internal interface ISerialCommPort
    {
        int BaudRate { get; set; }

        string PortName { get; set; }

        int DataBits { get; set; }

        Parity Parity { get; set; }

        StopBits StopBits { get; set; }

        bool RtsEnable { get; set; }

        bool DtrEnable { get; set; }

        int WriteBufferSize { get; set; }

        int ReadBufferSize { get; set; }

        int WriteTimeout { get; set; }

        int ReadTimeout { get; set; }

        bool IsOpen { get; }

        void Open();

        void Close();

        void DiscardOutBuffer();

        void DiscardInBuffer();

        Int32 Read(
            Byte[] buffer,
            Int32 offset,
            Int32 count);

        void Write(
            Byte[] buffer,
            Int32 offset,
            Int32 count);
    }
}
