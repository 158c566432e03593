// Stands in for the app's backend: timelines, favourites, trend counts and data files, explore and search.
using System;
using System.Collections.Generic;
using System.Linq;
using telvelio.shared;
using telvelio.shared.RPC;

namespace telvelio.server
{
    partial class Backend
    {
        const int PageSize = 50;
        const int TopCount = 5;
        /// <summary>
        /// Trend keys are five minutes; a trend counts the day before its key.
        /// </summary>
        const int TrendWindow = 288;

        /// <summary>
        /// Taps counted per country and trend key: message id to count.
        /// </summary>
        readonly Dictionary<(CountryCodes, int), Dictionary<long, int>> trends = new Dictionary<(CountryCodes, int), Dictionary<long, int>>();

        void RegisterTimeLine()
        {
            On<RPCTimeLineGetMessagesRequest, RPCTimeLineGetMessagesResponse>((q, r) =>
            {
                var device = DeviceOf(q.Device);
                var feeds = new HashSet<long>(device.Subscriptions.Values.SelectMany(f => f));
                var subscribed = messages.Values.Where(m => feeds.Contains(m.FeedId));
                int end = q.Older && q.LatestMessageId > 0 && q.LatestMessageId < q.TimeKey ? (int)q.LatestMessageId : q.TimeKey;
                var list = q.Older
                    ? subscribed.Where(m => m.TimeKey <= q.TimeKey && m.TimeKey >= end).Reverse().ToList()
                    : subscribed.Where(m => m.MessageId > q.LatestMessageId).Reverse().ToList();
                var complete = list.Count <= PageSize;
                // A page ends with a whole window: the app asks for older messages by window only.
                list = list.TakeWhile((m, i) => i < PageSize || m.TimeKey == list[PageSize - 1].TimeKey).ToList();
                var result = new RPCTimeLineGetMessagesResult { MessageId = list.Select(m => m.MessageId).DefaultIfEmpty(q.LatestMessageId).Max() };
                var oldest = list.Select(m => m.TimeKey).DefaultIfEmpty(q.TimeKey).Min();
                foreach (var segment in list.GroupBy(m => m.TimeKey))
                    result.TimeLines.Add(new RPCTimeLineSegment { TimeKey = segment.Key, Complete = true, Messages = segment.ToList() });
                for (int key = q.TimeKey; q.Older && key >= (complete ? end : oldest); key = RPCMessage.ChangeTimeKey(key, -1))
                    if (!result.TimeLines.Any(s => s.TimeKey == key))
                        result.TimeLines.Add(new RPCTimeLineSegment { TimeKey = key, Complete = true });
                r.Result = result;
                r.CurrentTrendTimeKey = RPCTrendData.CurrentTimeKey(0);
            });
            On<RPCTimeLineGetFeedMessagesRequest, RPCTimeLineGetFeedMessagesResponse>((q, r) =>
            {
                DeviceOf(q.Device);
                r.Result = new ListResult<RPCMessage>(messages.Values.Where(m => m.FeedId == q.FeedId).Reverse().Take(PageSize).ToList());
            });
            On<RPCTimeLineGetMessageWithExternalIdRequest, RPCTimeLineGetMessageResponse>((q, r) =>
            {
                DeviceOf(q.Device);
                r.Result = messages.Values.FirstOrDefault(m => m.MessageId == q.MessageId || m.ExternalId == q.MessageId);
                if (r.Result == null)
                    throw new Refused(ErrorCode.MessageNotFound);
            });
            On<RPCTimeLineFavouriteRequestV2, RPCAnnouncementsResponse>((q, r) =>
            {
                var device = DeviceOf(q.Device);
                var message = MessageOf(q.MessageId);
                var user = UserOrNone(q.UserId, q.Session);
                if (q.IsFavourite ? device.Favourites.Add(q.MessageId) : device.Favourites.Remove(q.MessageId))
                    message.FavoriteCount += q.IsFavourite ? 1 : -1;
                if (user != null && (q.IsFavourite ? user.CloudFavourites.Add(q.MessageId) : user.CloudFavourites.Remove(q.MessageId)))
                    Log(user, q.IsFavourite ? RPCCloudSyncType.AddFavorite : RPCCloudSyncType.RemoveFavorite, message.TickerId, message.MessageId);
                r.Result = Changes(user, device, q.LatestAnnouncementId, q.LatestSyncId);
            });

            On<RPCTrendCurrentTimeKeyRequest, RPCTrendCurrentTimeKeyResponse>((q, r) =>
            {
                DeviceOf(q.Device);
                r.Result = new LongResult(RPCTrendData.CurrentTimeKey(0));
            });
            On<RPCTrendDetailRequest, RPCTrendResponse>((q, r) => Count(q, false));
            On<RPCTrendLinkRequest, RPCTrendResponse>((q, r) => Count(q, true));
            On<RPCTrendImageRequest, RPCTrendResponse>((q, r) => Count(q, true));
            On<RPCTrendFavoriteRequest, RPCTrendResponse>((q, r) => Count(q, true));

            On<RPCExploreOverviewRequestV3, RPCExploreOverviewResponse>((q, r) =>
            {
                var device = DeviceOf(q.Device);
                var overview = new RPCExploreOverview { Category = q.Category, Sections = new List<RPCExploreSection>() };
                foreach (RPCExploreSectionType type in Enum.GetValues(typeof(RPCExploreSectionType)))
                {
                    var top = Section(device, type, q.Category).Take(TopCount).ToList();
                    if (top.Count > 0)
                        overview.Sections.Add(new RPCExploreSection { SectionType = type, Heading = type.ToString(), TopTickers = top });
                }
                r.Result = overview;
            });
            On<RPCExploreListRequestV3, RPCExploreListResponse>((q, r) =>
            {
                var device = DeviceOf(q.Device);
                r.Result = new ListResult<RPCTicker>(Section(device, q.SectionType, q.Category).Take(q.TopTickersOnly ? TopCount : PageSize).ToList());
            });
            On<RPCExploreSearchTickerRequestV2, RPCExploreSearchTickerResponse>((q, r) =>
            {
                DeviceOf(q.Device);
                var found = Listed(q.Category, RPCTickerVisibility.HideFromSearch)
                    .Where(t => q.IncludeAdultContent || !RPCTicker.HasAdultContent(t.Info))
                    .Where(t => new[] { t.Info.Name, t.Info.Identifier, t.Info.Description }.Any(text => text != null && text.IndexOf(q.Query, StringComparison.OrdinalIgnoreCase) >= 0));
                r.Result = new ListResult<RPCTicker>(found.Take(PageSize).Select(Public).ToList());
            });
        }

        /// <summary>
        /// Counts a tap into the trend of the device's country and into the message's reach.
        /// </summary>
        void Count(RPCTrendRequestBase q, bool interaction)
        {
            var device = DeviceOf(q.Device);
            var message = MessageOf(q.MessageId);
            var key = (q.CountryCode, RPCTrendData.CurrentTimeKey(0));
            Dictionary<long, int> counts;
            if (!trends.TryGetValue(key, out counts))
                trends[key] = counts = new Dictionary<long, int>();
            counts[q.MessageId] = counts.GetValueOrDefault(q.MessageId) + 1;
            if (interaction)
                StatsOf(q.MessageId).Interactions++;
            else
            {
                StatsOf(q.MessageId).Impressions++;
                device.Viewed.Add(message.TickerId);
            }
        }

        /// <summary>
        /// Messages by their taps in the day up to a trend key, most tapped first.
        /// </summary>
        Dictionary<long, int> Trend(CountryCodes? country, int timeKey)
        {
            var sums = new Dictionary<long, int>();
            foreach (var pair in trends.Where(t => (country == null || t.Key.Item1 == country) && t.Key.Item2 <= timeKey && t.Key.Item2 > timeKey - TrendWindow))
                foreach (var count in pair.Value.Where(c => messages.ContainsKey(c.Key)))
                    sums[count.Key] = sums.GetValueOrDefault(count.Key) + count.Value;
            return sums;
        }

        /// <summary>
        /// The data file "country.timeKey.2[.excerpt].class"; no result while nothing was tapped.
        /// </summary>
        RPCTrendDataResponse TrendData(string[] name)
        {
            int country, timeKey;
            var response = new RPCTrendDataResponse { CurrentTimeKey = RPCTrendData.CurrentTimeKey(0) };
            if (name.Length < 3 || !int.TryParse(name[0], out country) || !int.TryParse(name[1], out timeKey))
                return response;
            var top = Trend((CountryCodes)country, timeKey)
                .Where(m => (tickers[messages[m.Key].TickerId].Info.Visibility & RPCTickerVisibility.HideFromTrending) == 0)
                .OrderByDescending(m => m.Value).Take(name.Contains("excerpt") ? TopCount : PageSize).ToList();
            if (top.Count > 0)
                response.Result = new RPCTrendDataResult
                {
                    TimeKey = timeKey,
                    TrendData = top.Select(m => new RPCTrendData { Message = messages[m.Key], Ticker = Public(tickers[messages[m.Key].TickerId]) }).ToList(),
                };
            return response;
        }

        IEnumerable<Ticker> Listed(RPCTickerCategory category, RPCTickerVisibility hidden)
        {
            return tickers.Values.Where(t => (t.Info.Visibility & hidden) == 0 && (category == RPCTickerCategory.None || t.Info.Category == category));
        }

        /// <summary>
        /// The tickers of an explore section, computed from the tickers, their messages, the taps and
        /// the device's views.
        /// </summary>
        IEnumerable<RPCTicker> Section(Device device, RPCExploreSectionType type, RPCTickerCategory category)
        {
            var listed = Listed(category, RPCTickerVisibility.HideFromExplore).Select(Public).ToList();
            var latest = messages.Values.GroupBy(m => m.TickerId).ToDictionary(g => g.Key, g => g.Max(m => m.TimeStamp));
            var trending = Trend(null, RPCTrendData.CurrentTimeKey(0)).GroupBy(m => messages[m.Key].TickerId).ToDictionary(g => g.Key, g => g.Sum(m => m.Value));
            switch (type)
            {
                case RPCExploreSectionType.Highlights:
                    return listed.Where(t => latest.ContainsKey(t.TickerId)).OrderByDescending(t => latest[t.TickerId]);
                case RPCExploreSectionType.New:
                    return listed.OrderByDescending(t => t.Timestamp);
                case RPCExploreSectionType.NewAndPopular:
                    return listed.Where(t => t.Subscriptions > 0 && t.Timestamp > Now - (long)TimeSpan.FromDays(30).TotalSeconds).OrderByDescending(t => t.Subscriptions);
                case RPCExploreSectionType.Popular:
                    return listed.Where(t => t.Subscriptions > 0).OrderByDescending(t => t.Subscriptions);
                case RPCExploreSectionType.Trending:
                    return listed.Where(t => trending.ContainsKey(t.TickerId) && (t.Visibility & RPCTickerVisibility.HideFromTrending) == 0).OrderByDescending(t => trending[t.TickerId]);
                case RPCExploreSectionType.BasedOnYourViews:
                    var categories = new HashSet<RPCTickerCategory>(device.Viewed.Where(tickers.ContainsKey).Select(id => tickers[id].Info.Category));
                    return listed.Where(t => categories.Contains(t.Category) && !device.Viewed.Contains(t.TickerId) && device.Subscriptions.GetValueOrDefault(t.TickerId, new HashSet<long>()).Count == 0);
            }
            return new RPCTicker[0];
        }
    }
}
