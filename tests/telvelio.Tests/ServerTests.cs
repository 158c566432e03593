using System;
using System.Threading.Tasks;
using telvelio.shared.RPC;
using telvelio.system;
using Xunit;

namespace telvelio.Tests
{
    [Collection("Resolver")]
    public class ServerTests : IDisposable
    {
        readonly telvelio.server.Server server = new telvelio.server.Server();
        RPCDevice device;

        public ServerTests()
        {
            var port = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            port.Start();
            var host = "http://127.0.0.1:" + ((System.Net.IPEndPoint)port.LocalEndpoint).Port + "/";
            port.Stop();
            server.Start(host);
            new SimpleResolver { ApiHost = host, MediaHost = host }.Activate();
        }

        public void Dispose()
        {
            server.Stop();
        }

        static Task<T> Post<T>(RPCRequest request) where T : IRPCResponse, new()
        {
            return new Client(request, false, false, default).Post<T>();
        }

        async Task<RPCUserResult> Register()
        {
            var hello = await Post<RPCDeviceHelloResponse>(new RPCDeviceHelloRequest { Device = new RPCDeviceEx { OS = OS.ANDROID } });
            device = new RPCDevice { DeviceId = hello.Result.DeviceId, SessionId = hello.Result.SessionId };
            var created = await Post<RPCUserCreateResponse>(new RPCUserCreateRequest { Device = device, User = new RPCUser { Name = "anna", Password = "secret1", Email = "anna@example.org" } });
            Assert.False(created.HasError());
            return created.Result;
        }

        [Fact]
        public async Task RegisteredUserLogsInAndListsTheTickerSheCreated()
        {
            await Register();
            var login = await Post<RPCUserLoginResponse>(new RPCUserLoginRequest { Device = device, User = new RPCUser { Name = "anna", Password = "secret1" } });
            var user = login.Result.User;
            Assert.True(login.Result.Session.Valid());

            var created = await Post<RPCTickerCreateResponse>(new RPCTickerCreateRequest { UserId = user.UserId, Session = login.Result.Session, Ticker = new RPCTickerEx { Name = "Harbour news", Identifier = "harbour" } });
            var list = await Post<RPCTickerListResponse>(new RPCTickerListRequest { UserId = user.UserId, Session = login.Result.Session });

            var ticker = Assert.Single(list.Result.List);
            Assert.Equal(created.Result.TickerId, ticker.TickerId);
            Assert.Equal("harbour", ticker.Identifier);
            Assert.Equal(RPCTickerUser.AdminRole, Assert.Single(ticker.UsersEx).Role);
        }

        [Fact]
        public async Task WrongPasswordIsRefused()
        {
            await Register();
            var login = await Post<RPCUserLoginResponse>(new RPCUserLoginRequest { Device = device, User = new RPCUser { Name = "anna", Password = "wrong12" } });

            Assert.True(login.HasErrorCode(ErrorCode.UsernamePasswordMismatch));
            Assert.Null(login.Result);
        }
    }
}
