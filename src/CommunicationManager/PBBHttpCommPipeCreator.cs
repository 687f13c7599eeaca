/*
 * Builds the HTTPS communication pipe for a PBB device by combining its connection address with a
 * fixed port and relative path.
 */
using Pritatro.Common.Communication.CommonUtil;

namespace Pritatro.Common.Communication.CommunicationManager
{
    [Initializer(ConnectionType.RNDIS | ConnectionType.RNDIS_ETHERNET, ProductFamily.PBB, RadioStorage.NvmOnly | RadioStorage.NvmAndFile | RadioStorage.File | RadioStorage.Single_Instance, RadioOperation.RADIO_OPERATION_ALL)]
    class PBBHttpCommPipeCreator : ICommunicationPipeCreator
    {
        private readonly string https_Prefix = "https://";
        private readonly string https_ReletiveUrl = "pbbrm/v2/";
        public CommunicationPipe.ICommunicationPipe Create(DeviceInfo deviceInfo)
        {
            var location = deviceInfo.ConnectionInfo.UniqueAddress;    
            return new CommunicationPipe.HttpCommPipe(https_Prefix+location+":8443/"+https_ReletiveUrl, 10800000);
        }
    }
}
