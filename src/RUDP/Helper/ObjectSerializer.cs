using System;
using CommonCommunicationError;

namespace Pritatro.Common.Communication.RUDP.Helper
{
    /// <summary>
    /// Base of the wire structures. A structure lists its members in wire order (GetObjectList) and
    /// takes them back (SetObjectList); this class writes and reads that list: a byte as one byte, a
    /// ushort as two bytes in network order, a byte[] as all its bytes (on reading, all that is
    /// left), and a nested structure through its own Serialize and Deserialize.
    /// </summary>
    internal abstract class ObjectSerializer
    {
        public abstract object[] GetObjectList();

        public abstract void SetObjectList(object[] list);

        /// <summary>
        /// Writes the members into buffer from offset on and returns the number of bytes written.
        /// </summary>
        public virtual int Serialize(byte[] buffer, int offset)
        {
            int pos = offset;
            foreach (object item in GetObjectList())
            {
                if (item is byte b)
                {
                    buffer[pos++] = b;
                }
                else if (item is ushort u)
                {
                    buffer[pos++] = (byte)(u >> 8);
                    buffer[pos++] = (byte)u;
                }
                else if (item is byte[] data)
                {
                    Array.Copy(data, 0, buffer, pos, data.Length);
                    pos += data.Length;
                }
                else if (item is ObjectSerializer nested)
                {
                    pos += nested.Serialize(buffer, pos);
                }
                else
                {
                    throw new NotSupportedException("RUDP: no wire form for " + item);
                }
            }
            return pos - offset;
        }

        /// <summary>
        /// Reads the members from len bytes of buffer at start, in the order and of the types the
        /// current member list has, and returns the number of bytes read. Trailing members for which
        /// no byte is left are left out of the list handed to SetObjectList (a header-only packet,
        /// a handshake without its optional section); a member cut short throws BufferTooSmall.
        /// </summary>
        public virtual int Deserialize(byte[] buffer, int start, int len)
        {
            object[] template = GetObjectList();
            object[] list = new object[template.Length];
            int pos = start;
            int end = start + len;
            int count = 0;

            for (; count < template.Length && pos < end; count++)
            {
                object item = template[count];
                if (item is byte)
                {
                    list[count] = buffer[pos++];
                }
                else if (item is ushort)
                {
                    CheckLength(pos + 2, end);
                    list[count] = (ushort)((buffer[pos] << 8) | buffer[pos + 1]);
                    pos += 2;
                }
                else if (item is byte[])
                {
                    byte[] data = new byte[end - pos];
                    Array.Copy(buffer, pos, data, 0, data.Length);
                    list[count] = data;
                    pos = end;
                }
                else if (item is ObjectSerializer nested)
                {
                    pos += nested.Deserialize(buffer, pos, end - pos);
                    list[count] = nested;
                }
                else
                {
                    throw new NotSupportedException("RUDP: no wire form for " + item);
                }
            }

            if (count < list.Length)
            {
                Array.Resize(ref list, count);
            }
            SetObjectList(list);
            return pos - start;
        }

        private static void CheckLength(int needed, int end)
        {
            if (needed > end)
            {
                throw new CommonCommunicationException(CommonCommunicationErrorCode.BufferTooSmall);
            }
        }
    }
}
