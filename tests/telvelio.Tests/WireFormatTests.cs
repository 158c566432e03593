using System;
using System.Collections.Generic;
using telvelio.shared;
using telvelio.shared.RPC;
using Xunit;

namespace telvelio.Tests
{
    public class WireFormatTests
    {
        [Fact]
        public void LoginRequestComesBackFieldForField()
        {
            var request = new RPCUserLoginRequest
            {
                AnnoucementReceiver = 42,
                Device = new RPCDevice { DeviceId = 7, SessionId = new byte[] { 1, 2, 3 }, FeatureLevel = 3 },
                User = new RPCUser { Name = "anna", Password = "secret1", Email = null },
            };

            var packed = Packable.Pack(request, RPCVersion.ApiVersion);
            Assert.Equal(RPCVersion.ApiVersion, BitConverter.ToUInt16(packed, 0));

            var back = Packable.UnPack<RPCUserLoginRequest>(packed);
            Assert.Equal("user/login", back.Path);
            Assert.Equal(RPCVersion.ApiVersion, back.ApiVersion);
            Assert.Equal(RPCVersion.AppVersion, back.AppVersion);
            Assert.Equal(42, back.AnnoucementReceiver);
            Assert.Equal(7, back.Device.DeviceId);
            Assert.Equal(new byte[] { 1, 2, 3 }, back.Device.SessionId);
            Assert.Equal(3, back.Device.FeatureLevel);
            Assert.Equal("anna", back.User.Name);
            Assert.Equal("secret1", back.User.Password);
            Assert.Null(back.User.Email);
            Assert.Null(back.HasError());
        }

        [Fact]
        public void ResponseWithoutErrorKeepsErrorNullAndReadsResult()
        {
            var response = new RPCUserLoginResponse
            {
                CurrentAnnoucementId = 9,
                Result = new RPCUserResult { User = new RPCUser { UserId = 5, Name = "anna" }, Session = new RPCSession { Id = new byte[16] } },
            };

            var back = Packable.UnPack<RPCUserLoginResponse>(Packable.Pack(response, RPCVersion.ApiVersion));

            Assert.False(back.HasError());
            Assert.Null(back.Error);
            Assert.Equal(9, back.CurrentAnnoucementId);
            Assert.Equal(5, back.Result.User.UserId);
            Assert.True(back.Result.Session.Valid());
        }

        [Fact]
        public void ResponseWithErrorCarriesCodesAndNoResult()
        {
            var response = new RPCUserLoginResponse { Result = new RPCUserResult() };
            response.SetError(new RPCError(ErrorCode.UsernamePasswordMismatch, "x"));

            var back = Packable.UnPack<RPCUserLoginResponse>(Packable.Pack(response, RPCVersion.ApiVersion));

            Assert.True(back.HasError());
            Assert.Equal("x", back.GetErrorValue(ErrorCode.UsernamePasswordMismatch));
            Assert.True(back.HasNonConnectionErrors());
            Assert.Null(back.Result);
        }

        [Fact]
        public void EmptyCollectionsAndDatesComeBack()
        {
            var date = new DateTime(2026, 12, 14, 10, 30, 0, DateTimeKind.Utc);
            var memory = new System.IO.MemoryStream();
            using (var writer = new PackWriter(RPCVersion.ApiVersion, memory, System.Text.Encoding.UTF8, true))
            {
                writer.Write(new List<RPCUser>());
                writer.Write(new HashSet<long> { 3, 4 }, PackWriter.Long);
                writer.Write(date);
                writer.Write((byte[])null);
            }
            memory.Position = 0;
            using (var reader = new PackReader(memory))
            {
                Assert.Empty(reader.ReadList<RPCUser>());
                Assert.Equal(new HashSet<long> { 3, 4 }, reader.ReadHashSet(PackReader.Long));
                var back = reader.ReadDateTime();
                Assert.Equal(date, back);
                Assert.Equal(DateTimeKind.Utc, back.Kind);
                Assert.Null(reader.ReadBytes());
            }
        }
    }
}
