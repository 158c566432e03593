/*
 * Lightweight ticker and feed objects that hold only ids and fetch the real object from
 * TickerManager.GetTickerInfo on first use. Every overridden property forwards to the resolved
 * source, or returns a fixed fallback while the source cannot be resolved. A found source is
 * cached in a private field. A failed lookup leaves that field null, so the next read tries again.
 */
using System;
using System.Collections.Generic;

using telvelio.shared;
using telvelio.shared.RPC;

namespace telvelio
{
	internal sealed class RPCTickerWrapper : RPCTicker
	{
		private RPCTicker ticker;

		public RPCTickerWrapper (long tickerId)
		{
			SourceTickerId = tickerId;
		}

		public long SourceTickerId { get; private set; }

		public RPCTicker SourceTicker {
			get {
				if (ticker == null) {
					// Passes -1 as the second argument. A null result is not cached, so each later
					// read repeats the lookup until it succeeds.
					var info = TickerManager.GetTickerInfo (SourceTickerId, -1);
					if (info != null)
						ticker = info.Ticker;
				}

				return ticker;
			}
		}

		public override bool IsWrapper => true;

		public override long TickerId => SourceTickerId;

		public override string Name => SourceTicker != null ? SourceTicker.Name : string.Empty;

		/// <summary>
		/// Identifier forwards the source ticker's own Identifier.
		/// </summary>
		public override string Identifier => SourceTicker != null ? SourceTicker.Identifier : string.Empty;

		public override string Description => SourceTicker != null ? SourceTicker.Description : string.Empty;

		public override string Url => SourceTicker != null ? SourceTicker.Url : null;

		/// <summary>
		/// Without a source this returns the current Unix time, so repeated reads can differ.
		/// </summary>
		public override long Timestamp => SourceTicker != null ? SourceTicker.Timestamp : Helper.UnixTimeStampUtcNow;

		public override RPCMedia Logo => SourceTicker != null ? SourceTicker.Logo : null;

		public override int Subscriptions => SourceTicker != null ? SourceTicker.Subscriptions : 0;

		public override int Revision => SourceTicker != null  ? SourceTicker.Revision : -1;

		public override RPCTickerCategory Category => SourceTicker != null ? SourceTicker.Category : RPCTickerCategory.Unknown;

		public override string Imprint => SourceTicker != null ? SourceTicker.Imprint : null;

		/// <summary>
		/// The fallback combines three hide flags, keeping an unresolved ticker out of explore,
		/// search and trending.
		/// </summary>
		public override RPCTickerVisibility Visibility => SourceTicker != null ? SourceTicker.Visibility : RPCTickerVisibility.HideFromExplore | RPCTickerVisibility.HideFromSearch | RPCTickerVisibility.HideFromTrending;

		public override long Replacement => SourceTicker != null ? SourceTicker.Replacement : 0;

		/// <summary>
		/// The fallback is a fresh list on each read, so items added to it are not kept.
		/// </summary>
		public override List<RPCFeed> Feeds => SourceTicker != null ? SourceTicker.Feeds : new List<RPCFeed> ();
	}

	internal sealed class RPCFeedWrapper : RPCFeed
	{
		private RPCFeed feed;

		public RPCFeedWrapper (long tickerId, long feedId)
		{
			SourceTickerId = tickerId;
			SourceFeedId = feedId;
		}

		public override bool IsWrapper => true;

		public long SourceTickerId { get; private set; }

		public long SourceFeedId { get; private set; }

		public RPCFeed SourceFeed {
			get {
				if (feed == null) {
					var info = TickerManager.GetTickerInfo (SourceTickerId, -1);
					// Each link is null-checked before scanning. The first feed with a matching
					// FeedId wins, and no match leaves feed null so the next read retries.
					if (info != null && info.Ticker != null && info.Ticker.Feeds != null) {
						foreach (var item in info.Ticker.Feeds) {
							if (item.FeedId == SourceFeedId) {
								feed = item;
								break;
							}
						}
					}
				}

				return feed;
			}
		}

		public override long FeedId => SourceFeedId;

		public override string Name => SourceFeed != null ? SourceFeed.Name : string.Empty;

		public override string Description => SourceFeed != null ? SourceFeed.Description : string.Empty;

		public override bool MatureContent => SourceFeed != null ? SourceFeed.MatureContent : false;

		public override DateTime LastAccess => SourceFeed != null ? SourceFeed.LastAccess : Helper.ZeroHour;
	}
}
