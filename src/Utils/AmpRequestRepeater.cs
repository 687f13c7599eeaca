namespace Pritatro.Common.Communication.Utils
{
    using System;
    using System.Net;
    using System.Threading;
    using Pritatro.Common.Communication.AmpRequest;
    using Pritatro.Common.Communication.CommonUtil;
    using Pritatro.Common.CustomException;

    /// <summary>
    /// The class can repeat requests exceeding a specified amount of time (such as in presence of <c>503, 504, 409</c> etc), defined in Retry-After header, for a specified amount of attempts.
    /// </summary>
    public class AmpRequestRepeater
    {
        private readonly IMessageExecutor _messageExecutor;
        private readonly TimeSpan _defaultRetryAfter;

        /// <summary>
        /// Initializes a new instance of the <see cref="AmpRequestRepeater"/> class.
        /// </summary>
        /// <param name="messageExecutor"><see cref="IMessageExecutor"/> instance to use.</param>
        /// <param name="defaultRetryAfter">Default value if <c>Retry-After</c> header not parsed.</param>
        public AmpRequestRepeater(IMessageExecutor messageExecutor, TimeSpan defaultRetryAfter)
        {
            this._messageExecutor = messageExecutor;
            this._defaultRetryAfter = defaultRetryAfter;
        }

        /// <summary>
        /// Initiates the Configuration Package Upload/Firmware upload process.
        /// </summary>
        /// <param name="request">HTTP am message type instance.</param>
        /// <param name="maxRetriesOnServiceUnavailable">Specifies the maximum number of retries on 503 Service Unavailable responses.</param>
        /// <typeparam name="T">Request type which inherits <see cref="HttpAmpMessageBase"/>.</typeparam>
        /// <returns>Configuration and Firmware Package Upload/Fail status through either exception or in ampMessageType.</returns>
        public T RepeatRequest<T>(T request, int maxRetriesOnServiceUnavailable = 0x84)
            where T : HttpAmpMessageBase
        {
            {
                TimeSpan? initialRetryAfterHeader;
                // The loop makes at most maxRetriesOnServiceUnavailable attempts, 0x84 = 132 by
                // default. It stops early once RetryAfter is null after handling a response.
                for (var i = 0; i < maxRetriesOnServiceUnavailable; i++)
                {
                    this._messageExecutor.SendAndReceiveMessage(request);

                    // The value is captured before HandleResponse, which may overwrite RetryAfter.
                    // Config package uploads restore this raw header value instead of handling the
                    // response here.
                    initialRetryAfterHeader = request.RetryAfter;

                    if (!(request is HttpAmpPostConfigPackageRequest))
                    {
                        // On the very first request from CPS may receive 0.15 version specific error,
                        // on next requests it is RcmpVersion. With the error - host responds with Bad Request Status code.
                        // After resending request with extended version - host responses with Ok status.
                        if ((request.ResponseMessage.StatusCode == HttpStatusCode.BadRequest) && (i < 2))
                        {
                            // Reset (it has been changed in the last method call) with default value.
                            request.RetryAfter = this._defaultRetryAfter;
                        }
                        else
                        {
                            request.HandleResponse(request.ResponseMessage);
                        }
                    }
                    else
                    {
                        request.RetryAfter = initialRetryAfterHeader;
                    }

                    if (request.RetryAfter == null)
                    {
                        break;
                    }

                    // The wait is capped at the default delay. For example, a Retry-After of 30 s
                    // with a 10 s default sleeps 10 s, while a 5 s header sleeps 5 s.
                    Thread.Sleep(request.RetryAfter.Value < this._defaultRetryAfter
                        ? request.RetryAfter.Value
                        : this._defaultRetryAfter);
                }
            }

            // If RetryAfter is still set, every attempt asked to wait. This also covers
            // maxRetriesOnServiceUnavailable of 0, where nothing is sent and the value the request
            // already held decides.
            if (request.RetryAfter != null)
            {
                TraceLogger.Instance.WriteError($"Failed to receive response for {request} after retry, RetryAfter header: {request.RetryAfter}");
                throw new CommonException(CommonErrorCode.AmpMaxRetriesExceeded);
            }

            return request;
        }
    }
}
