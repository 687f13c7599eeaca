namespace Pritatro.Common.Communication
{
    /// <summary>
    /// The language of an ASTRO codeplug, one byte of the multi-codeplug language reply. No named
    /// value is used yet.
    /// </summary>
    public enum ASTROLanguageSelection : byte
    {
    }
}
