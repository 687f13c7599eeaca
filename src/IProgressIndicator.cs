/*
 * Declares progress reporting: start and stop recording, a scope, absolute updates through
 * UpdateProgress or relative ones through IncreaseProcess, each optionally with a status, and a
 * reset.
 */
using Pritatro.Common.Communication.CommonUtil;

namespace Pritatro.Common.Communication
{
    public interface IProgressIndicator
    {
        void StartRecord();

        void StopRecord();

        ProgressStatus CurrentStatus { get;  }

        double CurrentProgress { get; }

        void SetCurrentScope(int start, int end);

        void UpdateProgress(double percent);

        void UpdateProgress(double percent, ProgressStatus processStatus);

        void IncreaseProcess(double increasePercent);

        void IncreaseProcess(double increasePercent, ProgressStatus processStatus);

        void Reset();
    }  
}
