// Stands in for the app's backend: its state (devices, users, tickers, messages, ...) kept in memory.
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
        class Device
        {
            public RPCDeviceEx Info;
            public string Language;
            public string Country;
            public long DoNotDisturbUntil;
            /// <summary>
            /// Subscribed channels per ticker.
            /// </summary>
            public Dictionary<long, HashSet<long>> Subscriptions = new Dictionary<long, HashSet<long>>();
            public HashSet<long> Notifications = new HashSet<long>();
            public HashSet<long> Favourites = new HashSet<long>();
            public HashSet<long> Viewed = new HashSet<long>();
            /// <summary>
            /// Messages pushed while do-not-disturb is on, sent once it ends.
            /// </summary>
            public List<RemoteMessage> Held = new List<RemoteMessage>();
        }

        class User
        {
            public RPCUser Info;
            public long ResetToken;
            public Dictionary<long, RPCCloudDevice> CloudDevices = new Dictionary<long, RPCCloudDevice>();
            public Dictionary<long, HashSet<long>> CloudSubscriptions = new Dictionary<long, HashSet<long>>();
            public HashSet<long> CloudNotifications = new HashSet<long>();
            public HashSet<long> CloudFavourites = new HashSet<long>();
            public List<RPCCloudSyncData.RPCCloudSyncItem> SyncLog = new List<RPCCloudSyncData.RPCCloudSyncItem>();
        }

        class Ticker
        {
            public RPCTickerEx Info;
            /// <summary>
            /// API tokens per user.
            /// </summary>
            public Dictionary<long, string> Tokens = new Dictionary<long, string>();
        }

        readonly Dictionary<long, Device> devices = new Dictionary<long, Device>();
        readonly Dictionary<long, User> users = new Dictionary<long, User>();
        readonly Dictionary<string, long> sessions = new Dictionary<string, long>();
        readonly Dictionary<long, Ticker> tickers = new Dictionary<long, Ticker>();
        readonly SortedDictionary<long, RPCMessage> messages = new SortedDictionary<long, RPCMessage>();
        readonly Dictionary<long, RPCMessageStats> stats = new Dictionary<long, RPCMessageStats>();
        readonly Dictionary<string, Queue<byte[]>> pushes = new Dictionary<string, Queue<byte[]>>();

        /// <summary>
        /// Ids grow from the start time, so ids the app kept from an earlier run stay below new ones.
        /// </summary>
        long lastId = DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond;

        long NextId()
        {
            return ++lastId;
        }

        static long Now
        {
            get { return Helper.UnixTimeStampUtcNow; }
        }

        static string Key(byte[] data)
        {
            return Convert.ToBase64String(data ?? new byte[0]);
        }

        static bool Same(string a, string b)
        {
            return !string.IsNullOrEmpty(a) && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A device the server gave out; one it doesn't know (kept by the app from an earlier run)
        /// is taken on with its session.
        /// </summary>
        Device DeviceOf(RPCDevice device)
        {
            if (device == null || device.DeviceId <= 0 || device.SessionId == null)
                throw new Refused(ErrorCode.DeviceSessionInvalid);
            Device known;
            if (!devices.TryGetValue(device.DeviceId, out known))
                devices[device.DeviceId] = known = new Device { Info = new RPCDeviceEx { DeviceId = device.DeviceId, SessionId = device.SessionId } };
            if (Key(known.Info.SessionId) != Key(device.SessionId))
                throw new Refused(ErrorCode.DeviceSessionInvalid);
            return known;
        }

        User UserOf(long userId, RPCSession session)
        {
            long id;
            if (session == null || !sessions.TryGetValue(Key(session.Id), out id) || id != userId)
                throw new Refused(ErrorCode.UserSessionInvalid);
            return users[id];
        }

        /// <summary>
        /// The user when the request carries a session, else null.
        /// </summary>
        User UserOrNone(long userId, RPCSession session)
        {
            return userId > 0 && session != null ? UserOf(userId, session) : null;
        }

        RPCUserResult NewSession(User user)
        {
            var session = new RPCSession { Id = RandomNumberGenerator.GetBytes(16) };
            sessions[Key(session.Id)] = user.Info.UserId;
            return new RPCUserResult
            {
                User = new RPCUser { UserId = user.Info.UserId, Name = user.Info.Name, Email = user.Info.Email },
                Session = session,
                CurrentAnnouncementId = LatestAnnouncement(user.Info.UserId),
            };
        }

        User FindUser(string nameOrMail)
        {
            return users.Values.FirstOrDefault(u => Same(u.Info.Name, nameOrMail) || Same(u.Info.Email, nameOrMail));
        }

        Ticker TickerOf(long tickerId)
        {
            Ticker ticker;
            if (!tickers.TryGetValue(tickerId, out ticker))
                throw new Refused(ErrorCode.TickerNotFound);
            return ticker;
        }

        /// <summary>
        /// The ticker of a ticker request whose user is one of its members (its admin when asked).
        /// </summary>
        Ticker Member(RPCTickerRequestBase request, bool admin, out User user)
        {
            user = UserOf(request.UserId, request.Session);
            var ticker = TickerOf(request.TickerId);
            var role = RoleOf(ticker, user.Info.UserId);
            if (role == null || (admin && role != RPCTickerUser.AdminRole))
                throw new Refused(ErrorCode.NoPermission);
            return ticker;
        }

        Ticker Member(RPCTickerRequestBase request, bool admin)
        {
            User user;
            return Member(request, admin, out user);
        }

        static string RoleOf(Ticker ticker, long userId)
        {
            var member = ticker.Info.UsersEx.FirstOrDefault(u => u.UserId == userId);
            return member == null ? null : member.Role;
        }

        RPCFeedEx FeedOf(Ticker ticker, long feedId)
        {
            var feed = ticker.Info.FeedsEx.FirstOrDefault(f => f.FeedId == feedId);
            if (feed == null)
                throw new Refused(ErrorCode.FeedNotFound);
            return feed;
        }

        RPCMessage MessageOf(long messageId)
        {
            RPCMessage message;
            if (!messages.TryGetValue(messageId, out message))
                throw new Refused(ErrorCode.MessageNotFound);
            return message;
        }

        RPCMessageStats StatsOf(long messageId)
        {
            RPCMessageStats result;
            if (!stats.TryGetValue(messageId, out result))
                stats[messageId] = result = new RPCMessageStats { HasStats = true };
            return result;
        }

        /// <summary>
        /// The ticker as its members see it, with the public channel list and subscriber count
        /// brought up to date.
        /// </summary>
        RPCTickerEx Ex(Ticker ticker)
        {
            var info = ticker.Info;
            info.FeedsEx = info.FeedsEx.OrderBy(f => f.SortOrder).ToList();
            info.Feeds = info.FeedsEx.Select(f => new RPCFeed { FeedId = f.FeedId, Name = f.Name, Description = f.Description, MatureContent = f.MatureContent, LastAccess = f.LastAccess }).ToList();
            info.Subscriptions = devices.Values.Count(d => d.Subscriptions.ContainsKey(info.TickerId) && d.Subscriptions[info.TickerId].Count > 0);
            foreach (var member in info.UsersEx)
                member.HasToken = ticker.Tokens.ContainsKey(member.UserId);
            return info;
        }

        /// <summary>
        /// The ticker as everyone sees it.
        /// </summary>
        RPCTicker Public(Ticker ticker)
        {
            var info = Ex(ticker);
            return new RPCTicker
            {
                TickerId = info.TickerId, Name = info.Name, Identifier = info.Identifier, Description = info.Description,
                Url = info.Url, Timestamp = info.Timestamp, Logo = info.Logo, Subscriptions = info.Subscriptions,
                Revision = info.Revision, Category = info.Category, Imprint = info.Imprint, Visibility = info.Visibility,
                Replacement = info.Replacement, Feeds = info.Feeds,
            };
        }

        List<RPCTicker> Publics(IEnumerable<long> tickerIds)
        {
            return tickerIds.Distinct().Where(tickers.ContainsKey).Select(id => Public(tickers[id])).ToList();
        }

        void Changed(Ticker ticker)
        {
            ticker.Info.Revision++;
        }

        void Push(Device device, RemoteMessage message)
        {
            var pushId = device.Info.PushId;
            if (string.IsNullOrEmpty(pushId))
                return;
            if (message is PushRemoteMessage && device.DoNotDisturbUntil >= Now)
            {
                device.Held.Add(message);
                return;
            }
            Queue<byte[]> queue;
            if (!pushes.TryGetValue(pushId, out queue))
                pushes[pushId] = queue = new Queue<byte[]>();
            queue.Enqueue(message.Pack());
        }
    }
}
