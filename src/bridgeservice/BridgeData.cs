/*
 * Tracks sync state and holds the remaining source configs. A BridgeSyncItem pairs a config with
 * its status, and UrlData gathers the items whose configs yield the same URL, so one fetch result
 * can be written to all of them. HostData gathers those UrlData by URL and keeps a lookup from
 * item Identifier to its UrlData. HostData also carries a busy flag and NextUpdate: a caller
 * claims the host with LockAndUpdateHostData, works through UrlDataList, and releases it with
 * UnlockHostData, which schedules the next run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using telvelio.system;

namespace telvelio.bridgeservice
{
	/// <summary>
	/// Identifier, from the base class, is the key both UrlData and HostData use, so two items with
	/// the same Identifier replace each other there.
	/// </summary>
	class BridgeSyncItem : BridgeSyncItemBase
	{
		public BridgeConfig Config;
		public BridgeSyncStatus Status = new BridgeSyncStatus();
	}

	class BridgeSyncStatus
	{
		public int ErrorCount;
		public int SuccessCount;
		/// <summary>
		/// LastStatus holds the latest result, success or error, while LastError keeps the most
		/// recent error code even after later successes.
		/// </summary>
		public BridgeSyncStatusCode LastStatus;
		public BridgeSyncStatusCode LastError;
		public int LastErrorInfo;
		/// <summary>
		/// Starts at the Unix epoch in UTC.
		/// </summary>
		public DateTime LastAccess = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		public List<string> Links = new List<string>();
	}

	class BuzzFeedConfig : BridgeConfig
	{
		public string SectionName = string.Empty;
		public bool IncludeImage = true;

		public BuzzFeedConfig() : base(BridgeType.BuzzFeed) { }

		private readonly Uri buzzfeedUrl = new Uri("http://www.buzzfeed.com/");

		protected override bool Equals(BridgeConfig config)
		{
			var bfconfig = config as BuzzFeedConfig;
			if (bfconfig == null)
				return false;
			var eq = SectionName == bfconfig.SectionName;
			eq = eq && IncludeImage == bfconfig.IncludeImage;
			return eq;
		}

		public override string GetHost()
		{
			return buzzfeedUrl.Host;
		}

		public override string GetUrl()
		{
			return buzzfeedUrl.AbsoluteUri + SectionName + ".xml";
		}

		public override bool IsValid => !string.IsNullOrEmpty(SectionName);
	}

	class FlickrConfig : BridgeConfig
	{
		private readonly Uri flickrUri = new Uri("http://www.flickr.com/");
		private const string userUrl = "http://api.flickr.com/services/feeds/photos_public.gne?format=rss2&id=";
		private const string groupUrl = "http://api.flickr.com/services/feeds/groups_pool.gne?format=rss2&id=";

		public enum SourceType
		{
			UserId,
			GroupId
		};

		public FlickrConfig() : base(BridgeType.Flickr) { }
		public string UserGroup = string.Empty;
		/// <summary>
		/// Left unset, Type is UserId, the first enum value, so the public photo feed is used.
		/// </summary>
		public SourceType Type;
		public bool IncludeImage = true;

		protected override bool Equals(BridgeConfig config)
		{
			var fconfig = config as FlickrConfig;
			if (fconfig == null)
				return false;
			var equal = UserGroup == fconfig.UserGroup;
			equal = equal && Type == fconfig.Type;
			equal = equal && IncludeImage == fconfig.IncludeImage;
			return equal;
		}

		public override string GetHost()
		{
			return flickrUri.Host;
		}

		/// <summary>
		/// UserGroup is appended, unescaped, to the user or group feed address, chosen by Type.
		/// </summary>
		public override string GetUrl()
		{
			if (Type == SourceType.UserId)
				return userUrl + UserGroup;
			return groupUrl + UserGroup;
		}

		public override bool IsValid => !string.IsNullOrEmpty(UserGroup);
		public static readonly Uri idConverter = new Uri("http://idgettr.com/");
	}

	class PinterestConfig : BridgeConfig
	{
		private readonly Uri pUri = new Uri("https://www.pinterest.com/");
		public string User = string.Empty;
		public string Pinboard = string.Empty;
		public bool IncludeImage = true;

		public PinterestConfig() : base(BridgeType.Pinterest) { }

		protected override bool Equals(BridgeConfig config)
		{
			var pconfig = config as PinterestConfig;
			if (pconfig == null)
				return false;
			var equal = pconfig.User == User;
			equal = equal && pconfig.Pinboard == Pinboard;
			equal = equal && IncludeImage == pconfig.IncludeImage;
			return equal;
		}

		public override string GetHost()
		{
			return pUri.Host;
		}

		public override string GetUrl()
		{
			if (string.IsNullOrEmpty(Pinboard))
				return pUri.AbsoluteUri + User + "/feed.rss";
			return pUri.AbsoluteUri + User + "/" + Pinboard + ".rss";
		}

		public override bool IsValid => !string.IsNullOrEmpty(User);
	}

	class TumblrConfig : BridgeConfig
	{
		public string BlogName = string.Empty;
		public bool IncludeImage = true;

		public TumblrConfig() : base(BridgeType.Tumblr) { }

		private readonly Uri tumblrUrl = new Uri("http://www.tumblr.com/");

		protected override bool Equals(BridgeConfig config)
		{
			var tconfig = config as TumblrConfig;
			if (tconfig == null)
				return false;
			var eq = BlogName == tconfig.BlogName;
			eq = eq && IncludeImage == tconfig.IncludeImage;
			return eq;
		}

		public override string GetHost()
		{
			return tumblrUrl.Host;
		}

		public override string GetUrl()
		{
			return "http://" + BlogName + ".tumblr.com/rss";
		}

		public override bool IsValid => !string.IsNullOrEmpty(BlogName);
	}

	class DeviantArtConfig : BridgeConfig
	{
		private readonly Uri daUri = new Uri("http://www.deviantart.com/");
		public string Name = string.Empty;
		public SourceType Type = SourceType.Gallery;
		public bool IncludeImage = true;

		public enum SourceType
		{
			Gallery,
			Journal
		};

		public DeviantArtConfig() : base(BridgeType.DeviantArt) { }

		private const string galleryUrl = "http://backend.deviantart.com/rss.xml?q=gallery:{0}";
		private const string journalUrl = "http://backend.deviantart.com/rss.xml?q=by:{0}&type=journal";

		protected override bool Equals(BridgeConfig config)
		{
			var daconfig = config as DeviantArtConfig;
			if (daconfig == null)
				return false;
			var equal = daconfig.Name == Name;
			equal = equal && Type == daconfig.Type;
			equal = equal && IncludeImage == daconfig.IncludeImage;
			return equal;
		}

		public override string GetHost()
		{
			return daUri.Host;
		}

		public override string GetUrl()
		{
			if (Type == SourceType.Gallery)
				return string.Format(galleryUrl, Name);
			return string.Format(journalUrl, Name);
		}

		public override bool IsValid => !string.IsNullOrEmpty(Name);
	}

	class InstagramConfig : BridgeConfig
	{
		private readonly Uri baseUrl = new Uri("https://www.instagram.com/");
		public string Account = string.Empty;
		public bool IncludeImage = true;

		public InstagramConfig() : base(BridgeType.Instagram) { }

		protected override bool Equals(BridgeConfig config)
		{
			var iconfig = config as InstagramConfig;
			if (iconfig == null)
				return false;
			var eq = Account == iconfig.Account;
			eq = eq && IncludeImage == iconfig.IncludeImage;
			return eq;
		}

		public override string GetHost()
		{
			return baseUrl.Host;
		}

		public override string GetUrl()
		{
			return baseUrl.AbsoluteUri + Account + "/media/";
		}

		public override bool IsValid => !string.IsNullOrEmpty(Account);
	}

	class FacebookConfig : BridgeConfig
	{
		private readonly Uri baseUrl = new Uri("https://www.facebook.com/");
		public string Account = string.Empty;

		public FacebookConfig() : base(BridgeType.Facebook) { }

		/// <summary>
		/// This class and TwitterConfig reject a whitespace-only Account, while the other configs
		/// reject only empty strings.
		/// </summary>
		public override bool IsValid => !string.IsNullOrWhiteSpace(Account);

		public override string GetHost()
		{
			return baseUrl.Host;
		}

		public override string GetUrl()
		{
			return baseUrl.AbsoluteUri + Account;
		}

		protected override bool Equals(BridgeConfig config)
		{
			var fconfig = config as FacebookConfig;
			if (fconfig == null)
				return false;
			// Account is the only setting, so it is the only field compared.
			return Account == fconfig.Account;
		}
	}

	class TwitterConfig : BridgeConfig
	{
		private readonly Uri baseUrl = new Uri("https://twitter.com/");
		public string Account = string.Empty;

		public TwitterConfig() : base(BridgeType.Twitter) { }

		public override bool IsValid => !string.IsNullOrWhiteSpace(Account);

		public override string GetHost()
		{
			return baseUrl.Host;
		}

		public override string GetUrl()
		{
			return baseUrl.AbsoluteUri + Account;
		}

		protected override bool Equals(BridgeConfig config)
		{
			var tconfig = config as TwitterConfig;
			if (tconfig == null)
				return false;
			return Account == tconfig.Account;
		}
	}

	/// <summary>
	/// Items are keyed by Identifier. Every member that touches the map takes syncLock, so calls on
	/// the same UrlData from different threads do not interleave.
	/// </summary>
	class UrlData
	{
		public UrlData(string url)
		{
			Url = url;
		}

		public string Url { get; private set; }

		private object syncLock = new object();
		private Dictionary<long, BridgeSyncItem> SyncItems = new Dictionary<long, BridgeSyncItem>();

		/// <summary>
		/// Counts one error on every item sharing this URL.
		/// </summary>
		public void SetError(BridgeSyncStatusCode error,int errorInfo)
		{
			lock (syncLock)
			{
				foreach (var entry in SyncItems)
				{
					// LastStatus and LastError both get the code, and LastErrorInfo gets the extra
					// value; SuccessCount is left as it is.
					entry.Value.Status.LastStatus = error;
					entry.Value.Status.ErrorCount++;
					entry.Value.Status.LastError = error;
					entry.Value.Status.LastErrorInfo = errorInfo;
				}
			}
		}

		public void SetSuccess()
		{
			lock (syncLock)
			{
				foreach (var entry in SyncItems)
				{
					// LastError and ErrorCount are kept, so the last failure stays visible after a
					// success.
					entry.Value.Status.LastStatus = BridgeSyncStatusCode.Success;
					entry.Value.Status.SuccessCount++;
				}
			}
		}

		public void AddSyncItem(BridgeSyncItem syncItem)
		{
			lock (syncLock)
			{
				// Indexer assignment replaces an item already stored under the same Identifier
				// instead of throwing.
				SyncItems[syncItem.Identifier] = syncItem;
			}
		}

		public void RemoveSyncItem(BridgeSyncItem syncItem)
		{
			lock (syncLock)
			{
				SyncItems.Remove(syncItem.Identifier);
			}
		}

		public bool Empty()
		{
			lock (syncLock)
			{
				return SyncItems.Count == 0;
			}
		}

		public IEnumerable<BridgeSyncItem> Items
		{
			get
			{
				lock (syncLock)
				{
					// Returns a copied array, so callers can iterate after the lock is released
					// while items are added or removed.
					return SyncItems.Values.ToArray();
				}
			}
		}
	}

	class HostData
	{
		public HostData(string host)
		{
			Host = host;
			// NextUpdate holds BridgeManager.ZeroHour until the first UnlockHostData.
			NextUpdate=BridgeManager.ZeroHour;
		}

		public string Host { get; private set; }

		private Dictionary<string, UrlData> urlDataLookup = new Dictionary<string, UrlData>();
		/// <summary>
		/// Maps each item to the UrlData it was filed under, so it can still be found and removed
		/// after its config yields a different URL.
		/// </summary>
		private Dictionary<long, UrlData> urlDataIdentifierLookup = new Dictionary<long, UrlData>();

		public void AddSyncItem(BridgeSyncItem syncItem)
		{
			lock(dataLock)
			{
				// Re-adding an item first removes its old registration, which moves it when its
				// URL has changed. The nested lock on dataLock works because Monitor locks are
				// reentrant on one thread.
				if (urlDataIdentifierLookup.ContainsKey(syncItem.Identifier))
					RemoveSyncItem(syncItem);

				var config = syncItem.Config;
				UrlData urlData = null;
				// Items whose configs give equal URL strings share one UrlData; a new URL gets a
				// new one.
				var url = config.GetUrl();
				if (!urlDataLookup.TryGetValue(url, out urlData))
				{
					urlData = new UrlData(url);
					urlDataLookup[url] = urlData;
				}
				urlDataIdentifierLookup[syncItem.Identifier] = urlData;
				urlData.AddSyncItem(syncItem);
			}
		}

		public bool RemoveSyncItem(BridgeSyncItem syncItem)
		{
			lock (dataLock)
			{
				var key = syncItem.Identifier;

				UrlData urlData = null;
				if (urlDataIdentifierLookup.TryGetValue(key,out urlData))
				{
					urlDataIdentifierLookup.Remove(key);
					urlData.RemoveSyncItem(syncItem);
					// When the last item leaves a URL, that UrlData is dropped and the result is
					// Removed, which is true when the host has no URLs left. An unknown item, or a
					// URL still used by others, returns false.
					if (urlData.Empty())
					{
						urlDataLookup.Remove(urlData.Url);
						return Removed;
					}
				}
			}
			return false;
		}
		private bool _busy = false;
		private object dataLock = new object();
		private object busyLock = new object();

		public bool Locked
		{
			get
			{
				lock (busyLock)
				{
					return _busy;
				}
			}
		}

		/// <summary>
		/// Test-and-set under busyLock: the first caller gets true and sets the flag, and later
		/// callers get false until UnlockHostData clears it.
		/// </summary>
		public bool LockAndUpdateHostData()
		{
			lock (busyLock)
			{
				if (_busy)
					return false;
				_busy = true;
			}

			return true;
		}

		public TimeSpan ProcessDelay = TimeSpan.FromMinutes(15);

		public void UnlockHostData()
		{
			lock (busyLock)
			{
				_busy = false;
			}

			// With the default 15-minute ProcessDelay, unlocking at time t sets NextUpdate to t
			// plus 15 minutes. It is written outside busyLock.
			NextUpdate = DateTime.UtcNow.AddTicks(ProcessDelay.Ticks);
		}

		public bool Removed
		{
			get
			{
				lock (dataLock)
				{
					return urlDataLookup.Values.Count == 0;
				}
			}
		}

		public IEnumerable<UrlData> UrlDataList
		{
			get
			{
				lock (dataLock)
				{
					// ToList returns a copy taken under dataLock.
					return urlDataLookup.Values.ToList();
				}
			}
		}

		public DateTime NextUpdate { get; private set; }
	}
}
