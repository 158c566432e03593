using System;
using Xamarin.Forms;

using telvelio;
using telvelio.shared.RPC;

namespace telvelio
{
	class Settings
	{
		/// <summary>
		/// Set only after the first-run screen finishes registration and the user taps Next.
		/// </summary>
		public bool AppReady = false;

		public bool ShowAdultContent = false;

		public bool TimeLineImagesDisabled = false;

		/// <summary>
		/// Hours between trend excerpts in the timeline; 0 or less turns them off. Default 4.
		/// </summary>
		public int TimelineTrendingRate = 4;

		public bool TimelineShowSendMessage = false;

		public bool TimelineEnableMarkAsRead = false;

		/// <summary>
		/// Unix time (UTC) at which do-not-disturb ends, as last reported by the server; 0 when it
		/// is off.
		/// </summary>
		public Int64 DoNotDisturb = 0;

		public bool TrendingShowFullMessage = false;

		public bool BrowserDisableImages = false;

		public bool AutoRemoveNotifications = false;

		public bool ShowTickerHelp = true;

		public bool UseInternalBrowser = true;

		public DefaultBrowser Browser = DefaultBrowser.Default;

		public DateTime LastTrendExcerptUpdate = DateTime.MinValue;

		public bool AutoSyncSubscriptions = true;

		public bool AutoSyncNotifications = true;

		public bool AutoSyncFavourites = true;
	}
}
