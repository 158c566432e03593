/*
 * Each config class describes one feed source for a bridge type. It builds the feed URL from its
 * own fields, names the host to request from, reports whether enough is filled in, and compares
 * itself by value. BridgeConfig fixes the bridge type at construction and offers a null-aware
 * comparison over the protected Equals. It also maps each BridgeType to its config class.
 */
using System;

namespace telvelio.bridgeservice
{
	class RedditConfig : BridgeConfig
	{
		public string Subreddit = string.Empty;
		public bool IncludeImage = true;

		public RedditConfig() : base(BridgeType.Reddit) { }

		private readonly Uri redditUri = new Uri("http://www.reddit.com/r/");

		/// <summary>
		/// Compares only this class's own fields. The as-cast returns false for null or any other
		/// config class, so BridgeType never needs a separate check.
		/// </summary>
		protected override bool Equals(BridgeConfig config)
		{
			var rconfig = config as RedditConfig;
			if (rconfig == null)
				return false;

			var eq = Subreddit == rconfig.Subreddit;
			eq = eq && IncludeImage == rconfig.IncludeImage;
			return eq;
		}

		public override string GetHost()
		{
			return redditUri.Host;
		}

		public override string GetUrl()
		{
			return redditUri.AbsoluteUri + Subreddit + "/new.json";
		}

		/// <summary>
		/// Only emptiness is checked, so any non-empty name, even one with spaces, counts as valid.
		/// </summary>
		public override bool IsValid => !string.IsNullOrEmpty(Subreddit);
	}

	class RssConfig : BridgeConfig
	{
		public string Url = string.Empty;
		public bool IncludeImage;
		public bool IgnoreLinkContent;

		public RssConfig() : base(BridgeType.RSS) { }

		protected override bool Equals(BridgeConfig config)
		{
			var rssConfig = config as RssConfig;
			if (rssConfig == null)
				return false;

			var equal = rssConfig.Url == Url;
			equal = equal && rssConfig.IncludeImage == IncludeImage;
			equal = equal && rssConfig.IgnoreLinkContent == IgnoreLinkContent;
			return equal;
		}

		public override string GetUrl()
		{
			return Url;
		}

		public override string GetHost()
		{
			// new Uri throws on a relative or malformed Url. IsValid makes the same parse, so
			// check IsValid before calling this.
			var uri = new Uri(Url);
			return uri.Host;
		}

		public override bool IsValid
		{
			get
			{
				if (string.IsNullOrEmpty(Url))
					return false;

				try
				{
					var uri = new Uri(Url);
					return true;
				}
				catch (Exception e)
				{
					// A parse failure is logged and reported as invalid rather than thrown.
					telvelio.system.EH.Handle(e,GetType());
					return false;
				}
			}
		}
	}

	class YouTubeConfig : BridgeConfig
	{
		public string Name = string.Empty;
		/// <summary>
		/// Defaults to UserName, so Name is read as a user unless Type is set to ChannelId.
		/// </summary>
		public SourceType Type = SourceType.UserName;

		public enum SourceType
		{
			ChannelId,
			UserName,
		};

		public YouTubeConfig() : base(BridgeType.YouTube) { }
		private readonly Uri youTubeUri = new Uri("http://www.youtube.com/");

		protected override bool Equals(BridgeConfig config)
		{
			var yconfig = config as YouTubeConfig;
			if (yconfig == null)
				return false;

			var equal = yconfig.Name == Name;
			equal = equal && Type == yconfig.Type;
			return equal;
		}

		public override string GetHost()
		{
			return youTubeUri.Host;
		}

		public override string GetUrl()
		{
			if (Type == SourceType.ChannelId)
			{
				return youTubeUri.AbsoluteUri + "feeds/videos.xml?channel_id=" + Name;
			}
			else
			{
				return youTubeUri.AbsoluteUri + "feeds/videos.xml?user=" + Name;
			}
		}

		public override bool IsValid => !string.IsNullOrEmpty(Name);
	}

	abstract class BridgeConfig
	{
		public readonly BridgeType BridgeType;

		public abstract string GetUrl();
		public abstract string GetHost();
		protected abstract bool Equals(BridgeConfig config);
		public abstract bool IsValid { get; }

		public BridgeConfig(BridgeType type)
		{
			BridgeType = type;
		}

		/// <summary>
		/// Two nulls are equal. Otherwise the non-null side's Equals decides, and it returns false
		/// for a null argument, so null against a config is unequal.
		/// </summary>
		public static bool Equal(BridgeConfig a, BridgeConfig b)
		{
			if (a == null && b == null)
				return true;
			if (a != null)
				return a.Equals(b);
			if (b != null)
				return b.Equals(a);
			return false;
		}

		/// <summary>
		/// None maps to null, and a BridgeType value with no case here throws ArgumentException.
		/// </summary>
		public static Type GetConfigType(BridgeType type)
		{
			switch (type)
			{
				case BridgeType.None:
					return null;

				case BridgeType.RSS:
					return typeof(RssConfig);

				case BridgeType.YouTube:
					return typeof(YouTubeConfig);

				case BridgeType.Reddit:
					return typeof(RedditConfig);

				case BridgeType.Tumblr:
					return typeof(TumblrConfig);

				case BridgeType.BuzzFeed:
					return typeof(BuzzFeedConfig);

				case BridgeType.Flickr:
					return typeof(FlickrConfig);

				case BridgeType.Pinterest:
					return typeof(PinterestConfig);

				case BridgeType.DeviantArt:
					return typeof(DeviantArtConfig);

				case BridgeType.Instagram:
					return typeof(InstagramConfig);

				case BridgeType.Twitter:
					return typeof(TwitterConfig);

				case BridgeType.Facebook:
					return typeof(FacebookConfig);

				default:
					throw new ArgumentException("BridgeConfig.GetConfigType");
			}
		}
	}
}
