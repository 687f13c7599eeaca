/*
 * Builds a TetraCommPipe for USB and virtual COM devices of the families named in its Initializer
 * attribute. The port location, physical location and USB hub instance and port number come from a
 * TetraDeviceInfo, and the baud rate is set to 9600.
 */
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
    [Initializer(ConnectionType.USB | ConnectionType.VirtualCOM, ProductFamily.TETRA | ProductFamily.NGCH | ProductFamily.XTL5000 | ProductFamily.XTL2500PP25 | ProductFamily.ELITE_STAR | ProductFamily.FRODO | ProductFamily.DM1000 | ProductFamily.DM4000 | ProductFamily.GEMSTONE_BMP_GSM | ProductFamily.MXU1000 | ProductFamily.MXU4000 | ProductFamily.MASS_STORAGE, RadioStorage.NvmOnly | RadioStorage.NvmAndFile | RadioStorage.File | RadioStorage.Single_Instance, RadioOperation.RADIO_OPERATION_ALL)]
    class VirutalCommPipeCreators : ICommunicationPipeCreator
    {
        public ICommunicationPipe Create(DeviceInfo deviceInfo)
        {
            bool needCheckUSBAck = false;
            // deviceInfo must be a TetraDeviceInfo. Any other type leaves devInfo null, and the
            // property access below then throws NullReferenceException.
            TetraDeviceInfo devInfo = deviceInfo as TetraDeviceInfo;
            // Whether the pipe checks USB acknowledgements follows the TetraUtil.NeedCheckUSBAck
            // setting, read on each Create call.
            if (TetraUtil.NeedCheckUSBAck)
            {
                needCheckUSBAck = true;
            }

            return new TetraCommPipe(devInfo.ConnectionInfo.Location, TetraCommConstants.BAUDRATE_9600, devInfo.Location, devInfo.UsbHubInstance, devInfo.UsbHubPortNumber, needCheckUSBAck);
        }
    }
}
