/*
 * Splits keyed codeplug data blocks into unites, each a byte array with 8 zeroed leading header
 * bytes followed by a copied payload, and assigns unite counts to FDI blocks.
 * BreakdownCodeplugBlock chunks the data per key. DistributeUnites packs consecutive unites
 * greedily so each block holds about codeplugSize / (MaxBlocks - 1) payload bytes. No state is
 * shared between them. DistributeUnites strips 8 header bytes from every unite length, so it
 * matches the unites produced here.
 */
namespace FDISystem
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;

    internal sealed class ShortHeaderFdiPack : ICodeplugFDIPack
    {
        /// <summary>
        /// Produces a count of unites per block index, filled in list order. Example: codeplugSize
        /// 1712 and MaxBlocks 3 give a target of 856; payloads 856, 856 and 288 put two unites in
        /// block 0 (856 is not over 856, 1712 is) and one in block 1, giving [2,1,0].
        /// </summary>
        private int[] DistributeUnites(List<byte[]> codeplugUnites, uint codeplugSize)
        {
            // The last of the MaxBlocks entries is excluded from the division, and the loops below
            // never assign it any unites.
            uint sizePerBlock = codeplugSize / (fdi.MaxBlocks - 1);
            Debug.Assert(sizePerBlock < fdi.BlockSize);
            if (sizePerBlock >= fdi.BlockSize)
            {
                throw new FDIException(FDIErrorCodes.CodeplugExceedBlockSize);
            }
            int[] unitesPerBlock = new int[(int)fdi.MaxBlocks];
            int uniteIndex = 0;
            uint block = 0;
            // A block always receives at least one unite before it can close. A block closes only
            // after its total goes over the target, so the overshooting unite belongs to it.
            while (block < fdi.MaxBlocks - 1 && uniteIndex < codeplugUnites.Count)
            {
                unitesPerBlock[(int)block] = 0;
                uint blockSize = 0;
                while (uniteIndex < codeplugUnites.Count)
                {
                    unitesPerBlock[(int)block]++;
                    Debug.Assert(codeplugUnites[uniteIndex].Length != 8);
                    // Adds only the payload part of the unite, in unsigned arithmetic.
                    blockSize = (uint)codeplugUnites[uniteIndex].Length + blockSize - 8;
                    uniteIndex++;
                    if (blockSize > sizePerBlock)
                    {
                        break;
                    }
                }
                block++;
            }

            // Once MaxBlocks - 1 blocks are used, every remaining unite is added to block
            // MaxBlocks - 2. An empty input leaves block at 0, so the index -1 is never used.
            int lastBlock = (int)block - 1;
            while (uniteIndex < codeplugUnites.Count)
            {
                unitesPerBlock[lastBlock]++;
                uniteIndex++;
            }

            // Scanning downward from MaxBlocks - 2, each zero-count block takes one unite from the
            // closest lower block with a positive count. The scan ends at the first block that
            // already has unites.
            if (block > 0 && unitesPerBlock[(int)block - 1] == 0)
            {
                int emptyBlock = (int)fdi.MaxBlocks - 2;
                while (emptyBlock >= 0 && unitesPerBlock[emptyBlock] == 0)
                {
                    int previous = emptyBlock - 1;
                    if (emptyBlock >= 1)
                    {
                        int donor = previous;
                        while (donor >= 0 && unitesPerBlock[donor] <= 0)
                        {
                            donor--;
                        }
                        if (donor >= 0)
                        {
                            unitesPerBlock[emptyBlock] = 1;
                            unitesPerBlock[donor]--;
                        }
                    }
                    emptyBlock = previous;
                }
            }
            return unitesPerBlock;
        }

        /// <summary>
        /// Preserves input order and keys. Payloads of at most 1016 bytes become a single unite of
        /// up to 1024 bytes; longer ones are split into 856-byte (0x358) chunks plus a remainder,
        /// so 2000 bytes gives 856, 856 and 288.
        /// </summary>
        private static List<KeyValuePair<ushort, List<byte[]>>> BreakdownCodeplugBlock(KeyValuePair<ushort, byte[]>[] cpDataBlocks)
        {
            if (cpDataBlocks == null)
            {
                throw new ArgumentNullException("cpDataBlocks");
            }
            List<KeyValuePair<ushort, List<byte[]>>> list = new List<KeyValuePair<ushort, List<byte[]>>>();
            for (int blockIndex = 0; blockIndex < cpDataBlocks.Length; blockIndex++)
            {
                KeyValuePair<ushort, byte[]> dataBlock = cpDataBlocks[blockIndex];
                // A null Value throws at this point. In release builds a zero-length Value
                // produces one 8-byte unite with no payload.
                int cpLength = dataBlock.Value.Length;
                Debug.Assert(cpLength > 0);
                List<byte[]> unites = new List<byte[]>();
                if ((uint)(cpLength + 8) <= 0x400)
                {
                    byte[] unite = new byte[cpLength + 8];
                    Array.Copy(dataBlock.Value, 0, unite, 8, cpLength);
                    unites.Add(unite);
                }
                else
                {
                    byte[] data = dataBlock.Value;
                    int offset = 0;
                    int remaining = data.Length;
                    while (remaining > 0)
                    {
                        int chunkLength = remaining >= 0x358 ? 0x358 : remaining;
                        byte[] unite = new byte[chunkLength + 8];
                        Array.Copy(data, offset, unite, 8, chunkLength);
                        offset = chunkLength + offset;
                        remaining -= chunkLength;
                        unites.Add(unite);
                    }
                }
                list.Add(new KeyValuePair<ushort, List<byte[]>>(dataBlock.Key, unites));
            }
            return list;
        }
    }
}
