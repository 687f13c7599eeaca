/*
 * Splits keyed codeplug data blocks into header-prefixed units and works out how many units go
 * into each FDI block. The two packer classes are identical except for the header size, 8 or 12
 * bytes. BreakdownCodeplugBlock turns each keyed byte array into a list of units: the first
 * header-size bytes of each unit are reserved for a header and the payload is copied after them.
 * DistributeUnites takes a flat list of such units and the total codeplug size, and returns how
 * many consecutive units each block holds. It measures each unit by its payload length only.
 * Neither method writes any field; DistributeUnites only reads MaxBlocks and BlockSize from fdi.
 */
namespace FDISystem
{
    using System;




    using System.Collections.Generic;
    using System.Diagnostics;
	    internal sealed partial class EightByteHeaderPacker : ICodeplugFDIPack
	    {
		    /// <summary>
		    /// Bytes reserved at the start of each unit. DistributeUnites subtracts this from each
		    /// unit's length to get its payload size, so it must equal the header size the units
		    /// were built with.
		    /// </summary>
		    private const int UnitHeaderSize = 8;
		    private const int UnitMaxSize = 856;
		    /// <summary>
		    /// A block whose payload plus header fits in this many bytes stays a single unit, so
		    /// one unit can carry up to 1016 payload bytes, more than UnitMaxSize.
		    /// </summary>
		    private const UInt64 SingleUnitLimit = 1024;

		    #region Unique Unpack logic

		    /// <summary>
		    /// distribute unites inside blocks
		    /// </summary>
		    /// <param name="codeplugUnites">the codeplug unites</param>
		    /// <param name="codeplugSize">the codeplug size</param>
		    /// <returns>returns in each block its unites count.</returns>
		    private int[] DistributeUnites(List<byte[]> codeplugUnites, UInt64 codeplugSize)
		    {
		        // calc unites numbers in each block
		        UInt64 blockSize;
			    int[] unitsInBlock;

                    // Target payload per block is the total size spread, by integer division, over
                    // every block but the last; for example, 3000 bytes with MaxBlocks 4 gives
                    // 1000.
                    blockSize = codeplugSize / (fdi.MaxBlocks - ((UInt64)1));
                    Debug.Assert(blockSize < fdi.BlockSize);

                    // The assert only fires in debug builds; this check throws in every build when
                    // the target would not fit in a block.
                    if (blockSize >= fdi.BlockSize)
			    	{
				        throw new FDIException(FDIErrorCodes.CodeplugExceedBlockSize);
				    }

            unitsInBlock = new int[fdi.MaxBlocks];

			    UInt32 unitIndex = 0;
			    UInt64 blockIndex = 0;

			    // Greedy fill of blocks 0 to MaxBlocks - 2; this method never fills the slot at
			    // MaxBlocks - 1, so it stays zero.
			    while (blockIndex < (fdi.MaxBlocks - (UInt64)1) && unitIndex < codeplugUnites.Count)
			    {
				    unitsInBlock[blockIndex] = 0;

				    UInt64 loadedBlockSize = 0;

				    while (unitIndex < codeplugUnites.Count)
				    {
					    unitsInBlock[blockIndex]++;

					    Debug.Assert((codeplugUnites[(int)unitIndex].Length - UnitHeaderSize) != 0);
					    loadedBlockSize += (UInt64)(codeplugUnites[(int)unitIndex].Length - UnitHeaderSize);
					    unitIndex++;

					    // The unit that pushes the load past blockSize stays in the current block,
					    // so a block can exceed the target by up to one unit. With blockSize 1000
					    // and payloads 856, 856, 856 and 432, block 0 takes two units (1712),
					    // block 1 takes the other two, and the result is 2, 2, 0, 0.
					    if (loadedBlockSize > blockSize)
					    {
						    break;
					    }
					}

				    blockIndex++;

				    if (blockIndex >= (fdi.MaxBlocks - (UInt64)1))
				    {
					    break;
				    }
			    }

			    // With an empty unit list, blockIndex stays 0 and lastBlock is -1. The steps below
			    // then do nothing, because no units are left and blockIndex is 0.
			    int lastBlock = (int)(blockIndex - 1);
			    int distributedUnites = (int)(unitIndex);

			    // distribute left unites
			    while (distributedUnites < codeplugUnites.Count)
			    {
				    // Once the block limit is hit, every unit not yet placed goes into the last
				    // filled block.
				    unitsInBlock[lastBlock]++;
				    distributedUnites++;
			    }

			    // number of unites in last block cannot be zero
			    if ((blockIndex > 0) && (unitsInBlock[lastBlock] == 0))
			    {
				    // Walks back from the last distributable slot through empty slots. Each empty
				    // slot gets one unit taken from the nearest earlier non-empty block, and the
				    // walk stops at the first slot that already has units.
				    for (int index = (int)(fdi.MaxBlocks - ((UInt64)2)); index >= 0; index--)
				    {
					    if (unitsInBlock[index] > 0)
					    {
						    break;
					    }

					    int ptr = index - 1;

					    while (ptr >= 0)
					    {
						    if (unitsInBlock[ptr] > 0)
						    {
							    unitsInBlock[index] = 1;
							    unitsInBlock[ptr]--;

							    break;
						    }
						    else
						    {
							    ptr--;
						    }
					    }
				    }
			    }

			    return unitsInBlock;
		    }

		    /// <summary>
		    /// Returns one entry per input block, in input order and with the same key, holding
		    /// that block's units. The header bytes of each unit stay zero because new arrays start
		    /// zeroed.
		    /// </summary>
		    private static List<KeyValuePair<UInt16, List<byte[]>>> BreakdownCodeplugBlock(
			    KeyValuePair<UInt16, byte[]>[] cpDataBlocks)
		    {
		        if (cpDataBlocks == null)

		        {

		            throw new ArgumentNullException("cpDataBlocks");

		        }

		        int bytesLeft;

		        int bytesSent;

		        int dataSize;

		        List<byte[]> unites;

		        int unitSize;

		        byte[] unit;

		        byte[] junk;

		        UInt64 mappedMemorySize;

		        var result = 

				    new List<KeyValuePair<UInt16, List<byte[]>>>();

		        UInt64 index = 0;



		        while (index < (UInt64)cpDataBlocks.Length)

			    {

				    KeyValuePair<UInt16, byte[]> cpBlock = cpDataBlocks[index];

				    // break down block into packets no larger than max

				    // packet size

				    dataSize = cpBlock.Value.Length;

				    Debug.Assert(dataSize > 0);

				    unites = new List<byte[]>();



				    // check if fits block size

				    mappedMemorySize = (UInt64)dataSize + UnitHeaderSize;

				    // Example: a 900-byte block needs 908 bytes and stays one unit, while a
				    // 2000-byte block needs 2008 and is split below.
				    if (mappedMemorySize <= SingleUnitLimit)

				    {

					    junk = new byte[mappedMemorySize];

					    Array.Copy(cpBlock.Value, 0, junk, UnitHeaderSize, dataSize);

					    unites.Add(junk);

				    }

				    else

				    {

				        byte[] buffer = cpBlock.Value;

					    bytesSent = 0;

					    bytesLeft = buffer.Length;



					    // breakdown codeplug into codeplug units

					    while (bytesLeft > 0)

					    {

						    // Full chunks come first, then the remainder. 2000 bytes become
						    // payloads of 856, 856 and 288, held in arrays of 864, 864 and 296
						    // bytes.
						    unitSize = (bytesLeft < UnitMaxSize)

								       ? bytesLeft

								       : UnitMaxSize;

						    unit = new byte[unitSize + UnitHeaderSize];



						    // bytesSent is the read offset into the source block, and the payload
						    // lands right after the reserved header bytes.
						    Array.Copy(buffer, bytesSent, unit, UnitHeaderSize, unitSize);

						    bytesSent += unitSize;

						    bytesLeft -= unitSize;

						    unites.Add(unit);

						}

					}

				    var block = new KeyValuePair<UInt16, List<byte[]>>(cpBlock.Key, unites);

				    result.Add(block);

				    index++;

				}

		        return result;

		    }



		    #endregion

	    }



	    internal sealed partial class TwelveByteHeaderPacker : ICodeplugFDIPack
	    {
		    /// <summary>
		    /// Same layout as the eight-byte packer but with 12 header bytes, so a single unit
		    /// carries at most 1012 payload bytes. DistributeUnites subtracts this same size to
		    /// measure payloads.
		    /// </summary>
		    private const int UnitHeaderSizeV3_2 = 12;
		    private const int UnitMaxSizeV3_2 = 856;
		    private const UInt64 SingleUnitLimit = 1024;

		    #region Unique Unpack logic

		    /// <summary>
		    /// distribute unites inside blocks
		    /// </summary>
		    /// <param name="codeplugUnites">the codeplug unites</param>
		    /// <param name="codeplugSize">the codeplug size</param>
		    /// <returns>returns in each block its unites count.</returns>
		    private int[] DistributeUnites(List<byte[]> codeplugUnites, UInt64 codeplugSize)
		    {
		        // calc unites numbers in each block
		        UInt64 blockSize;
			    int[] unitsInBlock;

				    // Same integer split as the eight-byte packer: MaxBlocks 4 and a 3000-byte
				    // codeplug give a target of 1000.
				    blockSize = codeplugSize / (fdi.MaxBlocks - ((UInt64)1));
				    Debug.Assert(blockSize < fdi.BlockSize);

				    if (blockSize >= fdi.BlockSize)
				    {
					    throw new FDIException(FDIErrorCodes.CodeplugExceedBlockSize);
				    }

			    unitsInBlock = new int[fdi.MaxBlocks];

			    UInt32 unitIndex = 0;
			    UInt64 blockIndex = 0;

			    while (blockIndex < (fdi.MaxBlocks - (UInt64)1) && unitIndex < codeplugUnites.Count)
			    {
				    unitsInBlock[blockIndex] = 0;

				    UInt64 loadedBlockSize = 0;

				    while (unitIndex < codeplugUnites.Count)
				    {
					    unitsInBlock[blockIndex]++;

					    Debug.Assert((codeplugUnites[(int)unitIndex].Length - UnitHeaderSizeV3_2) != 0);
					    loadedBlockSize += (UInt64)(codeplugUnites[(int)unitIndex].Length - UnitHeaderSizeV3_2);
					    unitIndex++;

					    // As in the eight-byte packer, the unit that crosses the target stays in
					    // its block; only the header size used to measure payload differs.
					    if (loadedBlockSize > blockSize)
					    {
						    break;
					    }
				    }

				    blockIndex++;

				    if (blockIndex >= (fdi.MaxBlocks - (UInt64)1))
				    {
					    break;
				    }
			    }

			    int lastBlock = (int)(blockIndex - 1);
			    int distributedUnites = (int)(unitIndex);

			    // distribute left unites
			    while (distributedUnites < codeplugUnites.Count)
			    {
				    unitsInBlock[lastBlock]++;
				    distributedUnites++;
			    }

			    // number of unites in last block cannot be zero
			    if ((blockIndex > 0) && (unitsInBlock[lastBlock] == 0))
			    {
				    // Back-fills empty slots one unit at a time from earlier non-empty blocks,
				    // stopping at the first slot that already has units.
				    for (int index = (int)(fdi.MaxBlocks - ((UInt64)2)); index >= 0; index--)
				    {
					    if (unitsInBlock[index] > 0)
					    {
						    break;
					    }

					    int ptr = index - 1;

					    while (ptr >= 0)
					    {
						    if (unitsInBlock[ptr] > 0)
						    {
							    unitsInBlock[index] = 1;
							    unitsInBlock[ptr]--;

							    break;
						    }
						    else
						    {
							    ptr--;
						    }
					    }
				    }
			    }

			    return unitsInBlock;
		    }

		    private static List<KeyValuePair<UInt16, List<byte[]>>> BreakdownCodeplugBlock(
			    KeyValuePair<UInt16, byte[]>[] cpDataBlocks)
		    {
		        if (cpDataBlocks == null)

		        {

		            throw new ArgumentNullException("cpDataBlocks");

		        }

		        int bytesLeft;

		        int bytesSent;

		        int dataSize;

		        List<byte[]> unites;

		        int unitSize;

		        byte[] unit;

		        byte[] junk;

		        UInt64 mappedMemorySize;

		        var result = new List<KeyValuePair<UInt16, List<byte[]>>>();
			    UInt64 index = 0;

			    while (index < (UInt64)cpDataBlocks.Length)
			    {
				    KeyValuePair<UInt16, byte[]> cpBlock = cpDataBlocks[index];

				    // break down block into packets no larger than max
				    // packet size
				    dataSize = cpBlock.Value.Length;
				    Debug.Assert(dataSize > 0);

				    unites = new List<byte[]>();

				    // check if fits block size
				    mappedMemorySize = (UInt64)dataSize + UnitHeaderSizeV3_2;
				    // With 12 header bytes, a 1012-byte block still fits in one 1024-byte unit,
				    // while a 1013-byte block is split into payloads of 856 and 157.
				    if (mappedMemorySize <= SingleUnitLimit)
				    {
					    junk = new byte[mappedMemorySize];
					    Array.Copy(cpBlock.Value, 0, junk, UnitHeaderSizeV3_2, dataSize);
					    unites.Add(junk);
				    }
				    else
				    {
				        byte[] buffer = cpBlock.Value;
					    bytesSent = 0;
					    bytesLeft = buffer.Length;

					    // breakdown codeplug into codeplug units
					    while (bytesLeft > 0)
					    {
						    unitSize = (bytesLeft < UnitMaxSizeV3_2)
								       ? bytesLeft 
								       : UnitMaxSizeV3_2;
						    // Each chunk array is 12 bytes longer than its payload, for example
						    // 868 bytes for a full 856-byte chunk.
						    unit = new byte[unitSize + UnitHeaderSizeV3_2];

						    Array.Copy(buffer, bytesSent, unit, UnitHeaderSizeV3_2, unitSize);
						    bytesSent += unitSize;
						    bytesLeft -= unitSize;
						    unites.Add(unit);
						}
					}

				    var block = new KeyValuePair<ushort, List<byte[]>>(cpBlock.Key, unites);
				    result.Add(block);
				    index++;
				}

		        return result;
		    }

		    #endregion
	    }
    }
