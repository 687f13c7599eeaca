using Pritatro.Common;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.CommonUtil;
using System.Xml.XPath;
using Pritatro.Common.Communication.TetraMessage;
using Pritatro.Common.CustomException;
using Pritatro.Common.Communication.TetraUtility;
using Pritatro.Common.Communication.SequenceManager;
using Pritatro.Common.Communication.DeviceDiscovery;

namespace Pritatro.Common.Communication.CommunicationManager
{
    /// <summary>
    /// Builds a 9600-baud Tetra virtual COM pipe from the device's port location and USB hub
    /// position.
    /// </summary>
    class VirutalCommPipeCreators : ICommunicationPipeCreator
    {
        public ICommunicationPipe Create(DeviceInfo deviceInfo)
        {
            bool needCheckUSBAck = false;
            // The cast is not checked; a device info that is not a TetraDeviceInfo makes the next
            // line throw.
            TetraDeviceInfo devInfo = deviceInfo as TetraDeviceInfo;
            if (TetraUtil.NeedCheckUSBAck)
            {
                needCheckUSBAck = true;
            }

            return new TetraCommPipe(devInfo.ConnectionInfo.Location, TetraCommConstants.BAUDRATE_9600, devInfo.Location, devInfo.UsbHubInstance, devInfo.UsbHubPortNumber, needCheckUSBAck);
        }
    }
}
