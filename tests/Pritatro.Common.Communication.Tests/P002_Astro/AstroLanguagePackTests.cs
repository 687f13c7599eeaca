/*
 * Tests writing, listing, upgrading and deleting language packs through AstroFileSeqManager. Pack
 * uses AcpEncryptDecrypt to build an encrypted pack XML whose payloads are the ASCII text "pack "
 * plus each file name. Beside it goes an encrypted .mnf manifest listing the names separated by
 * semicolons. Listed turns the radio's listing into "path:size" strings, so the expected sizes
 * follow from those payloads.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using AcpCryptoLib;
using Pritatro.Common.Communication.Pba;
using Pritatro.Common.Communication.CommonUtil;
using Xunit;

namespace Pritatro.Common.Communication.Tests.P002_Astro
{
    public class AstroLanguagePackTests
    {
        /// <summary>
        /// A language pack as the application ships it: the encrypted pack XML and, beside it,
        /// its encrypted manifest.
        /// </summary>
        private static LanguagePackData Pack(string directory, params string[] fileNames)
        {
            // Files are numbered from 1 in the order given, and each payload is base64 of "pack "
            // + name.
            var data = new XElement("data", fileNames.Select((name, i) => new XElement("file", new XAttribute("id", i + 1),
                new XElement("filename", name), new XElement("payload", Convert.ToBase64String(Encoding.ASCII.GetBytes("pack " + name))))));
            string packPath = Path.Combine(directory, "pack.xml");
            var crypt = new AcpEncryptDecrypt();
            File.WriteAllBytes(packPath, crypt.Encrypt(Encoding.UTF8.GetBytes(new XElement("lpack", data).ToString())));
            // The manifest shares the pack's path with the .mnf extension; english.lp;spanish.lp,
            // for example, is 21 bytes, the size listed later.
            File.WriteAllBytes(Path.ChangeExtension(packPath, ".mnf"), crypt.Encrypt(Encoding.ASCII.GetBytes(string.Join(";", fileNames))));

            var packs = new LanguagePackData { ModelType = "M25" };
            packs.LanguagePacks.Add(new AstroFilePackInfo { sourceFilePath = packPath, languageUpgradeType = "Upgrade" });
            return packs;
        }

        private static string[] Listed(LanguagePackData packs)
        {
            // The cast fails if any listed pack is not an AstroFilePackInfo.
            return packs.LanguagePacks.Cast<AstroFilePackInfo>().Select(p => p.radioFilePath + ":" + p.radioFileSize).ToArray();
        }

        [Fact]
        public void LanguagePacksAreWrittenListedUpgradedAndDeleted()
        {
            // A fresh directory for each run keeps pack.xml and pack.mnf apart from those of other
            // runs.
            string directory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);
            using (var astro = new AstroStart("packSpace=100000"))
            {
                var manager = astro.Open<AstroFileSeqManager>(RadioStorage.File, RadioOperation.Write);

                manager.WriteLanguagePacks(Pack(directory, "english.lp", "spanish.lp"));
                LanguagePackData listed = manager.ReadLanguagePacksInfo();
                // "pack english.lp" is 15 bytes and the manifest 21; the manifest is listed among
                // the packs, and the entries come back in name order.
                Assert.Equal(new[] { "english.lp:15", "pack.mnf:21", "spanish.lp:15" }, Listed(listed));
                Assert.Equal(Encoding.ASCII.GetBytes("pack english.lp"), astro.Radio.Xcmp.File("/LANGUAGE/english.lp"));

                // An upgrade writes its packs and manifest, then deletes the packs it no longer has.
                manager.WriteLanguagePacks(Pack(directory, "english.lp", "french.lp"));
                // french.lp is 14 bytes ("pack french.lp"), the manifest shrinks to 20, and
                // spanish.lp is gone.
                Assert.Equal(new[] { "english.lp:15", "french.lp:14", "pack.mnf:20" }, Listed(manager.ReadLanguagePacksInfo()));
                Assert.Equal("english.lp;french.lp", Encoding.ASCII.GetString(astro.Radio.Xcmp.File("/LANGUAGE/pack.mnf")));

                manager.DeleteLanguagePacks(manager.ReadLanguagePacksInfo());
                // Deleting everything listed, the manifest included, leaves nothing listed.
                Assert.Empty(manager.ReadLanguagePacksInfo().LanguagePacks);
                astro.Device.CloseSession(false);
            }
            // The directory is removed only after the start has been disposed.
            Directory.Delete(directory, true);
        }
    }
}
