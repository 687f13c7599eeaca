namespace Pritatro.Common.Communication.Utility
{
    /// <summary>
    /// The utility namespace that several message and device files import; it holds no other
    /// type, and this one only names it.
    /// </summary>
    internal static class NamespaceDoc
    {
    }
}
