/*
 * Defines numeric codes for file object kinds, NAND and FTL option flags, compression and
 * encryption in PBA file processing. Every member has an explicit value, so reordering the names
 * keeps their numbers.
 */
using System.IO.Compression;

namespace Pritatro.Common.Communication.SequenceManager.PbaFileProcessing
{
    enum FileObjectType
    {
        None = 0,
        RawNAND = 1,
        FTL = 2,
        FileSystem = 3,
    }

    enum FileObjectOptionFlagForNAND
    {
        Normal = 0,
        Read_With_OOB = 1,
        Write_With_OOB = 2,
        Not_Preserve_Bad_Block = 3,
    }

    enum FileObjectOptionFlagForFTL
    {
        None       = 0,
        RLE        = 1,

    }
    enum CompressionMethod
    {
        None = 0,
        ZIP = 1,
    }
    enum EncryptionMethod
    {
        None = 0,
    }
}
