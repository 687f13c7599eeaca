/*
 * A local HttpListener stands in for the radio, answering the HTTP pipe that LibraryPipes creates
 * for a ZeroConfigUSBRestricted connection at a free port without TLS-PSK. The tests check the
 * pipe's root URL, an answered request, and an unanswered request that fails at a short wait. They
 * also check that HttpMessageService parses a raw reply with no body.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using CommonCommunicationError;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationPipe;
using Xunit;

namespace Pritatro.Common.Communication.Tests.P007_Pipes
{
    public class HttpPipeTests
    {
        /// <summary>
        /// Binding to port 0 makes the system assign a free port, which is read back and released
        /// for the listener.
        /// </summary>
        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        [Fact]
        public void RequestGetsTheRadiosAnswerAndAnUnansweredOneTimesOut()
        {
            int port = FreePort();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            try
            {
                // The port goes in as a string, and the root URL built from it is expected to be
                // the loopback address at that port.
                var pipe = (IHttpCommPipe)LibraryPipes.Create(ConnectionType.ZeroConfigUSBRestricted, port.ToString(), tlsPsk: false);
                Assert.Equal(new Uri("http://127.0.0.1:" + port + "/"), pipe.RootUrl);

                // The answer is prepared before the request is sent; it echoes the request path so
                // the test can check which URL arrived.
                listener.GetContextAsync().ContinueWith(t =>
                {
                    byte[] body = Encoding.ASCII.GetBytes("path=" + t.Result.Request.Url.AbsolutePath);
                    t.Result.Response.OutputStream.Write(body, 0, body.Length);
                    t.Result.Response.Close();
                });
                using (var response = pipe.RequestData(new HttpRequestMessage(HttpMethod.Get, new Uri(pipe.RootUrl, "api/info")), 5000))
                {
                    Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                    Assert.Equal("path=/api/info", response.Content.ReadAsStringAsync().Result);
                }

                // The listener takes the next request but never answers it.
                listener.GetContextAsync();
                var timeout = Assert.Throws<CommonCommunicationException>(() =>
                    pipe.RequestData(new HttpRequestMessage(HttpMethod.Get, new Uri(pipe.RootUrl, "api/slow")), 300));
                Assert.Equal((int)CommonCommunicationErrorCode.ExceptionUnexpectedCommunicationError, timeout.ErrorCode);
                pipe.Dispose();
            }
            finally
            {
                listener.Close();
            }
        }

        [Fact]
        public void AReplyWithNoContentGivesAnEmptyBody()
        {
            HttpResponseMessage reply;
            // The raw reply is a status line followed by the blank line that ends the headers,
            // with no body after it.
            Assert.True(HttpMessageService.TryGetResponseMessage(Encoding.ASCII.GetBytes("HTTP/1.1 204 No Content\r\n\r\n"), out reply));
            Assert.Equal(HttpStatusCode.NoContent, reply.StatusCode);
            Assert.Empty(reply.Content.ReadAsByteArrayAsync().Result);
        }
    }
}
