using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace Pritatro.Common.Communication.TetraUtility
{
    /// <summary>
    /// A read-only stream over one entry of a zip archive that, unlike the archive's own inflater
    /// stream, knows its Length (the entry's uncompressed size), as SRecord's readers need.
    /// </summary>
    public class SharpZipWrapperInputStream : Stream
    {
        private readonly Stream _inner;
        private readonly long _length;
        private long _position;

        public SharpZipWrapperInputStream(ZipFile zipFile, ZipEntry zipEntry)
        {
            _inner = zipFile.GetInputStream(zipEntry);
            _length = zipEntry.Size;
        }

        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override long Length
        {
            get { return _length; }
        }

        public override long Position
        {
            get { return _position; }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Fills the buffer as far as the entry goes, so that one call reads count bytes unless the
        /// entry ends first.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            int total = 0;
            while (total < count)
            {
                int read = _inner.Read(buffer, offset + total, count - total);
                if (read <= 0)
                {
                    break;
                }
                total += read;
            }
            _position += total;
            return total;
        }

        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _inner.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
