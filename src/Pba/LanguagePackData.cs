using System;
using System.Collections.Generic;

namespace Pritatro.Common.Communication.Pba
{
    /// <summary>
    /// The language packs read from a radio or to be written to it, with the space left for packs
    /// on the radio. Each family puts its own pack type in the list.
    /// </summary>
    [Serializable]
    public class LanguagePackData
    {
        public List<LanguagePackBase> LanguagePacks { get; } = new List<LanguagePackBase>();

        /// <summary>
        /// Free space for language packs on the radio, in bytes.
        /// </summary>
        public uint AvailableSpace { get; set; }

        /// <summary>
        /// Radio model type the packs are meant for.
        /// </summary>
        public string ModelType { get; set; }
    }
}
