/*
 * Checks lookups in the shipped Tetra configuration and model tables, then builds a release ID
 * image and flash packs by hand and runs them through FPBase and CommonFPHelper. Header parses a
 * pack's raw bytes and returns a PackHeader only when AnalizeHeader accepts the pack against the
 * release ID. ConstructPackList and VerifyLanguagePacks then decide which packs are enabled and
 * whether a selection is valid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.TetraUtility;
using Xunit;

namespace Pritatro.Common.Communication.Tests.P017_TetraUtility
{
    /// <summary>
    /// The configuration and model tables the library ships (MetaData/Tetra), and the flash pack
    /// rules that rest on them.
    /// </summary>
    public class TetraTableAndPackTests
    {
        [Fact]
        public void ShippedTablesAnswerTheMemoryMapHardwareAndModelQueries()
        {
            Assert.Equal(1024u, TetraUtil.GetReleaseIDPointer("0106", "M25"));
            Assert.Equal(262144u, TetraUtil.GetMemMapConfig("MM_OMAP").MapDefinition[TetraCommConstants.MEM_MAP_CP_SECTION][0].Size);
            Assert.Equal(CPUType.OMAP, TetraUtil.GetCpuTypeViaHwId(1316));
            Assert.Equal(ByteOrder.LittleEndian, TetraUtil.GetCpuTypeConfig(1316).ByteOrder);
            Assert.Equal(GemstoneRadioType.Sapphire, TetraUtil.GetGemstoneRadioType(2001));
            Assert.Equal(131072u, TetraUtil.GetRadioFlashTypeConfig(137, 8830).BlockSize);
            Assert.Equal(FDIVersion.V5x, TetraUtil.GetFDIVersionMapRecordByCPVer("0106", "M25").FDIVersion);
            Assert.Equal(ReleaseIDType.ReleaseIDWithFP, TetraUtil.GetReleaseIDType("0106", "M25"));
            Assert.True(TetraUtil.CheckFPExisting("M25", "0106"));
            Assert.True(TetraUtil.IsGemstonePlatform(CommConfigManager.Instance.GetModel(50)));
            Assert.Equal("English", FPBase.GetPackDescription("L1"));

            // The two lookups fail in different ways. An unknown memory map name throws a
            // CCustomException whose ErrorID ends with DataInvalid, while an unknown hardware id
            // gives a null CPU type config.
            var unknown = Assert.Throws<CCustomException>(() => TetraUtil.GetMemMapConfig("NO_SUCH_MAP"));
            Assert.EndsWith(CommRC.DataInvalid.ToString(), unknown.ErrorID);
            Assert.Null(TetraUtil.GetCpuTypeConfig(9999));
        }

        /// <summary>
        /// A release ID with flash pack info as a radio's firmware holds it (little-endian).
        /// </summary>
        private static byte[] ReleaseIdImage(params byte[][] packEntries)
        {
            var data = new byte[TetraCommConstants.RELEASE_ID_SIZE_WITH_FP];
            Encoding.ASCII.GetBytes(ReleaseIDData.PRITATRO_COPYRIGHT).CopyTo(data, 0);
            Encoding.ASCII.GetBytes("T14.001.0106").CopyTo(data, 69);
            Encoding.ASCII.GetBytes(ReleaseIDData.TETRA_BUILD_DATE).CopyTo(data, 91);
            BitConverter.GetBytes(0x01000000u).CopyTo(data, 128);
            BitConverter.GetBytes(0x01100000u).CopyTo(data, 132);
            data[136] = (byte)packEntries.Length;
            for (int i = 0; i < packEntries.Length; i++)
            {
                packEntries[i].CopyTo(data, 137 + i * 5);
            }
            return data;
        }

        /// <summary>
        /// A flash pack: the 16-byte header, the info block and a payload; the checksum as FPBase
        /// computes it.
        /// </summary>
        private static byte[] Pack(fp_pack_type_t type, byte id, uint fontId, byte revision)
        {
            // The pack's length goes at offset 4, and bytes 8 to 11 hold the type, 0x22, 1 and the
            // revision. A language pack keeps its id in byte 16 and its font id at 36; other pack
            // types keep a 4-byte id at 16 and the font id at 32.
            var data = new byte[64];
            BitConverter.GetBytes((uint)data.Length).CopyTo(data, 4);
            data[8] = (byte)type;
            data[9] = 0x22;
            data[10] = 1;
            data[11] = revision;
            if (type == fp_pack_type_t.FP_PCKT_TYPE_LANGUAGE)
            {
                data[16] = id;
                BitConverter.GetBytes(fontId).CopyTo(data, 36);
            }
            else
            {
                BitConverter.GetBytes((uint)id).CopyTo(data, 16);
                BitConverter.GetBytes(fontId).CopyTo(data, 32);
            }
            // An FPLanguagePack writes the checksum for every pack type, after the other header
            // bytes are set.
            new FPLanguagePack(data, (uint)data.Length, ByteOrder.LittleEndian).UpdateImageChecksum(data);
            return data;
        }

        private static PackHeader Header(byte[] pack, ReleaseID releaseId)
        {
            var header = new fp_header_t();
            header.GetHeaderfromRawData(pack);
            return CommonFPHelper.AnalizeHeader(header, releaseId, ByteOrder.LittleEndian)
                ? CommonFPHelper.CreateInfo(header, pack, ByteOrder.LittleEndian)
                : null;
        }

        [Fact]
        public void FlashPacksAreMatchedToTheReleaseIdAndSelectedByTheirDependences()
        {
            var releaseId = new ReleaseID();
            byte[] image = ReleaseIdImage(new byte[] { 1, 0x22, 1, 2, 0 }, new byte[] { 2, 0x22, 1, 2, 0 });
            // The release ID is built with two pack entries, and on failure the returned code
            // appears in the assertion message.
            Assert.True(releaseId.Init(ByteOrder.LittleEndian, 25, "0106", image, out CommRC rc), rc.ToString());
            // The flash pack start address is the value written at offset 128.
            Assert.Equal(0x01000000u, releaseId.FPInfo.pFPStartAdd);

            byte[] english = Pack(fp_pack_type_t.FP_PCKT_TYPE_LANGUAGE, 1, 7, 2);
            var englishPack = new FPLanguagePack(english, (uint)english.Length, ByteOrder.LittleEndian);
            Assert.True(englishPack.InitData());
            Assert.Equal("L1", englishPack.Description);

            PackHeader l1 = Header(english, releaseId);
            // Only byte 12 differs from the English pack, and both packs have language id 1.
            PackHeader l1Newer = Header(Pack(fp_pack_type_t.FP_PCKT_TYPE_LANGUAGE, 1, 7, 2).Select((b, i) => i == 12 ? (byte)1 : b).ToArray(), releaseId);
            PackHeader font = Header(Pack(fp_pack_type_t.FP_PCKT_TYPE_FONT, 17, 7, 2), releaseId);
            Assert.Equal("FL2201010200", l1.imageName);
            Assert.Equal("L1", l1.packid);
            Assert.Equal("F17", font.packid);
            // A pack of another revision than the firmware accepts is not taken.
            Assert.Null(Header(Pack(fp_pack_type_t.FP_PCKT_TYPE_LANGUAGE, 2, 7, 3), releaseId));

            var all = new List<PackHeader> { l1, l1Newer, font };
            // With l1 already chosen, the other pack for language 1 is disabled, while the font
            // pack stays enabled.
            List<PackHeader> result = CommonFPHelper.ConstructPackList(new List<PackHeader> { l1 }, all);
            Assert.False(result.Single(p => p.imageName == l1Newer.imageName).enable);
            Assert.True(result.Single(p => p.imageName == font.imageName).enable);

            var none = new List<PackHeader>();
            // A selection of the language pack and the font is valid, and two packs with the same
            // language id are not. Lowering only the last argument from 1000 to 100 makes the
            // first selection invalid as well.
            Assert.True(CommonFPHelper.VerifyLanguagePacks(new List<PackHeader> { l1, font }, all, none, 1000));
            Assert.False(CommonFPHelper.VerifyLanguagePacks(new List<PackHeader> { l1, l1Newer }, all, none, 1000));
            Assert.False(CommonFPHelper.VerifyLanguagePacks(new List<PackHeader> { l1, font }, all, none, 100));
        }
    }
}
