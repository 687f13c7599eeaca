/*
 * Holds DegistLength and the Wi-Fi upgrade folder path, which ends in a slash so a file name can
 * be appended directly.
 */
using Pritatro.Common.Communication.Pba;
using Pritatro.Common.Communication.Utility;

namespace Pritatro.Common.Communication.SequenceManager.PbaFileProcessing
{       
    static class WiFiTransferConst
    {
        internal const int DegistLength = 32;
        internal const string WiFiUpgradePath = "/opt/pcr/rel/data/otap_upgrade/";
    }

}
