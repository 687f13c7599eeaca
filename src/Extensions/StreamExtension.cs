namespace Pritatro.Common.Communication.Extensions
{
    using System.IO;

    /// <summary>
    /// Provides convenient methods for <see cref="Stream"/> conversion.
    /// </summary>
    public static class StreamExtension
    {
        /// <summary>
        /// Converts <see cref="Stream"/> to <see cref="byte[]"/>.
        /// </summary>
        /// <param name="stream"><see cref="Stream"/> to convert.</param>
        /// <returns>Byte array with the content of the stream.</returns>
        public static byte[] ToArrayBytes(this Stream stream)
        {
            // The copy starts at the stream's current position, not necessarily the beginning. The
            // source stream is left open for the caller to dispose.
            using (var memoryStream = new MemoryStream())
            {
                stream.CopyTo(memoryStream);

                return memoryStream.ToArray();
            }
        }
    }
}
