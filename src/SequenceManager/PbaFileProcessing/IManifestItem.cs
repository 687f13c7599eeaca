/*
 * Lets each manifest entry write itself through a ManifestFileWriter passed in by the caller.
 */
using System.Xml.Serialization;
using System.Security.Cryptography;
using Pritatro.Common.Communication;
using Pritatro.Common.Communication.Utility;

namespace Pritatro.Common.Communication.SequenceManager.PbaFileProcessing
{
    interface IManifestItem
    {
        void WriteToStream(ManifestFileWriter writer);
    }
}
