namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// How a flash pack is affected when another pack is selected or deselected.
    /// </summary>
    public enum FP_DEPENDENCE_E
    {
        FP_DEPENDENCE_INVALID = 0,
        FP_DEPENDENCE_SELECT,
        FP_DEPENDENCE_DESELECT
    }
}
