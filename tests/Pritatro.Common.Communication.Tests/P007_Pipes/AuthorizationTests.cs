/*
 * Checks that building a TcpListenerCommPipe from test code fails in the pipe type's initializer,
 * which surfaces as a TypeInitializationException wrapping an UnauthorizedAccessException.
 */
using System;
using System.Net;
using Pritatro.Common.Communication.CommunicationPipe;
using Xunit;

namespace Pritatro.Common.Communication.Tests.P007_Pipes
{
    public class AuthorizationTests
    {
        [Fact]
        public void APipeBuiltOutsideTheLibraryIsRefused()
        {
            // In a domain of its own, so the refused type stays usable for the other tests.
            AppDomain domain = AppDomain.CreateDomain("outside caller", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                var e = Assert.ThrowsAny<Exception>(() => domain.DoCallBack(BuildListenerPipe));
                Assert.IsType<TypeInitializationException>(e);
                Assert.IsType<UnauthorizedAccessException>(e.InnerException);
            }
            finally
            {
                // Unloading discards the domain where the pipe type failed to initialize.
                AppDomain.Unload(domain);
            }
        }

        private static void BuildListenerPipe()
        {
            // Port 0 lets the system choose a free port, so any failure comes from the type itself
            // and not from binding.
            new TcpListenerCommPipe(IPAddress.Loopback, 0).Dispose();
        }
    }
}
