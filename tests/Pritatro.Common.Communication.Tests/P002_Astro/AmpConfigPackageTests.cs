using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using Pritatro.Common.Communication.AmpConfigPackage;
using Pritatro.Common.Communication.AmpRequest;
using Pritatro.Common.Communication.CommonFile;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.Utils;
using RadioStandIn;
using Xunit;

namespace Pritatro.Common.Communication.Tests.P002_Astro
{
    public class AmpConfigPackageTests
    {
        [Fact]
        public void AConfigurationPackageIsBuiltAndPostedAgainWhenTheRadioIsBusy()
        {
            using (var radio = new StandInRadio(StandInSettings.Parse(new[] { "ampBusy=1" })))
            {
                radio.Start();
                var pipe = new AmpHttpCommPipe(IPAddress.Loopback, radio.Amp.Port);
                pipe.OpenPort(5000);
                var executor = new AmpHttpMessageExecutor(pipe, radio.Amp.Port.ToString(), "127.0.0.1");
                byte[] package = new PackageGenerator().GeneratePackage(AstroCodeplugTests.Codeplug("R02.00.00", 9));

                // The radio answers 503 with Retry-After first, then takes the package.
                var posted = new AmpRequestRepeater(executor, TimeSpan.FromSeconds(1)).RepeatRequest(new HttpAmpPostConfigPackageRequest(package));
                Assert.Equal(HttpStatusCode.OK, posted.ResponseMessage.StatusCode);
                Assert.Contains("\"size\":" + package.Length, posted.ResponseMessage.Content.ReadAsStringAsync().Result);

                byte[] held = radio.Amp.File(JobDescriptorFactory.ConfigPackageFileName);
                using (var zip = new ZipArchive(new MemoryStream(held)))
                {
                    Assert.Equal(new[] { "Manifest.xml", "codeplug.cmp" }, zip.Entries.Select(e => e.FullName));
                    Assert.Equal("codeplug.cmp", XDocument.Load(zip.Entries[0].Open()).Descendants("sourceFilename").Single().Value);
                    var codeplug = new MemoryStream();
                    zip.Entries[1].Open().CopyTo(codeplug);
                    Assert.Equal(9, new PartitionCommonFile(true).Deserialize(codeplug.ToArray()).GetCodeplugInIshItemCollection().First().Value.Data[0]);
                }
                pipe.ClosePort();
            }
        }
    }
}
