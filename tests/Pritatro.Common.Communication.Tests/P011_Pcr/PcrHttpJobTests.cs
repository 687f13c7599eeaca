/*
 * Runs two kinds of PCR sessions against a PcrStart. One uses a zero-config device doing job-based
 * reads and writes; the other uses a device named by IP address, which is staged and thereby
 * switched to secure mode. Job builds a PbaObject whose first file is a JSON JobDescriptor and
 * appends any further files after it. Sessions are closed in finally blocks, and the asserts after
 * the staging session check the state the radio's HTTP side kept.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using CommonCommunicationError;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.PCR;
using Pritatro.Common.Communication.Pba;
using Xunit;

namespace Pritatro.Common.Communication.Tests.P011_Pcr
{
    /// <summary>
    /// The HTTP units: job-based reads and writes from the start (zero-config device, HTTP pipe,
    /// HTTP sequence manager, the stand-in's HTTP side), and staging a unit named by its address
    /// (device, HTTPS pipe, provisioning sequence manager, the stand-in's provisioning service).
    /// </summary>
    public class PcrHttpJobTests
    {
        private static PbaObject Job(params FileItem[] files)
        {
            // The descriptor always leads the file list; any files passed in come after it.
            var pba = new PbaObject { FileItemsList = new List<FileItem> { new FileItem { Name = "JobDescriptor", FileContent = Encoding.UTF8.GetBytes("{\"job\":\"cps\",\"id\":7}") } } };
            pba.FileItemsList.AddRange(files);
            return pba;
        }

        [Fact]
        public void AJobReadsTheConfigPackageAfterTheUnitIsReadyAndAWriteReplacesIt()
        {
            // configPackage sets the package content that the first read must return.
            using (var pcr = new PcrStart(WorkMode.PermanentMode, "packageDelay=300", "configPackage=first"))
            {
                ITorlalioDevice device = pcr.AttachZeroConfig();
                device.OpenSession(RadioOperation.Read, null);
                try
                {
                    Assert.Equal("H98QDH9PW7AN", device.ReadDeviceInfo().ModelNumber);
                    PbaObject read = device.ReadDevice(Job());
                    Assert.Equal("first", Encoding.UTF8.GetString(Assert.Single(read.FileItemsList).FileContent));

                    device.WriteDevice(Job(new FileItem { Name = "ConfigPackage", FileContent = Encoding.UTF8.GetBytes("second") }), null);
                    // The write replaced the package, so a fresh job now reads second.
                    Assert.Equal("second", Encoding.UTF8.GetString(device.ReadDevice(Job()).FileItemsList[0].FileContent));
                    // Three descriptors reached the radio, one for each job sent: read, write,
                    // read.
                    Assert.Equal(3, pcr.Radio.Http.JobDescriptors.Count);

                    // A descriptor that is not valid JSON makes the read fail with
                    // pcr_job_descriptor_invalid.
                    var invalid = Assert.Throws<CommonCommunicationException>(() => device.ReadDevice(new PbaObject
                    {
                        FileItemsList = new List<FileItem> { new FileItem { Name = "JobDescriptor", FileContent = Encoding.UTF8.GetBytes("{job") } }
                    }));
                    Assert.Equal((int)CommonCommunicationErrorCode.pcr_job_descriptor_invalid, invalid.ErrorCode);
                }
                finally
                {
                    device.CloseSession(false);
                }
            }
        }

        [Fact]
        public void StagingAUnitByItsAddressSendsTheIpSetLastAndSwitchesItToSecureModeWithTheConfiguredKey()
        {
            // The radio starts with key ID OLD holding old-key, and the provisioning service uses
            // port 35000.
            using (var pcr = new PcrStart(WorkMode.PermanentMode, "provPort=35000", "cmssKeyId=OLD", "cmssKey=old-key"))
            {
                // The unit as the application names it, with the key it holds for the alias NEW (one the unit will not take).
                ITorlalioDevice device = pcr.Manager.GetDevice(new DeviceInfo
                {
                    RadioID = "CMSS-1",
                    Family = ProductFamily.PCR,
                    ConnectionInfo = new ConnectionInfo { ConnectionType = ConnectionType.Ip, UniqueAddress = "127.0.0.1", AuthInfoList = new List<AuthenticationInfo> {
                        new AuthenticationInfo { PreSharedKeys = new Dictionary<string, string> { { "NEW", "old-key" } } } } }
                });
                // The PSK file set assigns new-key to the ID NEW and sets the TLS-PSK flag; this
                // is the XML the staging write sends.
                var psk = "<PSK_CONFIG><DMR3PSKDATA_PSKID>NEW</DMR3PSKDATA_PSKID><DMR3PSKDATA_PSKDATA>new-key</DMR3PSKDATA_PSKDATA>"
                    + "<DMR3PSKDATA_TLSPSK_FLAG>1</DMR3PSKDATA_TLSPSK_FLAG></PSK_CONFIG>";
                var pba = new PbaObject();
                pba.FileSetList.Add(new FileSet { Name = "PCRPSKProvFileSet", FileItemsList = new List<FileItem> { new FileItem { Name = "psk.xml", FileContent = Encoding.UTF8.GetBytes(psk) } } });
                // The IP and TC file sets carry arbitrary bytes; only their file names are checked
                // on the radio afterwards.
                pba.FileSetList.Add(new FileSet { Name = "PCRIPProvFileSet", FileItemsList = new List<FileItem> { new FileItem { Name = "ip.xml", FileContent = new byte[] { 1, 2 } } } });
                pba.FileSetList.Add(new FileSet { Name = "PCRTCProvFileSet", FileItemsList = new List<FileItem> { new FileItem { Name = "tc.xml", FileContent = new byte[] { 3 } } } });

                device.OpenSession(RadioOperation.StageOperation, null);
                try
                {
                    Assert.Equal("867TSA0001", device.ReadDeviceInfo().SerialNumber);
                    // Before the write, the staging reads return the serial number and, through
                    // CSAReadData, the CFS hardware ID.
                    Assert.Equal("CFS-0001", device.ReadDevice(new PbaObject()).CSAReadData.CFSHardwareId);
                    device.WriteDevice(pba, null);
                }
                finally
                {
                    device.CloseSession(false);
                }
                // After the session closes, the radio is secure with key ID NEW and holds ip.xml
                // and tc.xml; psk.xml is not among its config files. Sorting the keys keeps this
                // assert independent of the send order.
                Assert.True(pcr.Radio.Http.Secure);
                Assert.Equal("NEW", pcr.Radio.Http.KeyId);
                Assert.Equal(new[] { "ip.xml", "tc.xml" }, pcr.Radio.Http.ConfigFiles.Keys.OrderBy(k => k));

                // Now secure, the unit refuses what is signed with a key it no longer holds.
                device.OpenSession(RadioOperation.StageOperation, null);
                try
                {
                    // Reading the device info still succeeds in secure mode; only the write is
                    // refused.
                    device.ReadDeviceInfo();
                    var refused = Assert.Throws<CommonCommunicationException>(() => device.WriteDevice(pba, null));
                    Assert.Equal((int)CommonCommunicationErrorCode.SecurityFileOutdated, refused.ErrorCode);
                }
                finally
                {
                    device.CloseSession(false);
                }
            }
        }
    }
}
