// Stand-in for the FastLZ compression wrapper library (outside code, not served by a registry):
// the decompressor that the common-file reader calls for FastLZ fragments.
namespace Compression
{
    /// <summary>
    /// Decompresses FastLZ blocks (level 1 and level 2; the level is in the top bits of the first byte).
    /// </summary>
    public static class CompressionWrapper
    {
        private const int MaxLevel2Distance = 8191;

        /// <summary>
        /// Decompresses input into output and sets outputLength to the number of bytes written.
        /// </summary>
        public static void DataDecompressFastLZ(byte[] input, byte[] output, ref uint outputLength)
        {
            bool level2 = (input[0] >> 5) == 1;
            int ip = 0;
            int op = 0;
            int ctrl = input[ip++] & 31;
            while (true)
            {
                if (ctrl >= 32)
                {
                    int len = (ctrl >> 5) - 1;
                    int ofs = (ctrl & 31) << 8;
                    int reference = op - ofs - 1;
                    int code;
                    if (len == 6)
                    {
                        do
                        {
                            code = input[ip++];
                            len += code;
                        } while (level2 && code == 255);
                    }
                    code = input[ip++];
                    reference -= code;
                    len += 3;
                    if (level2 && code == 255 && ofs == (31 << 8))
                    {
                        ofs = input[ip++] << 8;
                        ofs += input[ip++];
                        reference = op - ofs - MaxLevel2Distance - 1;
                    }
                    for (int i = 0; i < len; i++)
                    {
                        output[op++] = output[reference++];
                    }
                }
                else
                {
                    ctrl++;
                    System.Array.Copy(input, ip, output, op, ctrl);
                    ip += ctrl;
                    op += ctrl;
                }
                if (ip >= input.Length)
                {
                    break;
                }
                ctrl = input[ip++];
            }
            outputLength = (uint)op;
        }
    }
}
