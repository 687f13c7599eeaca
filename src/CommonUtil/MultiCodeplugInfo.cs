using System.Collections.Generic;

namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// The codeplugs held by a multi-codeplug radio: the active one, all of them, those compatible
    /// with the firmware and their aliases (each keyed by codeplug index), and the language of the
    /// primary codeplug.
    /// </summary>
    public class MultiCodeplugInfo
    {
        public byte ActiveCodeplugIndex { get; set; }

        public Dictionary<int, string> Codeplugs { get; set; }

        public Dictionary<int, string> FirmwareCompatibleCodeplugs { get; set; }

        public Dictionary<int, string> CodeplugAliases { get; set; }

        public ASTROLanguageSelection PrimaryCodeplugLanguagePack { get; set; }
    }
}
