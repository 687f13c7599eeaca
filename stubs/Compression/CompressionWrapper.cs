// Stand-in for the FastLZ compression wrapper library (outside code, not served by a registry):
// the decompressor that the common-file reader calls for FastLZ fragments, and the level-1
// compressor behind the Tetra radios' compressed writes.
namespace Compression
{
    /// <summary>
    /// Compresses and decompresses FastLZ blocks (level 1 and level 2; the level is in the top bits of the first byte).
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

        private const int MaxCopy = 32;
        private const int MaxLen = 264;
        private const int MaxLevel1Distance = 8192;
        private const int HashLog = 13;

        /// <summary>
        /// Compresses the first length bytes of input into output (FastLZ level 1) and sets
        /// outputLength to the number of bytes written.
        /// </summary>
        public static void DataCompressFastLZ(byte[] input, uint length, byte[] output, ref uint outputLength)
        {
            int end = (int)length;
            int ipBound = end - 4;
            int ipLimit = end - 12 - 1;
            int[] htab = new int[1 << HashLog];
            int op = 0;
            int anchor = 0;
            int ip = 2;
            while (ip < ipLimit)
            {
                int reference;
                uint distance;
                uint seq;
                uint cmp;
                do
                {
                    seq = ReadU32(input, ip) & 0xffffff;
                    uint hash = Hash(seq);
                    reference = htab[hash];
                    htab[hash] = ip;
                    distance = (uint)(ip - reference);
                    cmp = distance < MaxLevel1Distance ? ReadU32(input, reference) & 0xffffff : 0x1000000;
                    if (ip >= ipLimit)
                    {
                        break;
                    }
                    ip++;
                } while (seq != cmp);
                if (ip >= ipLimit)
                {
                    break;
                }
                ip--;
                if (ip > anchor)
                {
                    op = Literals(ip - anchor, input, anchor, output, op);
                }
                int p = reference + 3;
                int q = ip + 3;
                int start = p;
                while (q < ipBound)
                {
                    if (input[p++] != input[q++])
                    {
                        break;
                    }
                }
                int len = p - start;
                op = Match(len, distance, output, op);
                ip += len;
                seq = ReadU32(input, ip);
                htab[Hash(seq & 0xffffff)] = ip++;
                htab[Hash(seq >> 8)] = ip++;
                anchor = ip;
            }
            op = Literals(end - anchor, input, anchor, output, op);
            outputLength = (uint)op;
        }

        private static uint Hash(uint v)
        {
            return (uint)((v * 2654435769UL) >> (32 - HashLog)) & ((1 << HashLog) - 1);
        }

        private static uint ReadU32(byte[] data, int index)
        {
            return (uint)(data[index] | data[index + 1] << 8 | data[index + 2] << 16 | data[index + 3] << 24);
        }

        private static int Literals(int runs, byte[] input, int src, byte[] output, int op)
        {
            while (runs >= MaxCopy)
            {
                output[op++] = MaxCopy - 1;
                System.Array.Copy(input, src, output, op, MaxCopy);
                src += MaxCopy;
                op += MaxCopy;
                runs -= MaxCopy;
            }
            if (runs > 0)
            {
                output[op++] = (byte)(runs - 1);
                System.Array.Copy(input, src, output, op, runs);
                op += runs;
            }
            return op;
        }

        private static int Match(int len, uint distance, byte[] output, int op)
        {
            distance--;
            while (len > MaxLen - 2)
            {
                output[op++] = (byte)((7 << 5) + (distance >> 8));
                output[op++] = MaxLen - 2 - 7 - 2;
                output[op++] = (byte)(distance & 255);
                len -= MaxLen - 2;
            }
            if (len < 7)
            {
                output[op++] = (byte)((len << 5) + (distance >> 8));
                output[op++] = (byte)(distance & 255);
            }
            else
            {
                output[op++] = (byte)((7 << 5) + (distance >> 8));
                output[op++] = (byte)(len - 7);
                output[op++] = (byte)(distance & 255);
            }
            return op;
        }
    }
}
