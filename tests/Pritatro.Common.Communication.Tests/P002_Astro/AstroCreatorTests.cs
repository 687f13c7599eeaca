/*
 * Checks which sequence manager the application's factory picks for Astro and AMP devices, by
 * family, connection type, storage and operation. Factory builds a full CommunicationStart only to
 * take its ISequenceManagerFactory, and Device fills in just the fields the choice is tested on. A
 * RadioLink provides the pipe, so the file manager built at the end can write a codeplug and read
 * it back over it.
 */
using System;
using System.Linq;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationManager;
using Pritatro.Common.Communication.Pba;
using Pritatro.Common.Communication.Tests.P006_Manager;
using Pritatro.Common.Communication.Tests.P010_IshHandler;
using Pritatro.Common.Parameters;
using Xunit;

namespace Pritatro.Common.Communication.Tests.P002_Astro
{
    public class AstroCreatorTests
    {
        /// <summary>
        /// The start's sequence manager factory, which holds the Astro and AMP creators with every
        /// other family's.
        /// </summary>
        private static ISequenceManagerFactory Factory()
        {
            // The factory taken here is used after the start that built it has been disposed.
            using (var start = CommunicationStart.Build(new ApplicationModule()))
            {
                return start.GetInstance<ISequenceManagerFactory>();
            }
        }

        private static DeviceInfo Device(ProductFamily family, ConnectionType connection, RadioStorage storage)
        {
            // AMP gets AmpDeviceInfo; every other family gets AstroDeviceInfo.
            DeviceInfo info = family == ProductFamily.Amp ? new AmpDeviceInfo() : new AstroDeviceInfo();
            info.Family = family;
            info.RadioStorage = storage;
            info.ConnectionInfo = new ConnectionInfo { ConnectionType = connection };
            return info;
        }

        [Fact]
        public void EachAstroAndAmpJobGetsOneManagerAndTheFileManagerWorksThroughThePipe()
        {
            using (var link = new RadioLink(1400, "codeplugVersion=R02.00.00"))
            {
                ISequenceManagerFactory factory = Factory();
                // Returns only the manager's type; each call builds a new manager over the same
                // pipe.
                Func<ProductFamily, ConnectionType, RadioStorage, RadioOperation, Type> managerFor = (family, connection, storage, operation) =>
                    factory.CreateSequenceManager(Device(family, connection, storage), operation, link.Pipe, new SessionParameter(0, false)).GetType();

                // ASTRO over RNDIS with NvmOnly gives the CPS manager; OTAP switches to the OTAP
                // managers; File storage over OTAP or WIFI gives the file managers.
                Assert.Equal(typeof(AstroCpsSequenceManager), managerFor(ProductFamily.ASTRO, ConnectionType.RNDIS, RadioStorage.NvmOnly, RadioOperation.Read));
                Assert.Equal(typeof(AstroOtapCpsSequenceManager), managerFor(ProductFamily.ASTRO, ConnectionType.OTAP, RadioStorage.Single_Instance, RadioOperation.Write));
                Assert.Equal(typeof(AstroOtapFileSeqManager), managerFor(ProductFamily.ASTRO, ConnectionType.OTAP, RadioStorage.File, RadioOperation.Read));
                Assert.Equal(typeof(AstroWifiFileSeqManager), managerFor(ProductFamily.ASTRO, ConnectionType.WIFI, RadioStorage.File, RadioOperation.Write));
                // UpdateDevice gives AstroFileFlashSequenceManager in every case listed here,
                // whatever the connection or storage, and for AMP as well.
                Assert.Equal(typeof(AstroFileFlashSequenceManager), managerFor(ProductFamily.ASTRO, ConnectionType.USB, RadioStorage.File, RadioOperation.UpdateDevice));
                Assert.Equal(typeof(AstroFileFlashSequenceManager), managerFor(ProductFamily.ASTRO, ConnectionType.WIFI, RadioStorage.NvmOnly, RadioOperation.UpdateDevice));
                // For AMP over RNDIS with NvmOnly the operation decides: Prefetch gives the BP
                // manager, Write the multi-codeplug manager.
                Assert.Equal(typeof(AmpBpSequenceManager), managerFor(ProductFamily.Amp, ConnectionType.RNDIS, RadioStorage.NvmOnly, RadioOperation.Prefetch));
                Assert.Equal(typeof(AstroMultiCodeplugSequenceManager), managerFor(ProductFamily.Amp, ConnectionType.RNDIS, RadioStorage.NvmOnly, RadioOperation.Write));
                Assert.Equal(typeof(AstroFileFlashSequenceManager), managerFor(ProductFamily.Amp, ConnectionType.USB, RadioStorage.NvmOnly, RadioOperation.UpdateDevice));

                // The cast fails unless ASTRO over RNDIS with File storage yields an
                // AstroFileSeqManager or a subclass of it.
                var manager = (AstroFileSeqManager)factory.CreateSequenceManager(Device(ProductFamily.ASTRO, ConnectionType.RNDIS, RadioStorage.File),
                    RadioOperation.Write, link.Pipe, new SessionParameter(0, false));
                // No device session is opened: the manager works over link.Pipe directly, and the
                // 0x33 written must come back as the first byte of the first item.
                manager.WriteDevice(AstroCodeplugTests.Codeplug("R02.00.00", 0x33), 1, null, false);
                Assert.Equal(0x33, manager.ReadDevice(null, 2).GetCodeplugInIshItemCollection().First().Value.Data[0]);
            }
        }
    }
}
