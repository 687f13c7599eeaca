using System;

namespace Pritatro.Common.Communication.Service
{
    /// <summary>
    /// Operation Async Result
    /// </summary>
    internal interface IOperationAsyncResult : IAsyncResult, IDisposable
    {
        /// <summary>
        /// Gets operation Interface Name.
        /// </summary>
        string InterfaceName { get; }

        /// <summary>
        /// Gets or set async operation output.
        /// </summary>
        object Output { get; set; }

        /// <summary>
        /// Gets or set async operation error.
        /// </summary>
        Exception Error { get; set; }

        /// <summary>
        /// Gets async operation id.
        /// </summary>
        string OperationId { get; }

        /// <summary>
        /// Gets Async status.
        /// </summary>
        AsyncStatus AsyncStatus { get; }

        /// <summary>
        /// Event occures when async operation was canceled.
        /// </summary>
        event EventHandler Canceled;

        /// <summary>
        /// Event occures when async operation was canceled while reading.
        /// </summary>
        event EventHandler CancelReading;

        /// <summary>
        /// Event occures when async operation was started.
        /// </summary>
        event EventHandler Started;

        /// <summary>
        /// Event occures when async operation was queued.
        /// </summary>
        event EventHandler Queued;

        /// <summary>
        /// Event occures when async operation operation.
        /// </summary>
        event EventHandler Operation;

        /// <summary>
        /// Notifies that async operation was queued.
        /// </summary>
        void OnQueued();

        /// <summary>
        /// Notifies that async operation was started.
        /// </summary>
        void OnStarted();

        /// <summary>
        /// Notifies that async operation was canceled.
        /// </summary>
        void OnCanceled();

        /// <summary>
        /// Notifies that async operation is processing.
        /// </summary>
        void OnOperation();

        /// <summary>
        /// Notifies that async operation is completed.
        /// </summary>
        void OnCompleted();

        /// <summary>
        /// Notifies that async operation is canceled while reading.
        /// </summary>
        void OnCancelReading();
    }
}
