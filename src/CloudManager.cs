/*
 * Keeps a device's ticker subscriptions, notifications and favourites in step with a server-side
 * copy, and persists its own state in a packed file loaded once by the static constructor.
 * TryEnableCloud merges the server's full data set into TickerManager and FavouriteManager. Once
 * the server confirms, it marks the cloud enabled with the server's latest sync id. Sync then
 * pulls or receives change items newer than LatestSyncId, applies them through SyncData, saves
 * tickers and publishes CloudSyncUpdatedEvent. CloudSyncRequired and TickerSyncRequired are raised
 * before a network step and cleared on success, so OnActivated can retry one that did not finish.
 * The Update methods keep a per-ticker record of ids only while the cloud is enabled, and the
 * IsCloud methods query it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using telvelio.shared;
using telvelio.shared.RPC;
using Xamarin.Forms;

namespace telvelio
{
	static class CloudManager
	{
		static PackableFile<CloudInfo> cloudFile = new PackableFile<CloudInfo>("Cloud.lst", 2, IO.Storage.DocumentStorage);
		/// <summary>
		/// Replaced by the loaded item in the static constructor; this instance only covers the
		/// moment before that runs.
		/// </summary>
		static CloudInfo cloudInfo = new CloudInfo();

		/// <summary>
		/// Re-entry guards: a Sync or SyncTickers call that finds its flag set returns without
		/// doing anything.
		/// </summary>
		static bool checkingSync = false;
		static bool checkingTickerSync = false;

		static CloudManager()
		{
			cloudFile.Load();
			cloudInfo = cloudFile.Item;
		}

		public static bool IsCloudEnabled
		{
			get
			{
				// Needs both a non-null user and the persisted flag; DisableCloud clears only the
				// flag.
				return CoreInfo.GetUser() != null && cloudInfo.Enabled;
			}
		}

		public static long LatestSyncId
		{
			get
			{
				return cloudInfo.LatestSyncId;
			}
			set
			{
				cloudInfo.LatestSyncId = value;
			}
		}

		/// <summary>
		/// Makes two server calls in order: it fetches the full cloud data and merges it locally,
		/// then posts the enable request. EnableCloud runs only after that second post succeeds,
		/// and a null data result returns false before anything is merged.
		/// </summary>
		public static async Task<bool> TryEnableCloud()
		{
			var request = new RPCCloudDataRequest();
			request.Device = CoreInfo.GetDevice();
			request.Session = CoreInfo.GetUserSession();
			request.UserId = CoreInfo.GetUserId(0);

			var response = await App.Instance.Post<RPCCloudDataResponse>(request);
			var data = response.Result;
			if (data != null)
			{
				var enableRequest = new RPCCloudEnableRequest();
				enableRequest.Device = CoreInfo.GetDevice();
				enableRequest.Session = CoreInfo.GetUserSession();
				enableRequest.UserId = CoreInfo.GetUserId(0);

				// The local subscriptions go to the cloud; the cloud's are merged in locally, so
				// both sides end with the union. The merge never clears a flag either side had set.
				enableRequest.NewSubscriptions = TickerManager.GetAllSubscriptions().Values.ToList();

				foreach (var ticker in data.TickerList)
					TickerManager.AddTicker(ticker);

				foreach (var sub in data.SubscriptionList)
				{
					// When GetTickerInfo returns null, the entry is skipped even though the cloud
					// listed it.
					var tickerInfo = TickerManager.GetTickerInfo(sub.TickerId, 0);
					if (tickerInfo != null)
						tickerInfo.FeedSubscription(sub.FeedId, true);
				}

				foreach (var notification in data.NotificationList)
				{
					// A notification implies a subscription, so the feed is subscribed as well.
					var tickerInfo = TickerManager.GetTickerInfo(notification.TickerId, 0);
					if (tickerInfo != null)
					{
						tickerInfo.FeedSubscription(notification.FeedId, true);
						tickerInfo.FeedNotification(notification.FeedId, true);
					}
				}

				foreach (var favourite in data.FavouritesList)
					await FavouriteManager.AddFavourite(favourite.TickerId, favourite.MessageId, favourite);

				TickerManager.Save();

				// Cloud is marked enabled only when this post returns true; otherwise the cloud
				// tickers may already be merged but the method returns false.
				if ((await App.Instance.Post<RPCBoolResponse>(enableRequest)).Success)
				{
					EnableCloud(data.LatestSyncId);

					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Applies change items in list order, so a later add or remove of the same feed wins over
		/// an earlier one.
		/// </summary>
		static async Task SyncData(List<RPCCloudSyncData.RPCCloudSyncItem> syncData, List<RPCMessage> favourites)
		{
			foreach (var item in syncData)
			{
				var tickerInfo = await TickerManager.GetTickerInfoAsync(item.TickerId, 0);
				// LatestSyncId advances before the null check, so items for tickers that cannot be
				// found still count as seen. With LatestSyncId 40 and items 41, 45, 43, it ends at
				// 45.
				LatestSyncId = Math.Max(LatestSyncId, item.SyncId);
				if (tickerInfo == null)
					continue;

				switch (item.SyncType)
				{
					case RPCCloudSyncType.AddFeedSubscription:
						tickerInfo.FeedSubscription(item.ObjectId, true);
						break;
					case RPCCloudSyncType.RemoveFeedSubscription:
						tickerInfo.FeedSubscription(item.ObjectId, false);
						break;
					case RPCCloudSyncType.AddFeedNotification:
						tickerInfo.FeedSubscription(item.ObjectId, true);
						tickerInfo.FeedNotification(item.ObjectId, true);
						break;
					case RPCCloudSyncType.RemoveFeedNotification:
						tickerInfo.FeedNotification(item.ObjectId, false);
						break;
					case RPCCloudSyncType.RemoveTicker:
						// Clears the ticker's subscriptions rather than removing the ticker
						// itself.
						tickerInfo.ClearSubscriptions();
						break;
					case RPCCloudSyncType.AddFavorite:
						// The message must be in the favourites list sent with the batch. Without
						// a match the item is skipped, though its sync id was already counted.
						var message = favourites.FirstOrDefault(x => x.MessageId == item.ObjectId);
						if (message != null)
							await FavouriteManager.AddFavourite(item.TickerId, item.ObjectId, message);
						break;
					case RPCCloudSyncType.RemoveFavorite:
						await FavouriteManager.RemoveFavourite(item.TickerId, item.ObjectId);
						break;
				}
			}
		}

		/// <summary>
		/// With syncItems, the batch comes from the caller and no request is posted. With null, it
		/// asks the server for everything after LatestSyncId. Does nothing while the cloud is
		/// disabled.
		/// </summary>
		public static async Task Sync(IRPCCloudSyncResponse syncItems = null, bool includeTickers = true)
		{
			if (cloudInfo.Enabled)
			{
				// The guard drops a call rather than queueing it, so a sync requested while
				// another is running is lost. The flag is cleared however the sync ends, also when
				// a post or handler throws.
				if (!checkingSync)
				{
					checkingSync = true;

					try
					{
						if (syncItems != null)
						{
							await SyncData(syncItems.CloudSyncData, syncItems.Favourites);

							TickerManager.Save();

							await PubSub.PublishAsync(new CloudSyncUpdatedEvent());
						}
						else
						{
							// Raised before the post and lowered only when a result arrives, so a
							// pull that fails or returns nothing is retried by OnActivated.
							cloudInfo.CloudSyncRequired = true;

							var request = new RPCCloudSyncDataRequest();
							request.LatestSyncId = LatestSyncId;
							request.IncludeTickers = includeTickers;
							request.Device = CoreInfo.GetDevice();
							request.Session = CoreInfo.GetUserSession();
							request.UserId = CoreInfo.GetUserId(0);

							var response = await App.Instance.Post<RPCCloudSyncDataResponse>(request);

							var data = response.Result;

							if (data != null)
							{
								cloudInfo.CloudSyncRequired = false;

								foreach (var item in data.TickerList)
								{
									// SyncData looks up each ticker it touches, fetching any that is
									// still missing.
									TickerManager.AddTicker(item);
								}

								await SyncData(data.SyncList, data.FavouritesList);

							    TickerManager.Save();

								await PubSub.PublishAsync(new CloudSyncUpdatedEvent());
							}
						}

						// Persists the new LatestSyncId and flags in both branches.
						Save();
					}
					finally
					{
						checkingSync = false;
					}
				}
			}
		}

		/// <summary>
		/// Same raise-then-clear pattern as Sync, with TickerManager.Sync's result deciding
		/// success.
		/// </summary>
		static async Task SyncTickers()
		{
			if (!checkingTickerSync)
			{
				checkingTickerSync = true;

				// CloudInfo.Pack does not write TickerSyncRequired, so this flag only lasts while
				// the process runs.
				cloudInfo.TickerSyncRequired = true;

				if (await TickerManager.Sync())
				{
					cloudInfo.TickerSyncRequired = false;
				}

				Save();

				checkingTickerSync = false;
			}
		}

		/// <summary>
		/// A pending cloud sync takes priority, and the ticker sync starts only when none is
		/// pending. Work is queued on the main thread and this method returns at once.
		/// </summary>
		public static void OnActivated()
		{
			if (cloudInfo.CloudSyncRequired)
			{
				Device.BeginInvokeOnMainThread(async () =>
				{
					await Sync();
				});
			}
			else if (cloudInfo.TickerSyncRequired)
			{
				Device.BeginInvokeOnMainThread(async () =>
				{
					await SyncTickers();
				});
			}
		}

		/// <summary>
		/// Resets the per-ticker record and the pending flag, then saves, so the server's
		/// LatestSyncId becomes the starting point for the next Sync.
		/// </summary>
		static void EnableCloud(long latestSyncId)
		{
			cloudInfo.Enabled = true;

			cloudInfo.LatestSyncId = latestSyncId;
			cloudInfo.CloudSyncRequired = false;

			cloudInfo.CloudTickers.Clear();

			cloudFile.Save();
		}

		/// <summary>
		/// After the disabled state is saved, SyncTickers is queued on the main thread and
		/// listeners are told through CloudSyncUpdatedEvent.
		/// </summary>
		public static async Task DisableCloud()
		{
			cloudInfo.Enabled = false;
			cloudInfo.CloudTickers.Clear();

			cloudFile.Save();

			cloudInfo.LatestSyncId = 0;

			Device.BeginInvokeOnMainThread(async () => { await SyncTickers(); });

			await PubSub.PublishAsync(new CloudSyncUpdatedEvent());
		}

		/// <summary>
		/// Holds the feed ids subscribed and notified, and the favourite message ids, for one
		/// ticker, as kept by the Update methods.
		/// </summary>
		class TickerInfo : IPackable
		{
			public long TickerId;

			public HashSet<long> Subscriptions = new HashSet<long>();
			public HashSet<long> Notifications = new HashSet<long>();
			public HashSet<long> Favourites = new HashSet<long>();

			public void Pack(PackWriter writer)
			{
				writer.Write(TickerId);
				writer.Write(Subscriptions, PackWriter.Long);
				writer.Write(Notifications, PackWriter.Long);

				// Favourites are written only from pack version 2, and UnPack mirrors this. Older
				// data loads with the set left as constructed.
				if (writer.PackVersion >= 2) { writer.Write(Favourites, PackWriter.Long); }
			}

			public void UnPack(PackReader reader)
			{
				reader.Read(out TickerId);
				Subscriptions = reader.ReadHashSet(PackReader.Long);
				Notifications = reader.ReadHashSet(PackReader.Long);

				if (reader.PackVersion >= 2) { Favourites = reader.ReadHashSet(PackReader.Long); }
			}
		}

		/// <summary>
		/// Pack and UnPack must keep the same field order: Enabled, CloudSyncRequired,
		/// LatestSyncId, then the ticker dictionary.
		/// </summary>
		class CloudInfo : IPackable
		{
			public bool Enabled;
			public long LatestSyncId;
			public bool CloudSyncRequired, TickerSyncRequired;

			public Dictionary<long, TickerInfo> CloudTickers = new Dictionary<long, TickerInfo>();

			public void Pack(PackWriter writer)
			{
				writer.Write(Enabled);
				writer.Write(CloudSyncRequired);
				writer.Write(LatestSyncId);
				writer.Write(CloudTickers, PackWriter.Long);
			}

			public void UnPack(PackReader reader)
			{
				reader.Read(out Enabled);
				reader.Read(out CloudSyncRequired);
				reader.Read(out LatestSyncId);
				CloudTickers = reader.ReadDict<long, TickerInfo>(PackReader.Long);
			}
		}

		/// <summary>
		/// Does nothing unless IsCloudEnabled and creates the ticker record on first use. Passing
		/// save false lets a caller batch several changes before one Save.
		/// </summary>
		public static void UpdateFavourite(long tickerId, long messageId, bool enable, bool save = true)
		{
			if (!IsCloudEnabled)
			{
				return;
			}

			if (!cloudInfo.CloudTickers.ContainsKey(tickerId))
			{
				cloudInfo.CloudTickers[tickerId] = new TickerInfo();
			}

			var tickerInfo = cloudInfo.CloudTickers[tickerId];

			if (enable)
			{
				tickerInfo.Favourites.Add(messageId);
			}
			else
			{
				tickerInfo.Favourites.Remove(messageId);
			}

			if (save)
			{
				cloudFile.Save();
			}
		}

		public static void UpdateSubscription(long tickerId, long feedId, bool enable, bool save = true)
		{
			if (!IsCloudEnabled)
			{
				return;
			}

			if (!cloudInfo.CloudTickers.ContainsKey(tickerId))
			{
				cloudInfo.CloudTickers[tickerId] = new TickerInfo();
			}

			var tickerInfo = cloudInfo.CloudTickers[tickerId];

			if (enable)
			{
				tickerInfo.Subscriptions.Add(feedId);
			}
			else
			{
				// Dropping a subscription also drops its notification. Enabling a notification in
				// UpdateNotification does not add the subscription.
				tickerInfo.Subscriptions.Remove(feedId);
				tickerInfo.Notifications.Remove(feedId);
			}

			if (save)
			{
				cloudFile.Save();
			}
		}

		public static void UpdateNotification(long tickerId, long feedId, bool enable, bool save = true)
		{
			if (!IsCloudEnabled)
			{
				return;
			}

			if (!cloudInfo.CloudTickers.ContainsKey(tickerId))
			{
				cloudInfo.CloudTickers[tickerId] = new TickerInfo();
			}

			var tickerInfo = cloudInfo.CloudTickers[tickerId];

			if (enable)
			{
				tickerInfo.Notifications.Add(feedId);
			}
			else
			{
				tickerInfo.Notifications.Remove(feedId);
			}

			if (save)
			{
				cloudFile.Save();
			}
		}

		public static void Save()
		{
			cloudFile.Save();
		}

		/// <summary>
		/// Any exception from the lookup is swallowed and reported as false, and the IsCloud
		/// queries below follow the same rule.
		/// </summary>
		static bool IsCloudTicker(long tickerId)
		{
			try
			{
				return cloudInfo.CloudTickers.ContainsKey(tickerId);
			}
			catch { }
			return false;
		}

		public static bool IsCloudSubscription(long tickerId, long feedId)
		{
			if (IsCloudTicker(tickerId))
			{
				try
				{
					return cloudInfo.CloudTickers[tickerId].Subscriptions.Contains(feedId);
				}
				catch { }
			}
			return false;
		}

		public static bool IsCloudNotification(long tickerId, long feedId)
		{
			if (IsCloudTicker(tickerId))
			{
				try
				{
					return cloudInfo.CloudTickers[tickerId].Notifications.Contains(feedId);
				}
				catch { }
			}
			return false;
		}

		public static bool IsCloudFavourite(long tickerId, long messageId)
		{
			if (IsCloudTicker(tickerId))
			{
				try
				{
					return cloudInfo.CloudTickers[tickerId].Favourites.Contains(messageId);
				}
				catch { }
			}
			return false;
		}
		
		/// <summary>
		/// Plain reads of the user's auto-sync settings; nothing in this class reads them.
		/// </summary>
		public static bool AutoSyncSubscriptions
		{
			get
			{
				return CoreInfo.Settings.AutoSyncSubscriptions;
			}
		}

		public static bool AutoSyncNotifications
		{
			get
			{
				return CoreInfo.Settings.AutoSyncNotifications;
			}
		}

		public static bool AutoSyncFavourites
		{
			get
			{
				return CoreInfo.Settings.AutoSyncFavourites;
			}
		}
	}
}
