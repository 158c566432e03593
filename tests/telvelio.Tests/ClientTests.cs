using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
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
        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        static void PointResolverAt(int port)
        {
            new SimpleResolver { ApiHost = "http://127.0.0.1:" + port + "/", MediaHost = "http://127.0.0.1:" + port + "/" }.Activate();
        }

        static RPCUserLoginRequest LoginRequest()
        {
            return new RPCUserLoginRequest { Device = new RPCDevice { DeviceId = 3 }, User = new RPCUser { Name = "anna", Password = "secret1" } };
        }

        [Fact]
        public async Task SendRequestPostsThePackedRequestAndReadsThePackedAnswer()
        {
            var port = FreePort();
            using var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            PointResolverAt(port);

            var server = Task.Run(async () =>
            {
                var context = await listener.GetContextAsync();
                var request = Packable.UnPack<RPCUserLoginRequest>(context.Request.InputStream);
                var response = new RPCUserLoginResponse
                {
                    Result = new RPCUserResult { User = new RPCUser { UserId = request.Device.DeviceId * 10, Name = request.User.Name } },
                };
                var body = Packable.Pack(response, RPCVersion.ApiVersion);
                context.Response.ContentType = "application/octet-stream";
                await context.Response.OutputStream.WriteAsync(body);
                context.Response.Close();
                return context.Request.Url.AbsolutePath;
            });

            var answer = await new Client(LoginRequest(), false, false, default).Post<RPCUserLoginResponse>();

            Assert.Equal("/user/login", await server);
            Assert.False(answer.HasError());
            Assert.Equal(30, answer.Result.User.UserId);
            Assert.Equal("anna", answer.Result.User.Name);
        }

        [Fact]
        public async Task NoServerGivesAConnectionError()
        {
            PointResolverAt(FreePort());

            var answer = await new Client().SendRequest<RPCUserLoginResponse>(LoginRequest());

            Assert.True(answer.HasConnectionError());
            Assert.False(answer.HasNonConnectionErrors());
            Assert.Null(answer.Result);
        }
    }
}
