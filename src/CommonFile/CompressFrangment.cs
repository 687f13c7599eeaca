/*
 * Holds one fragment of the compressed container as ConvertToCompressFileArray parses it: the
 * header fields and the payload, which Decompress then reads.
 */
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.Pba;
using GeneralError;
using Compression;


namespace Pritatro.Common.Communication.CommonFile
{
        /// <summary>
        /// compress files
        /// </summary>
        internal class CompressFrangment
        {
            //the current compress version is 16
            private byte _headVersion;

            private byte _algorithmAndLevel;//the high 4 bits means algorithm. the low 4 bits means level             
            /// <summary>
            /// Signed, so ConvertToCompressFileArray can reject negative sizes read from the buffer
            /// before it allocates compressData.
            /// </summary>
            private int _compressSize;
            private int _uncompressSize;
            /// <summary>
            /// Holds exactly compressSize bytes copied out of the input buffer.
            /// </summary>
            private byte[] _compressData;

            /// <summary>
            /// compress version
            /// </summary>
            public byte headVersion
            {
                // The getter is private, so the parsed version is kept but cannot be read outside
                // this class.
                private get { return _headVersion; }
                set { _headVersion = value; }
            }

            public byte algorithmAndLevel
            {
                get { return _algorithmAndLevel; }
                set { _algorithmAndLevel = value; }
            }

            public int compressSize
            {
                get { return _compressSize; }
                set { _compressSize = value; }
            }

            public int uncompressSize
            {
                get { return _uncompressSize; }
                set { _uncompressSize = value; }
            }

            public byte[] compressData
            {
                get { return _compressData; }
                set { _compressData = value; }
            }
        }
    
}
