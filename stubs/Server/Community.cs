// Stands in for the app's backend: feedback, announcements, cloud sync, upload tokens and media.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using telvelio.shared;
using telvelio.shared.RPC;

namespace telvelio.server
{
    partial class Backend
    {
        static readonly TimeSpan FeedbackInterval = TimeSpan.FromSeconds(30);

        readonly List<RPCFeedback> feedbacks = new List<RPCFeedback>();
        readonly List<RPCAnnouncement> announcements = new List<RPCAnnouncement>();
        readonly Dictionary<string, long> uploadTokens = new Dictionary<string, long>();
        readonly Dictionary<string, byte[]> media = new Dictionary<string, byte[]>();

        void RegisterCommunity()
        {
            On<RPCFeedbackCreateRequest, RPCFeedbackCreateResponse>((q, r) =>
            {
                var device = DeviceOf(q.Device);
                var ticker = TickerOf(q.TickerId);
                var user = UserOrNone(q.UserId, q.Session);
                if (feedbacks.Any(f => f.DeviceId == device.Info.DeviceId && f.MessageTimestamp > Now - (long)FeedbackInterval.TotalSeconds))
                    throw new Refused(ErrorCode.FeedbackSpamProtection);
                var feedback = new RPCFeedback
                {
                    FeedbackId = NextId(), TickerId = q.TickerId, DeviceId = device.Info.DeviceId, UserId = user == null ? 0 : user.Info.UserId,
                    Message = q.Message, MessageTimestamp = Now, UserName = q.Name,
                };
                feedbacks.Add(feedback);
                foreach (var member in ticker.Info.UsersEx.Where(u => u.Role == RPCTickerUser.AdminRole))
                    Announce(member.UserId, RPCAnnouncementType.NewFeedback, q.TickerId, feedback.FeedbackId, q.Name);
                r.Result = feedback;
            });
            On<RPCFeedbackListRequest, RPCFeedbackListResponse>((q, r) =>
            {
                var device = DeviceOf(q.Device);
                var ticker = TickerOf(q.TickerId);
                var user = UserOrNone(q.UserId, q.Session);
                var member = user != null && RoleOf(ticker, user.Info.UserId) != null;
                var list = feedbacks.Where(f => f.TickerId == q.TickerId && f.FeedbackId < q.LastFeedbackId)
                    .Where(f => member || f.Visible || f.DeviceId == device.Info.DeviceId || (user != null && f.UserId == user.Info.UserId));
                r.Result = new ListResult<RPCFeedback>(list.Reverse().Take(PageSize).ToList());
            });
            On<RPCFeedbackReplyRequest, RPCFeedbackReplyResponse>((q, r) =>
            {
                var user = UserOf(q.UserId, q.Session);
                var feedback = FeedbackOf(q.FeedbackId, q.TickerId);
                if (RoleOf(TickerOf(q.TickerId), user.Info.UserId) != RPCTickerUser.AdminRole)
                    throw new Refused(ErrorCode.NoPermission);
                feedback.Reply = q.Reply;
                feedback.ReplyTimestamp = Now;
                feedback.Visible = q.Visible;
                if (feedback.UserId > 0)
                    Announce(feedback.UserId, RPCAnnouncementType.FeedbackReply, q.TickerId, feedback.FeedbackId, q.Reply);
                r.Result = feedback;
            });
            On<RPCFeedbackDeleteRequest, RPCFeedbackDeleteResponse>((q, r) =>
            {
                var user = UserOf(q.UserId, q.Session);
                var feedback = FeedbackOf(q.FeedbackId, q.TickerId);
                if (feedback.UserId != user.Info.UserId && feedback.DeviceId != DeviceOf(q.Device).Info.DeviceId && RoleOf(TickerOf(q.TickerId), user.Info.UserId) != RPCTickerUser.AdminRole)
                    throw new Refused(ErrorCode.NoPermission);
                feedbacks.Remove(feedback);
                r.Result = new BoolResult();
            });

            On<RPCAnnouncementsQueryRequest, RPCAnnouncementsResponse>((q, r) =>
            {
                var user = UserOf(q.UserId, q.Session);
                r.Result = Changes(user, q.Device == null ? null : DeviceOf(q.Device), q.LocalAnnouncementId, q.LatestSyncId);
            });
            On<RPCAnnouncementsListRequest, RPCAnnouncementsListResponse>((q, r) =>
            {
                var user = UserOf(q.UserId, q.Session);
                r.Result = new ListResult<RPCAnnouncement>(announcements
                    .Where(a => a.Receiver == user.Info.UserId && a.AnnoucementId >= q.MinIndex && a.AnnoucementId <= q.MaxIndex)
                    .Reverse().Take(PageSize).ToList());
            });

            On<RPCCloudDataRequest, RPCCloudDataResponse>((q, r) =>
            {
                var user = UserOf(q.UserId, q.Session);
                r.Result = CloudData(LatestSync(user), q.IncludeTickers ? user.CloudSubscriptions.Keys : new long[0], user.CloudSubscriptions, user.CloudNotifications, user.CloudFavourites);
            });
            On<RPCCloudEnableRequest, RPCBoolResponse>((q, r) =>
            {
                var user = UserOf(q.UserId, q.Session);
                var device = DeviceOf(q.Device);
                user.CloudDevices[device.Info.DeviceId] = new RPCCloudDevice
                {
                    UserId = user.Info.UserId, DeviceId = device.Info.DeviceId, TimeStamp = Now,
                    OS = string.IsNullOrEmpty(q.OS) ? device.Info.OS : q.OS, Name = string.IsNullOrEmpty(q.DeviceName) ? device.Info.OSVersion : q.DeviceName,
                };
                foreach (var item in q.MissingSubscriptions.Concat(q.NewSubscriptions).Where(i => tickers.ContainsKey(i.TickerId)))
                {
                    HashSet<long> feeds;
                    if (!user.CloudSubscriptions.TryGetValue(item.TickerId, out feeds))
                        user.CloudSubscriptions[item.TickerId] = feeds = new HashSet<long>();
                    foreach (var feedId in item.SubscriptionList.Where(feeds.Add))
                        Log(user, RPCCloudSyncType.AddFeedSubscription, item.TickerId, feedId);
                    foreach (var feedId in item.NotificationList.Where(user.CloudNotifications.Add))
                        Log(user, RPCCloudSyncType.AddFeedNotification, item.TickerId, feedId);
                }
                // Each synced device, this one too, holds the cloud's subscriptions, as their apps merge them in.
                foreach (var synced in Synced(user))
                {
                    foreach (var pair in user.CloudSubscriptions)
                    {
                        HashSet<long> feeds;
                        if (!synced.Subscriptions.TryGetValue(pair.Key, out feeds))
                            synced.Subscriptions[pair.Key] = feeds = new HashSet<long>();
                        feeds.UnionWith(pair.Value);
                    }
                    synced.Notifications.UnionWith(user.CloudNotifications);
                }
                r.Result = new BoolResult();
            });
            On<RPCCloudDisableRequest, RPCBoolResponse>((q, r) =>
            {
                var user = UserOf(q.UserId, q.Session);
                var deviceId = q.DeviceId != 0 ? q.DeviceId : DeviceOf(q.Device).Info.DeviceId;
                r.Result = new BoolResult(user.CloudDevices.Remove(deviceId));
                if (r.Result.Success)
                    Announce(user.Info.UserId, RPCAnnouncementType.CloudRemoveDevice, deviceId, 0, null);
            });
            On<RPCCloudDeviceListRequest, RPCCloudDeviceListResponse>((q, r) =>
            {
                r.Result = new ListResult<RPCCloudDevice>(UserOf(q.UserId, q.Session).CloudDevices.Values.ToList());
            });
            On<RPCCloudDeviceRenameRequest, RPCBoolResponse>((q, r) =>
            {
                RPCCloudDevice device;
                if (!UserOf(q.UserId, q.Session).CloudDevices.TryGetValue(q.DeviceId, out device))
                    throw new Refused(ErrorCode.BadRequest);
                device.Name = q.NewName;
                r.Result = new BoolResult();
            });
            On<RPCCloudSyncDataRequest, RPCCloudSyncDataResponse>((q, r) =>
            {
                var user = UserOf(q.UserId, q.Session);
                var items = user.SyncLog.Where(i => i.SyncId > q.LatestSyncId).ToList();
                r.Result = new RPCCloudSyncData { TickerList = Publics(items.Select(i => i.TickerId)), SyncList = items, FavouritesList = Favourites(items) };
            });

            On<RPCUploadTokenRequest, RPCUploadTokenResponse>((q, r) =>
            {
                Member(q, false);
                r.TokenData = RandomNumberGenerator.GetBytes(16);
                uploadTokens[Key(r.TokenData)] = q.TickerId;
            });
            On<RPCUploadImageRequest, RPCUploadImageResponse>((q, r) =>
            {
                if (!uploadTokens.Remove(Key(q.TokenData)))
                    throw new Refused(ErrorCode.NoPermission);
                if (q.Data == null || (q.TargetType != RPCMediaType.JPG && q.TargetType != RPCMediaType.PNG))
                    throw new Refused(ErrorCode.InvalidImage);
                var info = RandomNumberGenerator.GetBytes(16);
                info[12] = info[13] = 0;
                info[14] = (byte)q.TargetOptions;
                info[15] = (byte)q.TargetType;
                media["0/" + RPCMedia.GetPath(info)] = q.Data;
                if ((q.TargetOptions & RPCMediaOptions.SMALLPREVIEW) != 0)
                    media["0/" + RPCMedia.GetPreviewPath(info)] = q.Data;
                r.Result = new RPCMedia { Info = info };
            });
        }

        RPCFeedback FeedbackOf(long feedbackId, long tickerId)
        {
            var feedback = feedbacks.FirstOrDefault(f => f.FeedbackId == feedbackId && f.TickerId == tickerId);
            if (feedback == null)
                throw new Refused(ErrorCode.BadRequest);
            return feedback;
        }

        void Announce(long receiver, RPCAnnouncementType type, long externalId1, long externalId2, string payload)
        {
            announcements.Add(new RPCAnnouncement(receiver, type) { AnnoucementId = NextId(), Timestamp = Now, ExternalId1 = externalId1, ExternalId2 = externalId2, Payload = payload });
        }

        long LatestAnnouncement(long receiver)
        {
            return receiver <= 0 ? 0 : announcements.Where(a => a.Receiver == receiver).Select(a => a.AnnoucementId).DefaultIfEmpty(0).Max();
        }

        List<RPCMessage> Favourites(IEnumerable<RPCCloudSyncData.RPCCloudSyncItem> items)
        {
            return items.Where(i => i.SyncType == RPCCloudSyncType.AddFavorite && messages.ContainsKey(i.ObjectId)).Select(i => messages[i.ObjectId]).ToList();
        }

        /// <summary>
        /// What a user's device has not seen: announcements after one id and, for a device in the
        /// user's cloud, sync items after another.
        /// </summary>
        RPCAnnouncementsResult Changes(User user, Device device, long latestAnnouncementId, long latestSyncId)
        {
            var result = new RPCAnnouncementsResult { Annoucements = new List<RPCAnnoucementQuery>(), SyncItems = new List<RPCCloudSyncData.RPCCloudSyncItem>(), FavouritesList = new List<RPCMessage>() };
            if (user == null)
                return result;
            result.Annoucements = announcements.Where(a => a.Receiver == user.Info.UserId && a.AnnoucementId > latestAnnouncementId)
                .Select(a => new RPCAnnoucementQuery { AnnouncementId = a.AnnoucementId, AnnouncementType = a.Type, ExternalId1 = a.ExternalId1 }).ToList();
            if (device != null && user.CloudDevices.ContainsKey(device.Info.DeviceId))
                result.SyncItems = user.SyncLog.Where(i => i.SyncId > latestSyncId).ToList();
            result.FavouritesList = Favourites(result.SyncItems);
            return result;
        }
    }
}
