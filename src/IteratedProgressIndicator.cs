/*
 * Scales a sub-task's progress into a parent indicator: it keeps its own percent and status, and
 * turns each absolute or relative update into an increment multiplied by progressRate that is
 * added to the parent. Start, stop and scope calls pass through to the parent unscaled, and with
 * no parent only the local values change.
 */
using Pritatro.Common.Communication.CommonUtil;

namespace Pritatro.Common.Communication
{
    public class IteratedProgressIndicator : IProgressIndicator
    {
        private ProgressStatus currentStatus;
        private double currentPercent;
        private readonly IProgressIndicator parent;
        private readonly double progressRate;

        public IteratedProgressIndicator(IProgressIndicator parentProgress, double progressRate = 1d)
        {
            parent = parentProgress;
            this.progressRate = progressRate;
            currentPercent = 0d;
            // The status starts as the parent's, or the enum default when there is no parent.
            currentStatus = parentProgress == null ? default(ProgressStatus) : parentProgress.CurrentStatus;
        }

        private IteratedProgressIndicator()
        {
        }

        public void StartRecord()
        {
            if (parent != null)
            {
                parent.StartRecord();
            }
        }

        public void StopRecord()
        {
            if (parent != null)
            {
                parent.StopRecord();
            }
        }

        public ProgressStatus CurrentStatus
        {
            get
            {
                return currentStatus;
            }
        }

        public double CurrentProgress
        {
            get
            {
                return currentPercent;
            }
        }

        public void SetCurrentScope(int start, int end)
        {
            if (parent != null)
            {
                parent.SetCurrentScope(start, end);
            }
        }

        public void UpdateProgress(double percent)
        {
            // Only the change from the last value is forwarded; with rate 0.5, moving from 0 to 40
            // adds 20 to the parent, and a later 30 adds -5, so going backwards lowers the parent
            // too.
            double increase = percent - currentPercent;
            currentPercent = percent;
            UpdateParent(increase);
        }

        public void UpdateProgress(double percent, ProgressStatus processStatus)
        {
            double increase = percent - currentPercent;
            currentPercent = percent;
            currentStatus = processStatus;
            UpdateParent(increase);
        }

        public void IncreaseProcess(double increasePercent)
        {
            currentPercent += increasePercent;
            UpdateParent(increasePercent);
        }

        public void IncreaseProcess(double increasePercent, ProgressStatus processStatus)
        {
            currentPercent += increasePercent;
            currentStatus = processStatus;
            UpdateParent(increasePercent);
        }

        public void Reset()
        {
        }

        private void UpdateParent(double increasePercent)
        {
            if (parent != null)
            {
                // Scaling happens only here, so a child with rate r moving from 0 to 100 raises
                // the parent by 100 times r.
                parent.IncreaseProcess(increasePercent * progressRate);
            }
        }
    }
}
