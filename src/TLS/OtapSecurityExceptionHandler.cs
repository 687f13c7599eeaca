namespace Pritatro.Common.Communication.TLS
{
    /// <summary>
    /// The handler of the OTAP link.
    /// </summary>
    public class OtapSecurityExceptionHandler : SecurityExceptionHandler
    {
        protected override string LinkName
        {
            get { return "OTAP"; }
        }
    }
}
