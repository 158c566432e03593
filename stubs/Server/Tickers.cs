// Stands in for the app's backend: tickers, their members, API tokens, channels and messages.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using telvelio.bridgeservice;
using telvelio.shared;
using telvelio.shared.RPC;

namespace telvelio.server
{
    partial class Backend
    {
        public bool Replace(string obsolete, string replacement)
        {
            lock (this)
            {
                var old = tickers.Values.FirstOrDefault(t => Same(t.Info.Identifier, obsolete));
                var next = tickers.Values.FirstOrDefault(t => Same(t.Info.Identifier, replacement));
                if (old == null || next == null)
                    return false;
                old.Info.Replacement = next.Info.TickerId;
                Changed(old);
                return true;
            }
        }

        void RegisterTickers()
        {
            On<RPCTickerCreateRequest, RPCTickerCreateResponse>((q, r) =>
            {
                var user = UserOf(q.UserId, q.Session);
                if (tickers.Values.Any(t => Same(t.Info.Identifier, q.Ticker.Identifier)))
                    throw new Refused(ErrorCode.IdentifierInUse);
                var info = q.Ticker;
                info.TickerId = NextId();
                info.Timestamp = Now;
                info.Revision = 1;
                info.UsersEx = new List<RPCTickerUser> { new RPCTickerUser { UserId = user.Info.UserId, Name = user.Info.Name, Role = RPCTickerUser.AdminRole } };
                info.FeedsEx = info.FeedsEx ?? new List<RPCFeedEx>();
                foreach (var feed in info.FeedsEx)
                    feed.FeedId = NextId();
                var ticker = new Ticker { Info = info };
                tickers[info.TickerId] = ticker;
                r.Result = Ex(ticker);
            });
            On<RPCTickerExGetRequest, RPCTickerExGetResponse>((q, r) => r.Result = Ex(Member(q, false)));
            On<RPCTickerListRequest, RPCTickerListResponse>((q, r) =>
            {
                var user = UserOf(q.UserId, q.Session);
                r.Result = new ListResult<RPCTickerEx>(tickers.Values.Where(t => RoleOf(t, user.Info.UserId) != null).Select(Ex).ToList());
            });
            On<RPCTickerUpdateRequest, RPCTickerUpdateResponse>((q, r) =>
            {
                var ticker = Member(q, true);
                var info = ticker.Info;
                foreach (var pair in q.Values)
                {
                    var value = pair.Value;
                    switch (pair.Key)
                    {
                        case RPCTickerUpdateRequest.NameField: info.Name = value; break;
                        case RPCTickerUpdateRequest.DescriptionField: info.Description = value; break;
                        case RPCTickerUpdateRequest.UrlField: info.Url = value; break;
                        case RPCTickerUpdateRequest.ImprintUrlField: info.Imprint = value; break;
                        case RPCTickerUpdateRequest.CategoryField: info.Category = (RPCTickerCategory)int.Parse(value); break;
                        case RPCTickerUpdateRequest.VisibilityField: info.Visibility = (RPCTickerVisibility)int.Parse(value); break;
                        case RPCTickerUpdateRequest.ImageField:
                            info.Logo = string.IsNullOrEmpty(value) ? null : new RPCMedia { Info = Convert.FromBase64String(value) };
                            break;
                        case RPCTickerUpdateRequest.IdentifierField:
                            if (tickers.Values.Any(t => t != ticker && Same(t.Info.Identifier, value)))
                                throw new Refused(ErrorCode.IdentifierInUse);
                            info.Identifier = value;
                            break;
                    }
                }
                Changed(ticker);
                r.Result = Ex(ticker);
            });
            On<RPCTickerDeleteRequest, RPCTickerDeleteResponse>((q, r) =>
            {
                var ticker = Member(q, true);
                tickers.Remove(q.TickerId);
                foreach (var message in messages.Values.Where(m => m.TickerId == q.TickerId).ToList())
                    messages.Remove(message.MessageId);
                foreach (var device in devices.Values)
                    device.Subscriptions.Remove(q.TickerId);
                r.Result = new BoolResult();
            });
            On<RPCTickerUserAddRequest, RPCTickerUserAddResponse>((q, r) =>
            {
                var ticker = Member(q, true);
                var added = FindUser(q.NewUser);
                if (added == null)
                    throw new Refused(ErrorCode.UserNameOrEmailNotFound);
                if (RoleOf(ticker, added.Info.UserId) != null)
                    throw new Refused(ErrorCode.UserAlreadyAdded);
                ticker.Info.UsersEx.Add(new RPCTickerUser { UserId = added.Info.UserId, Name = added.Info.Name, Role = q.Role });
                r.Result = Ex(ticker);
            });
            On<RPCTickerUserRemoveRequest, RPCTickerUserRemoveResponse>((q, r) =>
            {
                var ticker = Member(q, true);
                if (q.RemovedUser.UserId == q.UserId)
                    throw new Refused(ErrorCode.CantRemoveYourself);
                ticker.Info.UsersEx.RemoveAll(u => u.UserId == q.RemovedUser.UserId);
                ticker.Tokens.Remove(q.RemovedUser.UserId);
                r.Result = Ex(ticker);
            });
            On<RPCTickerUserUpdateRequest, RPCTickerUserUpdateResponse>((q, r) =>
            {
                var ticker = Member(q, true);
                if (q.TickerUser.UserId == q.UserId)
                    throw new Refused(ErrorCode.CantChangeOwnRole);
                var member = ticker.Info.UsersEx.FirstOrDefault(u => u.UserId == q.TickerUser.UserId);
                if (member == null)
                    throw new Refused(ErrorCode.UserNameOrEmailNotFound);
                string role;
                if (q.Values.TryGetValue(RPCTickerUserUpdateRequest.RoleField, out role))
                    member.Role = role;
                r.Result = Ex(ticker);
            });
            On<RPCTickerUserGenerateTokenRequest, RPCTickerUserGenerateTokenResponse>((q, r) =>
            {
                var ticker = Member(q, false);
                ticker.Tokens[q.UserId] = Convert.ToHexString(RandomNumberGenerator.GetBytes(18)).ToLowerInvariant();
                r.Result = new StringResult(ticker.Tokens[q.UserId]);
            });
            On<RPCTickerUserRevokeTokenRequest, RPCTickerUserRevokeTokenResponse>((q, r) =>
            {
                r.Result = new BoolResult(Member(q, false).Tokens.Remove(q.UserId));
            });

            On<RPCFeedCreateRequest, RPCFeedCreateResponse>((q, r) =>
            {
                var ticker = Member(q, true);
                q.Feed.FeedId = NextId();
                q.Feed.SortOrder = ticker.Info.FeedsEx.Count == 0 ? 0 : ticker.Info.FeedsEx.Max(f => f.SortOrder) + 1;
                ticker.Info.FeedsEx.Add(q.Feed);
                Changed(ticker);
                r.Result = Ex(ticker);
            });
            On<RPCFeedUpdateRequest, RPCFeedUpdateResponse>((q, r) =>
            {
                var ticker = Member(q, true);
                var feed = FeedOf(ticker, q.FeedId);
                foreach (var pair in q.Values)
                {
                    var value = pair.Value;
                    switch (pair.Key)
                    {
                        case RPCFeedUpdateRequest.NameField: feed.Name = value; break;
                        case RPCFeedUpdateRequest.PrefixField: feed.Prefix = value; break;
                        case RPCFeedUpdateRequest.DescriptionField: feed.Description = value; break;
                        case RPCFeedUpdateRequest.MatureContentField: feed.MatureContent = value == "1" || Same(value, "true"); break;
                        case RPCFeedUpdateRequest.BridgeTypeField: feed.Bridge = (BridgeType)int.Parse(value); break;
                        case RPCFeedUpdateRequest.BridgeDataField: feed.ConfigData = value; break;
                    }
                }
                Changed(ticker);
                r.Result = Ex(ticker);
            });
            On<RPCFeedUpdateOrderRequest, RPCFeedUpdateOrderResponse>((q, r) =>
            {
                var ticker = Member(q, true);
                foreach (var feed in ticker.Info.FeedsEx)
                    feed.SortOrder = q.Order.Contains(feed.FeedId) ? q.Order.IndexOf(feed.FeedId) : q.Order.Count + feed.SortOrder;
                Changed(ticker);
                r.Result = Ex(ticker);
            });
            On<RPCFeedDeleteRequest, RPCFeedDeleteResponse>((q, r) =>
            {
                var ticker = Member(q, true);
                ticker.Info.FeedsEx.Remove(FeedOf(ticker, q.FeedId));
                foreach (var message in messages.Values.Where(m => m.FeedId == q.FeedId).ToList())
                    messages.Remove(message.MessageId);
                Changed(ticker);
                r.Result = Ex(ticker);
            });
            On<RPCFeedPostMessageRequest, RPCFeedPostMessageResponse>((q, r) =>
            {
                var ticker = Member(q, false);
                var feed = FeedOf(ticker, q.FeedId);
                var message = new RPCMessage
                {
                    MessageId = NextId(), TickerId = q.TickerId, FeedId = q.FeedId, TimeKey = RPCMessage.TimeKeyNow,
                    Title = q.Title, Message = q.Message, TimeStamp = Now, Image = q.Image, ImageCopyright = q.ImageCopyright,
                    Url = q.Url, TickerRevision = ticker.Info.Revision, ExternalId = NextId(),
                };
                messages[message.MessageId] = message;
                feed.LastAccess = DateTime.UtcNow;
                var push = new PushRemoteMessage
                {
                    MessageId = message.MessageId, TickerId = message.TickerId, FeedId = message.FeedId, TimeKey = message.TimeKey,
                    Message = message.Message, Prefix = feed.Prefix, TickerName = ticker.Info.Name,
                    TickerLogo = ticker.Info.Logo == null ? null : Convert.ToBase64String(ticker.Info.Logo.Info),
                };
                foreach (var device in devices.Values.Where(d => d.Notifications.Contains(q.FeedId)))
                {
                    Push(device, push);
                    StatsOf(message.MessageId).PushCount++;
                }
                r.Result = new BoolResult();
            });
            On<RPCFeedDeleteMessageRequest, RPCFeedDeleteMessageResponse>((q, r) =>
            {
                Member(q, false);
                if (MessageOf(q.MessageId).TickerId != q.TickerId)
                    throw new Refused(ErrorCode.NoPermission);
                messages.Remove(q.MessageId);
                r.Result = new BoolResult();
            });
            On<RPCFeedMessageReachRequest, RPCFeedMessageReachResponse>((q, r) =>
            {
                Member(q, false);
                if (MessageOf(q.MessageId).TickerId != q.TickerId)
                    throw new Refused(ErrorCode.NoPermission);
                r.Result = StatsOf(q.MessageId);
            });
        }
    }
}
