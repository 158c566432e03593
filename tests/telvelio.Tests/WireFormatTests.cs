/*
 * Round-trips wire objects through the pack format and checks what survives: the errors on a
 * response, a request's field, and collections, a date and a null array. The last three are
 * written directly with PackWriter and read back in the same order with PackReader.
 */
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
        public void ResponseWithErrorCarriesCodesAndNoResult()
        {
            var response = new RPCUserLoginResponse { Result = new RPCUserResult() };
            response.SetError(new RPCError(ErrorCode.UsernamePasswordMismatch, "x"));

            // Packs at the current API version and unpacks into a new response.
            var back = Packable.UnPack<RPCUserLoginResponse>(Packable.Pack(response, RPCVersion.ApiVersion));

            Assert.True(back.HasError());
            Assert.Equal("x", back.GetErrorValue(ErrorCode.UsernamePasswordMismatch));
            Assert.True(back.HasNonConnectionErrors());
            // The result set before the error does not come back.
            Assert.Null(back.Result);
        }

        [Fact]
        public void SyncCheckRequestCarriesItsFeed()
        {
            var back = Packable.UnPack<RPCSyncCheckRequest>(Packable.Pack(new RPCSyncCheckRequest { FeedId = 7 }, RPCVersion.ApiVersion));

            Assert.Equal(7, back.FeedId);
            // With no error set, HasError returns null rather than false.
            Assert.Null(back.HasError());
        }

        [Fact]
        public void EmptyCollectionsAndDatesComeBack()
        {
            var date = new DateTime(2026, 12, 14, 10, 30, 0, DateTimeKind.Utc);
            var memory = new System.IO.MemoryStream();
            using (var writer = new PackWriter(RPCVersion.ApiVersion, memory, System.Text.Encoding.UTF8, true))
            {
                writer.Write(new List<RPCUser>());
                // Long is the element writer, matched by PackReader.Long when reading.
                writer.Write(new HashSet<long> { 3, 4 }, PackWriter.Long);
                writer.Write(date);
                // The null array is written here, and it must read back as null.
                writer.Write((byte[])null);
            }
            memory.Position = 0;
            using (var reader = new PackReader(memory))
            {
                Assert.Empty(reader.ReadList<RPCUser>());
                Assert.Equal(new HashSet<long> { 3, 4 }, reader.ReadHashSet(PackReader.Long));
                var back = reader.ReadDateTime();
                Assert.Equal(date, back);
                // The UTC kind survives the round trip, not only the ticks.
                Assert.Equal(DateTimeKind.Utc, back.Kind);
                Assert.Null(reader.ReadBytes());
            }
        }
    }
}
