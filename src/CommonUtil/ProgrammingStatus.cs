namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// A programming status reported to the radio. IOController sends the value as a 16-bit number
    /// in the component session's REPORT_PROGRAMMING_STATUS request; no named value is used yet.
    /// </summary>
    public enum ProgrammingStatus : ushort
    {
    }
}
