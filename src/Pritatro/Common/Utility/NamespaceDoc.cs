namespace Pritatro.Common.Utility
{
    /// <summary>
    /// The common utility namespace that the file sequence manager imports; it holds no other
    /// type, and this one only names it.
    /// </summary>
    internal static class NamespaceDoc
    {
    }
}
