/*
 * Tests the multi-codeplug manager on an AMP radio set up with two codeplugs, a language selection
 * and a feature block: listing, switching, sending a created codeplug, and deleting. Index 0 is
 * the primary and its deletion is refused, while the codeplug sent in at index 2 can be deleted.
 */
using System.Collections.Generic;
using Pritatro.Common.Communication.CommonUtil;
using Xunit;

namespace Pritatro.Common.Communication.Tests.P002_Astro
{
    public class AstroMultiCodeplugTests
    {
        [Fact]
        public void CodeplugsAreListedSwitchedSentAndTheirDeletionRefusedForThePrimary()
        {
            using (var astro = new AstroStart(ProductFamily.Amp, "codeplugs=Primary,Fire", "language=2", "featureBlock=0A0B"))
            {
                var manager = astro.Open<AstroMultiCodeplugSequenceManager>(RadioStorage.NvmOnly, RadioOperation.Write);

                MultiCodeplugInfo info = manager.ReadCodeplugList();
                // Index 0 is active, and both codeplugs count as compatible with the firmware.
                Assert.Equal(0, info.ActiveCodeplugIndex);
                Assert.Equal(new Dictionary<int, string> { { 0, "Primary" }, { 1, "Fire" } }, info.Codeplugs);
                Assert.Equal(info.Codeplugs, info.FirmwareCompatibleCodeplugs);
                // The alias is the name in upper case: Fire gives FIRE.
                Assert.Equal("FIRE", info.CodeplugAliases[1]);
                // The language=2 setting comes back as language selection 2.
                Assert.Equal((ASTROLanguageSelection)2, info.PrimaryCodeplugLanguagePack);
                Assert.Equal(new byte[] { 0x0A, 0x0B }, manager.ReadPrimaryRadioFeatureDescriptorBlock());

                Assert.True(manager.SwitchCodeplug(1));
                Assert.True(manager.ValidateCodeplugIndex(1));
                // Index 5 does not exist, so the switch returns false instead of throwing.
                Assert.False(manager.SwitchCodeplug(5));

                Assert.True(manager.SendCreatedCmpCodeplug(new byte[] { 1, 2, 3 }));
                // The sent codeplug takes the next free index, 2.
                Assert.Equal(new byte[] { 1, 2, 3 }, astro.Radio.Xcmp.Codeplugs[2].Value);
                Assert.False(manager.DeleteCodeplug(0));
                Assert.True(manager.DeleteCodeplug(2));
                // Back to the two codeplugs of the setup.
                Assert.Equal(2, manager.ReadCodeplugList().Codeplugs.Count);
                astro.Device.CloseSession(false);
            }
        }
    }
}
