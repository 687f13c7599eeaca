using Pritatro.Common.Communication.CommonUtil;
using System;
using System.ServiceModel;

namespace Pritatro.Common.Communication.Service
{
    /// <summary>
    /// Async operation state event.
    /// </summary>
    public interface IOperationServiceEvent
    {
        /// <summary>Fires when the state has progressed.</summary>
        /// <param name="percentComplete">Percent complete.</param>
        /// <param name="status">Progress status.</param>
        [OperationContract(IsOneWay = true)]
        void OnProgress(Int32 percentComplete, ProgressStatus status);
    }
}
