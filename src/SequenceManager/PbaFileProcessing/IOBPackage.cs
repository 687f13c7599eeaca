/*
 * Lists the file kinds a package can hold and defines the contract for pulling the files to flash
 * out of a zip archive named by path.
 */
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.IO.Compression;

using Pritatro.Common.Communication.Pba;
using Pritatro.Common.Communication.Utility;

namespace Pritatro.Common.Communication.SequenceManager.PbaFileProcessing
{
    /// <summary>
    /// Every member has an explicit number from 0 to 20, so inserting a name does not renumber the
    /// others.
    /// </summary>
    enum FileType
    {
        FW = 0,
        CP = 1,
        VA = 2,
        LP = 3,
        TTS = 4,
        MMI = 5,
        WC = 6,
        CH = 7,
        WB = 8,
        PSMARKER = 9,
        OB = 10,
        KODIAK_CONFIG = 11,
        KODIAK_CERT = 12,
        KODIAK_BACKUP = 13,
        KODIAK_LIB = 14,
        ACCY_ADD = 15,
        BT_FLUORIDE = 16,
        SYSTEM_VA = 17,
        CLL_LIC_FILE = 18,
        WOC_CONFIG_FILE = 19,
        WOC_CONFIG_FILES_UPGRADE = 20
    }

    interface IOBPackage
    {
        IEnumerable<FileItem> GetFlashFiles(string zipFile);
    }
}
