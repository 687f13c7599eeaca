/*
 * Runs a PCR radio over Wi-Fi end to end. Each test builds a PcrStart whose StandInRadio listens
 * on the FxP port, attaches the radio through a Wi-Fi LDT profile, and runs each job inside a
 * session that a helper opens and always closes. Results are checked in two places: through what
 * the device returns (PbaObject, IshItemCollection, exceptions) and through what the StandInRadio
 * recorded, such as the last XCMP delta or the enabled features. Every test disposes its PcrStart,
 * which stops the manager, disposes the container and stops the radio.
 */
using System.Collections.Generic;
using System.Linq;
using CommonCommunicationError;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.DeviceDiscovery;
using Pritatro.Common.Communication.CommunicationManager;
using Pritatro.Common.Communication.Pba;
using Pritatro.Common.Communication.SequenceManager;
using Xunit;

namespace Pritatro.Common.Communication.Tests.P011_Pcr
{
    /// <summary>
    /// The Wi-Fi and OTAP jobs of a PCR radio from the start: the radio attached by the profile
    /// DNS-SD discovery reports for it, its Wi-Fi device and sessions, the Wi-Fi sequence manager
    /// with the OTAP differential helper, XCMP in UDP datagrams on the radio's FxP port, and the
    /// radio stand-in, which makes and takes the codeplug component files.
    /// </summary>
    public class PcrWiFiJobTests
    {
        /// <summary>
        /// A portable radio, which does not answer the kernel version query.
        /// </summary>
        private static PcrStart WiFi(params string[] settings)
        {
            // Every Wi-Fi test runs in permanent mode with the radio's FxP listener on
            // Constants.RadioFxpPort. A test's own settings, such as lowBattery=1, are appended
            // after that entry.
            return new PcrStart(WorkMode.PermanentMode, new[] { "fxpPort=" + Constants.RadioFxpPort }.Concat(settings).ToArray());
        }

        /// <summary>
        /// The radio as DNS-SD discovery reports a PCR radio on Wi-Fi (PCR_WIFI_PID).
        /// </summary>
        private static ITorlalioDevice Attach(PcrStart pcr)
        {
            // Builds the profile a Wi-Fi PCR radio is reported with. DeviceInstanceID and IMEI
            // both join the Wi-Fi PID and the serial number with an underscore.
            var profile = new LDTRadioProfile
            {
                PID = DNSSDDetector.PCR_WIFI_PID,
                RadioType = RadioType.BLUETOOTH,
                ProductFamily = ProductFamily.MOTOTRBO_ION,
                ConnectMode = LDTConnectMode.WIFI,
                RadioSerialNumber = "867TSA0001",
                IPAddress = "127.0.0.1",
                PortName = "8002",
                DeviceInstanceID = DNSSDDetector.PCR_WIFI_PID + "_867TSA0001",
                IMEI = DNSSDDetector.PCR_WIFI_PID + "_867TSA0001"
            };
            pcr.Manager.AttachDevice(profile);
            // The device is looked up by the profile's own RadioIdString rather than by a literal,
            // so the key follows whatever the profile fields produce.
            return pcr.Manager.GetDevice(profile.RadioIdString);
        }

        /// <summary>
        /// Opens a session for the operation, runs the job and returns its result. CloseSession
        /// sits in finally, so the session is closed even when the job or an assertion inside it
        /// throws. Jobs with nothing to return, like the feature unlock, return 0.
        /// </summary>
        private static T InSession<T>(ITorlalioDevice device, RadioOperation operation, System.Func<T> job)
        {
            device.OpenSession(operation, null);
            try
            {
                return job();
            }
            finally
            {
                device.CloseSession(false);
            }
        }

        private static PbaObject Pba(IshItemCollection codeplug)
        {
            // A Wi-Fi write also sends the update data's images, here none.
            var pba = new PbaObject { UpdateData = new UpdateDeviceData() };
            // The codeplug goes into a PbaObject whose UpdateData has no memory images, so a write
            // sends only codeplug items.
            pba.SetCodeplug(codeplug);
            return pba;
        }

        [Fact]
        public void TheCodeplugIsReadOverWiFiFromTheRadiosComponentFiles()
        {
            using (var pcr = WiFi())
            {
                ITorlalioDevice device = Attach(pcr);
                PbaObject read = InSession(device, RadioOperation.Read, () =>
                {
                    // The sequence-manager check runs inside the session, after OpenSession. It
                    // goes through the concrete TorlalioDevice.
                    Assert.IsType<PCRWiFiSequenceManager>(((TorlalioDevice)device).SequenceManager);
                    return device.ReadDevice(new PbaObject());
                });

                IshItemCollection codeplug = read.GetCodeplugInIshItemCollection();
                // The expected values are the component-file contents the StandInRadio serves by
                // default. The second item is only checked for length (0x50 = 80 bytes), and the
                // fourth only for being present.
                Assert.Equal(new byte[] { 0, 0, 0, 1 }, codeplug[new IshHeader(0x80, 0x0001, 0)].Data);
                Assert.Equal(0x50, codeplug[new IshHeader(0x81, 0x1010, 0)].Data.Length);
                Assert.Equal(new byte[] { 0x12, 0x34 }, codeplug[new IshHeader(0x82, 0x2001, 0)].Data);
                Assert.Contains(new IshHeader(0x87, 0x1130, 0), codeplug.Headers);
                Assert.Equal("R02.00.00", read.CodeplugData.CPVersion);
                Assert.Equal(3, read.CodeplugData.TypeCounters.Count);
            }
        }
        [Fact]
        public void ACodeplugWrittenOverWiFiIsReadBackChanged()
        {
            using (var pcr = WiFi())
            {
                ITorlalioDevice device = Attach(pcr);
                var codeplug = new IshItemCollection();
                codeplug.AddItem(0x80, 0x0001, 0, 4, new byte[] { 0, 0, 0, 2 });
                // A 300-byte item whose value wraps through the byte cast. Item i holds i mod 256,
                // so byte 256 is 0 and byte 299 is 43.
                codeplug.AddItem(0x80, 0x0010, 1, 300, Enumerable.Range(0, 300).Select(i => (byte)i).ToArray());
                InSession(device, RadioOperation.Write, () => device.WriteDevice(Pba(codeplug), null));

                IshItemCollection read = InSession(device, RadioOperation.Read, () => device.ReadDevice(new PbaObject())).GetCodeplugInIshItemCollection();
                Assert.Equal(new byte[] { 0, 0, 0, 2 }, read[new IshHeader(0x80, 0x0001, 0)].Data);
                Assert.Equal(codeplug[new IshHeader(0x80, 0x0010, 1)].Data, read[new IshHeader(0x80, 0x0010, 1)].Data);
                // An item the write did not include is still read back, so writing these two items
                // left the rest of the radio's codeplug in place.
                Assert.Contains(new IshHeader(0x81, 0x1010, 0), read.Headers);
            }
        }

        [Fact]
        public void AnOtapWriteSendsOnlyTheChangedItemsAndAReadAfterItRereadsOnlyTheirTypes()
        {
            using (var pcr = WiFi())
            {
                ITorlalioDevice device = Attach(pcr);
                PbaObject reference = InSession(device, RadioOperation.Read, () => device.ReadDevice(new PbaObject()));

                IshItemCollection changed = reference.GetCodeplugInIshItemCollection();
                // Adds one item with two bytes to the collection taken from the reference read.
                changed.AddItem(0x80, 0x0010, 1, 2, new byte[] { 5, 6 });
                InSession(device, RadioOperation.Write, () => device.WriteDevice(Pba(changed), null));
                // The OTAP delta the radio received lists only the changed item. Its header (0x80,
                // 0x0010, 1) appears as hex fields joined by colons.
                Assert.Equal(new[] { "80:0010:0001" }, pcr.Radio.Xcmp.LastDelta);

                // A type the radio did not change is taken from the reference read, not read again.
                reference.GetCodeplugInIshItemCollection()[new IshHeader(0x81, 0x1010, 0)].Data[0] = 0xAA;
                // Passing the reference PbaObject lets the read reuse its types. The 0xAA planted
                // in type 0x81 comes back, while the changed type 0x80 is read again and returns
                // 5, 6.
                IshItemCollection read = InSession(device, RadioOperation.Read, () => device.ReadDevice(reference)).GetCodeplugInIshItemCollection();
                Assert.Equal(new byte[] { 5, 6 }, read[new IshHeader(0x80, 0x0010, 1)].Data);
                Assert.Equal(0xAA, read[new IshHeader(0x81, 0x1010, 0)].Data[0]);
            }
        }

        [Fact]
        public void AFeatureIsUnlockedThroughTheFeatureExchange()
        {
            // The featureHashInput setting gives the radio the same XML that EnableFeature sends
            // below.
            using (var pcr = WiFi("featureHashInput=<features>radio</features>"))
            {
                ITorlalioDevice device = Attach(pcr);
                InSession(device, RadioOperation.Write, () =>
                {
                    device.EnableFeature("R02.01.00", "867TSA0001", "<features>radio</features>", new List<byte[]> { new byte[] { 0x01, 0x2C } });
                    return 0;
                });
                // The radio records each enabled feature as hex text, so the bytes 0x01, 0x2C
                // appear as "012C".
                Assert.Equal(new[] { "012C" }, pcr.Radio.Fxp.Enabled);
            }
        }

        [Fact]
        public void AWriteSessionIsRefusedOnLowBattery()
        {
            using (var pcr = WiFi("lowBattery=1"))
            {
                ITorlalioDevice device = Attach(pcr);
                // The refusal comes from OpenSession itself, before any job runs.
                var refused = Assert.Throws<CommonCommunicationException>(() => device.OpenSession(RadioOperation.Write, null));
                // ErrorCode is an int, so the enum member is cast before comparing.
                Assert.Equal((int)CommonCommunicationErrorCode.LowBatteryError, refused.ErrorCode);
            }
        }
    }
}
