namespace Pritatro.Common.Communication.Pba
{
    /// <summary>
    /// How an expected value is compared with the radio's value.
    /// </summary>
    public enum ValidationMethod
    {
        eq,
        gt,
        lt,
        le,
        ge
    }
}
