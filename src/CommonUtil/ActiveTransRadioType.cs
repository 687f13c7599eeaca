namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// Which radio of an NGCH pair is active: only the control head (while the transceiver library
    /// is switched), the transceiver standing in as control head, or both. 0 is left for a radio
    /// that is not paired.
    /// </summary>
    public enum ActiveTransRadioType
    {
        CH = 1,
        TR = 2,
        CH_TR = 3
    }
}
