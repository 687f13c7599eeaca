namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// Radio model identifiers of the programming model. A value is cast to ProductFamily, so each
    /// member keeps the number of the family it stands for.
    /// </summary>
    public enum ProgrammingModelLibBaseTypeId
    {
        MODEL_STCIP_ASTRO = (int)ProductFamily.ASTRO,
    }
}
