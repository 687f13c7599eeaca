namespace Pritatro.Common.Communication.Rcmp
{
    /// <summary>
    /// Operations of the Read Language Pack Info request
    /// </summary>
    public enum ReadLanguagePackInfoOperation : byte
    {
        /// <summary>
        /// SingleLanguagePack is 0, the default of this enum.
        /// </summary>
        SingleLanguagePack = 0x00,
        AllLanguagePack = 0x01,
        DefaultLanguagePack = 0x02,
        AllTTSLanguagePack = 0x03,

        // Other spellings used by the callers
        SpecificLanguagePack = SingleLanguagePack,
        LTO = AllLanguagePack,
        TTSLTO = AllTTSLanguagePack,
    }
}
