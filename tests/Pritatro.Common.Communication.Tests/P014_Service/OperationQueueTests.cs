/*
 * Runs work through the OperationController singleton. An OperationAsyncResult carries Queued,
 * Started, Operation and CancelReading events and is handed to AddPendingOperation;
 * GetOperationResult then returns its Output or rethrows its failure. The tests check the order of
 * the state events, how a thrown exception is wrapped, and that a running codeplug read can still
 * be cancelled although it is no longer pending.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using Pritatro.Common.Communication.Service;
using Pritatro.Common.CustomException;
using Xunit;

namespace Pritatro.Common.Communication.Tests.P014_Service
{
    public class OperationQueueTests
    {
        [Fact]
        public void OperationIsQueuedStartedAndCompletedAndItsErrorComesBack()
        {
            var states = new ConcurrentQueue<AsyncStatus>();
            var operation = new OperationAsyncResult("Write_7", null, null);
            operation.Queued += (sender, e) => states.Enqueue(operation.AsyncStatus);
            operation.Started += (sender, e) => states.Enqueue(operation.AsyncStatus);
            operation.Operation += (sender, e) => operation.Output = 42;
            OperationController.Instance().AddPendingOperation(operation);

            // GetOperationResult returns the 42 that the Operation handler stored in Output. By
            // then the recorded states show that the operation passed through Queued and then
            // Started.
            Assert.Equal(42, OperationController.GetOperationResult(operation));
            Assert.Equal(new[] { AsyncStatus.Queued, AsyncStatus.Started }, states.ToArray());

            var failing = new OperationAsyncResult(null, null, null);
            failing.Operation += (sender, e) => { throw new InvalidOperationException("radio gone"); };
            OperationController.Instance().AddPendingOperation(failing);
            // An exception from the Operation handler is not rethrown as it is. It comes back as a
            // CommonException with the Default code and the original exception as InnerException,
            // and the null operation name is accepted.
            var error = Assert.Throws<CommonException>(() => OperationController.GetOperationResult(failing));
            Assert.Equal(CommonErrorCode.Default, error.ErrorCode);
            Assert.Equal("radio gone", error.InnerException.Message);
        }

        [Fact]
        public void RunningReadIsCancelledAndOtherOperationsAreNot()
        {
            var running = new ManualResetEventSlim();
            var cancelled = new ManualResetEventSlim();
            var operation = new OperationAsyncResult("Read_CP_7", null, null);
            operation.CancelReading += (sender, e) => cancelled.Set();
            operation.Operation += (sender, e) =>
            {
                running.Set();
                // Both waits are bounded at 5000 ms. If CancelReading were never raised, this wait
                // would time out, Output would be "read", and the check below would fail.
                operation.Output = cancelled.Wait(5000) ? "cancelled" : "read";
            };
            OperationController.Instance().AddPendingOperation(operation);
            Assert.True(running.Wait(5000));

            // Once running it is no longer pending; a codeplug read is still cancelled while it reads.
            Assert.False(OperationController.Instance().CancelPendingOperation("Read_CP_7"));
            Assert.True(OperationController.Instance().CancelReadingOperation("Read_CP_7"));
            Assert.Equal("cancelled", OperationController.GetOperationResult(operation));
        }
    }
}
