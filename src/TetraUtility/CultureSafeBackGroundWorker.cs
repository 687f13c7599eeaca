/*
 * A BackgroundWorker whose DoWork handlers always run with the invariant culture, so number and
 * date formatting on the worker thread does not depend on the pool thread's culture.
 */
using System.Globalization;
using System.Threading;
using System.ComponentModel;

namespace Pritatro.Common.Communication.TetraUtility
{
    /// <summary>
    /// http://stackoverflow.com/questions/3678068/culture-of-background-thread
    /// </summary>
    public class CultureSafeBackGroundWorker : BackgroundWorker
    {
        protected override void OnDoWork(DoWorkEventArgs e)
        {
            // Runs before base.OnDoWork so that the handlers raised there already see the
            // invariant culture.
            this.ResetCurrentThreadCulture();
            base.OnDoWork(e);
        }

        void ResetCurrentThreadCulture()
        {
            //https://connect.microsoft.com/VisualStudio/feedback/details/755560/cultureinfo-currentculture-gets-reset-on-start-of-each-cultureawarebackgroundworker-v3-5-v4-0
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        }
    }
}
