// Stands in for the app's backend: devices, their subscriptions, users and sessions.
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
        static readonly TimeSpan DoNotDisturbTime = TimeSpan.FromHours(8);

        void RegisterUsers()
        {
            On<RPCDeviceHelloRequest, RPCDeviceHelloResponse>((q, r) =>
            {
                if (q.Device == null)
                    throw new Refused(ErrorCode.BadRequest);
                Device device;
                if (!devices.TryGetValue(q.Device.DeviceId, out device) || Key(device.Info.SessionId) != Key(q.Device.SessionId))
                {
                    q.Device.DeviceId = NextId();
                    q.Device.SessionId = RandomNumberGenerator.GetBytes(RPCDevice.SessionIdLength);
                    devices[q.Device.DeviceId] = device = new Device();
                }
                device.Info = q.Device;
                device.Language = q.LanguageCode;
                device.Country = q.CountryCode;
                r.Result = q.Device;
            });
            On<RPCDeviceGetTickerRequest, RPCDeviceGetTickerResponse>((q, r) =>
            {
                DeviceOf(q.Device);
                var ticker = q.TickerId > 0 ? TickerOf(q.TickerId) : tickers.Values.FirstOrDefault(t => Same(t.Info.Identifier, q.TickerIdentifier));
                if (ticker == null)
                    throw new Refused(ErrorCode.TickerNotFound);
                r.Result = Public(ticker);
            });
            On<RPCDeviceGetTickerListRequest, RPCDeviceGetTickerListResponse>((q, r) =>
            {
                DeviceOf(q.Device);
                r.Result = new ListResult<RPCTicker>(Publics(q.TickerIds ?? new HashSet<long>()));
            });
            On<RPCDeviceCrashDumpRequest, RPCDeviceCrashDumpResponse>((q, r) =>
            {
                foreach (var dump in q.CrashDumps ?? new List<RPCCrashDump>())
                    Console.WriteLine("crash on device " + dump.DeviceId + " (" + dump.Os + " " + dump.OsVersion + "): " + dump.Exception);
                r.Result = new BoolResult();
            });
            On<RPCDeviceCheckPushRequest, RPCDeviceCheckPushResponse>((q, r) =>
            {
                var device = DeviceOf(q.Device);
                if (q.SendPushNotification)
                    Push(device, new PushTestRemoteMessage { PushId = device.Info.PushId, Platform = device.Info.OS });
                r.Result = new RPCCheckPushResult { PushId = device.Info.PushId };
            });
            On<RPCDeviceDoNotDisturbRequest, RPCDeviceDoNotDisturbResponse>((q, r) =>
            {
                var device = DeviceOf(q.Device);
                if (q.Enable)
                    device.DoNotDisturbUntil = Now + (long)DoNotDisturbTime.TotalSeconds;
                else if (q.Disable || device.DoNotDisturbUntil < Now)
                    device.DoNotDisturbUntil = 0;
                r.Result = new RPCDoNotDisturbResult { TimeoutTimestamp = device.DoNotDisturbUntil };
            });
            On<RPCDeviceDataRequest, RPCDeviceDataResponse>((q, r) =>
            {
                var device = DeviceOf(q.Device);
                var user = UserOrNone(q.UserId, q.Session);
                var ids = q.IncludeTickers ? device.Subscriptions.Keys.Concat(q.TickerIds ?? new HashSet<long>()) : new long[0];
                r.Result = CloudData(user == null ? 0 : LatestSync(user), ids, device.Subscriptions, device.Notifications, device.Favourites);
            });
            On<RPCDeviceSubscriptionRequest, RPCAnnouncementsResponse>((q, r) =>
            {
                var device = DeviceOf(q.Device);
                TickerOf(q.TickerId);
                var user = UserOrNone(q.UserId, q.Session);
                Subscribe(device.Subscriptions, device.Notifications, q, null);
                if (q.Sync)
                {
                    Subscribe(user.CloudSubscriptions, user.CloudNotifications, q, user);
                    // The user's synced devices take the change too, as their apps do from the sync items.
                    foreach (var synced in Synced(user))
                        Subscribe(synced.Subscriptions, synced.Notifications, q, null);
                }
                r.Result = Changes(user, device, q.LatestAnnouncementId, q.LatestSyncId);
            });

            On<RPCUserCreateRequest, RPCUserCreateResponse>((q, r) =>
            {
                DeviceOf(q.Device);
                if (users.Values.Any(u => Same(u.Info.Name, q.User.Name)))
                    throw new Refused(ErrorCode.NameInUse);
                if (users.Values.Any(u => Same(u.Info.Email, q.User.Email)))
                    throw new Refused(ErrorCode.EmailInUse);
                var user = new User { Info = new RPCUser { UserId = NextId(), Name = q.User.Name, Password = q.User.Password, Email = q.User.Email } };
                users[user.Info.UserId] = user;
                r.Result = NewSession(user);
            });
            On<RPCUserLoginRequest, RPCUserLoginResponse>((q, r) =>
            {
                DeviceOf(q.Device);
                var user = users.Values.FirstOrDefault(u => Same(u.Info.Name, q.User.Name));
                if (user == null || user.Info.Password != q.User.Password)
                    throw new Refused(ErrorCode.UsernamePasswordMismatch);
                r.Result = NewSession(user);
            });
            On<RPCUserLogoutRequest, RPCUserLogoutResponse>((q, r) =>
            {
                UserOf(q.User.UserId, q.Session);
                sessions.Remove(Key(q.Session.Id));
                r.Result = new BoolResult();
            });
            On<RPCUserGenerateTokenRequest, RPCUserGenerateTokenResponse>((q, r) =>
            {
                UserOf(q.User.UserId, q.Session);
                r.Result = new LongResult(BitConverter.ToInt64(RandomNumberGenerator.GetBytes(8), 0) & long.MaxValue);
            });
            On<RPCUserPasswordLostRequest, RPCUSerPasswordLostResponse>((q, r) =>
            {
                var user = FindUser(q.NameOrMail);
                if (user == null)
                    throw new Refused(ErrorCode.EmailOrUserNotFound);
                user.ResetToken = RandomNumberGenerator.GetInt32(100000, 1000000);
                Console.WriteLine("mail to " + user.Info.Email + ": " + user.Info.Name + ", your password reset token is " + user.ResetToken);
                r.Result = new RPCUserPasswordLostResult { UserId = user.Info.UserId, UserName = user.Info.Name };
            });
            On<RPCUserPasswordResetRequest, RPCUserLoginResponse>((q, r) =>
            {
                User user;
                if (!users.TryGetValue(q.UserId, out user) || !(Same(user.Info.Name, q.Name) || Same(user.Info.Email, q.Name)))
                    throw new Refused(ErrorCode.EmailOrUserNotFound);
                if (user.ResetToken == 0 || user.ResetToken != q.Token)
                    throw new Refused(ErrorCode.ResetTokenMissmatch);
                user.ResetToken = 0;
                r.Result = NewSession(user);
            });
            On<RPCUserChangePasswordRequest, RPCBoolResponse>((q, r) =>
            {
                var user = UserOf(q.User.UserId, q.Session);
                if (user.Info.Password != q.User.Password)
                    throw new Refused(ErrorCode.PasswordInvalid);
                user.Info.Password = q.NewPassword;
                r.Result = new BoolResult();
            });
            On<RPCUserChangeMailRequest, RPCBoolResponse>((q, r) =>
            {
                var user = UserOf(q.User.UserId, q.Session);
                if (user.Info.Password != q.User.Password)
                    throw new Refused(ErrorCode.PasswordInvalid);
                if (users.Values.Any(u => u != user && Same(u.Info.Email, q.NewMail)))
                    throw new Refused(ErrorCode.EmailInUse);
                user.Info.Email = q.NewMail;
                r.Result = new BoolResult();
            });
        }

        /// <summary>
        /// Applies a subscription change to a device's (or a user's cloud) set; for a user it is
        /// logged for the user's other devices.
        /// </summary>
        void Subscribe(Dictionary<long, HashSet<long>> subscriptions, HashSet<long> notifications, RPCDeviceSubscriptionRequest q, User log)
        {
            HashSet<long> feeds;
            if (!subscriptions.TryGetValue(q.TickerId, out feeds))
                subscriptions[q.TickerId] = feeds = new HashSet<long>();
            if (q.RemoveTickerSubscription)
            {
                notifications.ExceptWith(feeds);
                subscriptions.Remove(q.TickerId);
                Log(log, RPCCloudSyncType.RemoveTicker, q.TickerId, 0);
                return;
            }
            if (q.FeedId <= 0)
                return;
            if (q.Subscription)
            {
                if (q.Enable)
                    feeds.Add(q.FeedId);
                else
                {
                    feeds.Remove(q.FeedId);
                    notifications.Remove(q.FeedId);
                }
                Log(log, q.Enable ? RPCCloudSyncType.AddFeedSubscription : RPCCloudSyncType.RemoveFeedSubscription, q.TickerId, q.FeedId);
            }
            if (q.Notification)
            {
                if (q.Enable)
                    notifications.Add(q.FeedId);
                else
                    notifications.Remove(q.FeedId);
                Log(log, q.Enable ? RPCCloudSyncType.AddFeedNotification : RPCCloudSyncType.RemoveFeedNotification, q.TickerId, q.FeedId);
            }
        }

        IEnumerable<Device> Synced(User user)
        {
            return user.CloudDevices.Keys.Where(devices.ContainsKey).Select(id => devices[id]);
        }

        void Log(User user, RPCCloudSyncType type, long tickerId, long objectId)
        {
            if (user != null)
                user.SyncLog.Add(new RPCCloudSyncData.RPCCloudSyncItem { SyncId = NextId(), SyncType = type, TickerId = tickerId, ObjectId = objectId });
        }

        static long LatestSync(User user)
        {
            return user.SyncLog.Count == 0 ? 0 : user.SyncLog[user.SyncLog.Count - 1].SyncId;
        }

        RPCCloudData CloudData(long latestSyncId, IEnumerable<long> tickerIds, Dictionary<long, HashSet<long>> subscriptions, HashSet<long> notifications, HashSet<long> favourites)
        {
            var data = new RPCCloudData { LatestSyncId = latestSyncId, TickerList = Publics(tickerIds) };
            foreach (var pair in subscriptions)
            {
                foreach (var feedId in pair.Value)
                {
                    data.SubscriptionList.Add(new RPCCloudData.Tuple { TickerId = pair.Key, FeedId = feedId });
                    if (notifications.Contains(feedId))
                        data.NotificationList.Add(new RPCCloudData.Tuple { TickerId = pair.Key, FeedId = feedId });
                }
            }
            data.FavouritesList = favourites.Where(messages.ContainsKey).Select(id => messages[id]).ToList();
            return data;
        }
    }
}
