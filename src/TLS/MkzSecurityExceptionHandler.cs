namespace Pritatro.Common.Communication.TLS
{
    /// <summary>
    /// The handler of the HTTPS link over TLS-PSK.
    /// </summary>
    public class MkzSecurityExceptionHandler : SecurityExceptionHandler
    {
        protected override string LinkName
        {
            get { return "HTTPS"; }
        }
    }
}
