/*
 * Builds sequence managers for PMR radios, with one creator class per combination of connection
 * type, storage kind and radio operation declared in its Initializer attribute. The two IP
 * creators share a pattern: they wrap the communication pipe in an RCMP message executor, hand
 * that one executor to a new IOController and CommonIshHandler, and pass all three to a sequence
 * manager. The SessionParameter's ArchiveSession flag decides which manager type is returned. The
 * WiFi/RNDIS creator either delegates a PCR500 device to PcrHttpSequenceManagerCreator or builds
 * an XCMP executor plus an FxpCommunication channel for other devices.
 */
using fxpcommunication;

using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationManager.Creators.SequenceManager.PCR;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.IshHandler;
using Pritatro.Common.Communication.SequenceManager;
using Pritatro.Common.Parameters;

namespace Pritatro.Common.Communication.CommunicationManager
{
    /// <summary>
    /// sequence manager factory for PCR RPFile
    /// </summary>
    [Initializer(ConnectionType.Ip, ProductFamily.PMR, RadioStorage.File | RadioStorage.NvmAndFile, RadioOperation.RADIO_OPERATION_ALL & ~(RadioOperation.Prefetch | RadioOperation.StructureReadOperation | RadioOperation.StageOperation))]
    internal class PCRRPFileSequenceManagerCreator : ISequenceManagerCreator
    {
        #region ISequenceManagerCreator Members

        /// <summary>
        /// Chooses between the plain file manager and the archive variant, and gives both the same
        /// executor, packet size and handlers.
        /// </summary>
        public ISequenceManager Create(ICommunicationPipe communicationPipe, DeviceInfo deviceInfo, SessionParameter sessionParameter,
            RadioOperation operation)
        {
            // The executor is not disposed here; the returned sequence
            // manager keeps it alive for the session.
            PCRRPRcmpMessageExecutor messageExecutor = new PCRRPRcmpMessageExecutor(communicationPipe, 10000);
            {
                // Create an encrypted IOController and/or CommonHandler objects to be used by the SequenceManager.
                int defaultPacketSize = 1000;
                // The IOController and the ISH handler send through the same message executor that
                // the sequence manager receives, so all traffic for the session goes through one
                // executor over one pipe.
                var radioCommand = new IOController(messageExecutor, defaultPacketSize, true);
                var ishCommand = new CommonIshHandler(messageExecutor, defaultPacketSize);
                // A null sessionParameter counts as a non-archive session. For example,
                // Create(pipe, info, null, op) returns a PCRRPFileSequenceManager and never reads
                // ArchiveSession.
                if (sessionParameter == null || !sessionParameter.ArchiveSession)
                {
                    return new PCRRPFileSequenceManager(messageExecutor, defaultPacketSize, radioCommand, ishCommand);
                }
                else
                {
                    // Reached only when sessionParameter is non-null and ArchiveSession is true.
                    return new PCRRMRPFileSequenceManager(messageExecutor, defaultPacketSize, radioCommand, ishCommand);
                }
            }
        }

        #endregion ISequenceManagerCreator Members
    }

    /// <summary>
    /// sequence manager factory for PCR RP
    /// </summary>
    [Initializer(ConnectionType.Ip, ProductFamily.PMR, RadioStorage.NvmOnly | RadioStorage.Single_Instance, RadioOperation.RADIO_OPERATION_ALL & ~RadioOperation.StageOperation)]
    internal class PCRRPSequenceManagerCreator : ISequenceManagerCreator
    {
        #region ISequenceManagerCreator Members

        /// <summary>
        /// Same construction as the file creator, but it returns the NVM-only managers:
        /// PCRRPSequenceManager normally and PCRRPFullCPSequenceManager for archive sessions.
        /// </summary>
        public ISequenceManager Create(ICommunicationPipe communicationPipe, DeviceInfo deviceInfo, SessionParameter sessionParameter,
            RadioOperation operation)
        {
            // As in the file creator, this executor is not disposed here; the returned sequence
            // manager keeps it alive for the session.
            PCRRPRcmpMessageExecutor messageExecutor = new PCRRPRcmpMessageExecutor(communicationPipe, 10000);

            // Create an encrpted IOController and CommonHandler objects to be used by the PCRRPSequenceManager.
            int defaultPacketSize = 1000;
            var radioCommand = new IOController(messageExecutor, defaultPacketSize, true);
            var ishCommand = new CommonIshHandler(messageExecutor, defaultPacketSize);
            // As in the file creator, a null sessionParameter leads to the non-archive manager.
            if (sessionParameter == null || !sessionParameter.ArchiveSession)
            {
                return new PCRRPSequenceManager(messageExecutor, defaultPacketSize, radioCommand, ishCommand);
            }
            else
            {
                return new PCRRPFullCPSequenceManager(messageExecutor, defaultPacketSize, radioCommand, ishCommand);
            }
        }

        #endregion ISequenceManagerCreator Members
    }

    /// <summary>
    /// sequence manager factory for PCR WiFi
    /// </summary>
    [Initializer(ConnectionType.WIFI | ConnectionType.RNDIS_ETHERNET, ProductFamily.PMR, RadioStorage.NvmOnly | RadioStorage.NvmAndFile | RadioStorage.File | RadioStorage.Single_Instance, RadioOperation.RADIO_OPERATION_ALL)]
    internal class PcrWiFiSequenceManagerCreator : ISequenceManagerCreator
    {
        #region ISequenceManagerCreator Members

        /// <summary>
        /// Handles every RadioOperation over WiFi or RNDIS Ethernet and branches on the device
        /// family instead of on the session parameters.
        /// </summary>
        public ISequenceManager Create(ICommunicationPipe communicationPipe, DeviceInfo deviceInfo, SessionParameter sessionParameter,
            RadioOperation operation)
        {
            ISequenceManager sequenceManager = null;
            // deviceInfo is dereferenced here, so it must not be null.
            if (deviceInfo.Family == ProductFamily.PCR500)
            {
                // PCR500 devices get the HTTP-based manager, and none of the XCMP or FXP objects
                // below are created for them.
                sequenceManager = new PcrHttpSequenceManagerCreator().Create(communicationPipe, deviceInfo, sessionParameter, operation);
            }
            else
            {
                // The FXP channel is built from the device's reported software version and shares
                // the same communication pipe as the XCMP executor.
                FxpCommunication fxp = new FxpCommunication(deviceInfo.SoftwareVersion, communicationPipe, 5000, 10);

                PCRWiFiXcmpMessageExecutor wifiXcmpMessageExecutor = new PCRWiFiXcmpMessageExecutor(communicationPipe, 60000);

                // The IOController takes its packet size from the global PCRWiFiMaxPacketSize
                // setting. The ISH handler and the sequence manager use the fixed value 1000
                // instead.
                IOController ioController = new IOController(wifiXcmpMessageExecutor, GeneralConfigs.Instance.PCRWiFiMaxPacketSize, true);
                CommonIshHandler ishHandler = new CommonIshHandler(wifiXcmpMessageExecutor, 1000);

                sequenceManager = new PCRWiFiSequenceManager(wifiXcmpMessageExecutor, 1000, fxp, ioController, ishHandler);
            }
            return sequenceManager;
        }

        #endregion ISequenceManagerCreator Members
    }
}
