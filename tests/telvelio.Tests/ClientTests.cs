/*
 * Checks the Client's error paths: a request to an address with no server behind it, and the
 * download of a file the server does not have.
 */
using System;
using System.Threading.Tasks;
using telvelio.shared;
using telvelio.shared.RPC;
using telvelio.system;
using Xunit;

namespace telvelio.Tests
{
    [Collection("Resolver")]
    public class ClientTests
    {
        [Fact]
        public async Task NoServerGivesAConnectionError()
        {
            var address = AppHost.FreeAddress();
            // A free address that nothing listens on is made both the API and the media host, so
            // the login request cannot connect.
            new SimpleResolver { ApiHost = address, MediaHost = address }.Activate();

            var answer = await new Client().SendRequest<RPCUserLoginResponse>(new RPCUserLoginRequest { Device = new RPCDevice { DeviceId = 3 }, User = new RPCUser { Name = "anna", Password = "secret1" } });

            Assert.True(answer.HasConnectionError());
            Assert.False(answer.HasNonConnectionErrors());
            // The connection error carries JsonQueryErrorTypes.nrrsp as its value, and no result
            // comes back.
            Assert.Equal(JsonQueryErrorTypes.nrrsp, answer.GetErrorValue(ErrorCode.ConnectionError));
            Assert.Null(answer.Result);
        }

        [Fact]
        public async Task DownloadOfAMissingFileGivesNothing()
        {
            var server = new telvelio.server.Server();
            var address = AppHost.FreeAddress();
            server.Start(address);
            try
            {
                // An absent media file gives null rather than an exception.
                Assert.Null(await new Client().Download(new Uri(address + "media/none.jpg")));
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
