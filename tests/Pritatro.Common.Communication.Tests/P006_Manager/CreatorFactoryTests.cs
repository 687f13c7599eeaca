/*
 * Three stub creators declare overlapping Initializer attributes. The tests check that the pipe
 * factory and the sequence manager factory each pick the single creator whose family, connection
 * type and operation all match. They also check that no match and more than one match give
 * distinct error codes.
 */
using CommonCommunicationError;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationManager;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Parameters;
using Xunit;

namespace Pritatro.Common.Communication.Tests.P006_Manager
{
    public class CreatorFactoryTests
    {
        /// <summary>
        /// The flags are combined with "|", so this creator covers ASTRO over USB or RNDIS, reading
        /// or writing, for either storage.
        /// </summary>
        [Initializer(ConnectionType.USB | ConnectionType.RNDIS, ProductFamily.ASTRO, RadioStorage.NvmOnly | RadioStorage.File, RadioOperation.Read | RadioOperation.Write)]
        private class AstroWireCreator : ICommunicationPipeCreator, ISequenceManagerCreator
        {
            public ICommunicationPipe Create(DeviceInfo deviceInfo) { return null; }
            public ISequenceManager Create(ICommunicationPipe pipe, DeviceInfo deviceInfo, SessionParameter sessionParameter, RadioOperation operation) { return null; }
        }

        /// <summary>
        /// This creator covers both PCR and PCR500 with every operation, so it also matches Deploy.
        /// </summary>
        [Initializer(ConnectionType.Ip, ProductFamily.PCR | ProductFamily.PCR500, RadioStorage.NvmOnly, RadioOperation.RADIO_OPERATION_ALL)]
        private class PcrIpCreator : ICommunicationPipeCreator, ISequenceManagerCreator
        {
            public ICommunicationPipe Create(DeviceInfo deviceInfo) { return null; }
            public ISequenceManager Create(ICommunicationPipe pipe, DeviceInfo deviceInfo, SessionParameter sessionParameter, RadioOperation operation) { return null; }
        }

        /// <summary>
        /// Overlaps PcrIpCreator for PCR deploys over IP.
        /// </summary>
        [Initializer(ConnectionType.Ip | ConnectionType.WIFI, ProductFamily.PCR, RadioStorage.NvmOnly, RadioOperation.Deploy)]
        private class PcrDeployCreator : ICommunicationPipeCreator, ISequenceManagerCreator
        {
            public ICommunicationPipe Create(DeviceInfo deviceInfo) { return null; }
            public ISequenceManager Create(ICommunicationPipe pipe, DeviceInfo deviceInfo, SessionParameter sessionParameter, RadioOperation operation) { return null; }
        }

        /// <summary>
        /// Only the family and the connection type are set, because these are what the attributes
        /// are matched against.
        /// </summary>
        private static DeviceInfo Device(ProductFamily family, ConnectionType connection)
        {
            return new DeviceInfo { Family = family, ConnectionInfo = new ConnectionInfo { ConnectionType = connection } };
        }

        [Fact]
        public void PipeFactoryPicksTheOneCreatorWhoseAttributeFitsAndReportsNoneOrSeveral()
        {
            var wire = new AstroWireCreator();
            var ip = new PcrIpCreator();
            var factory = new CommunicationPipeFactory(new ICommunicationPipeCreator[] { wire, ip, new PcrDeployCreator() });

            Assert.Same(wire, factory.FindCommunicationPipeCreator(Device(ProductFamily.ASTRO, ConnectionType.RNDIS), RadioOperation.Read));
            // PcrDeployCreator lists only PCR, so for PCR500 this creator is the one that matches.
            Assert.Same(ip, factory.FindCommunicationPipeCreator(Device(ProductFamily.PCR500, ConnectionType.Ip), RadioOperation.Deploy));

            // ASTRO over IP fits no creator, because the ASTRO creator allows only USB and RNDIS.
            var none = Assert.Throws<CommonCommunicationException>(() =>
                factory.CreateCommunicationPipe(Device(ProductFamily.ASTRO, ConnectionType.Ip), RadioOperation.Read));
            Assert.Equal((int)CommonCommunicationErrorCode.ERR_COMMON_COMMUNICATION_FACTORY_NO_PIPE_FOUND_DUE_TO_TUPLE_ERROR, none.ErrorCode);

            // PCR over IP with Deploy fits both PcrIpCreator, with every operation, and
            // PcrDeployCreator, so the pipe factory reports several creators.
            var several = Assert.Throws<CommonCommunicationException>(() =>
                factory.CreateCommunicationPipe(Device(ProductFamily.PCR, ConnectionType.Ip), RadioOperation.Deploy));
            Assert.Equal((int)CommonCommunicationErrorCode.ERR_COMMON_COMMUNICATION_FACTORY_NO_PIPE_FOUND_DUE_TO_MULTI_PIPES, several.ErrorCode);
        }

        [Fact]
        public void SequenceManagerFactoryReportsAMissingOrDuplicateManager()
        {
            // The same three classes also act as sequence manager creators, with the same
            // attributes.
            var factory = new SequenceManagerFactory(new ISequenceManagerCreator[] { new AstroWireCreator(), new PcrIpCreator(), new PcrDeployCreator() });

            // The ASTRO creator allows only Read and Write, so a Deploy finds no sequence manager.
            var none = Assert.Throws<CommonCommunicationException>(() =>
                factory.CreateSequenceManager(Device(ProductFamily.ASTRO, ConnectionType.USB), RadioOperation.Deploy, null, null));
            Assert.Equal((int)CommonCommunicationErrorCode.SequenceManagerNotFound, none.ErrorCode);

            // The same overlap as for pipes gives a duplicate sequence manager. The null pipe and
            // null session parameter are never used, because the creation fails.
            var several = Assert.Throws<CommonCommunicationException>(() =>
                factory.CreateSequenceManager(Device(ProductFamily.PCR, ConnectionType.Ip), RadioOperation.Deploy, null, null));
            Assert.Equal((int)CommonCommunicationErrorCode.DuplicateSequenceManager, several.ErrorCode);
        }
    }
}
