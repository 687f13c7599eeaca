namespace Pritatro.Common.Communication
{
    /// <summary>
    /// Entry codes of IOController.EnterProgramMode for the Astro OTAP and Wi-Fi links.
    /// </summary>
    public enum ProgramMode : byte
    {
        WriteSparseMode = 4,
        ReadMode = 5,
    }
}
