/*
 * Keeps the user's tickers, keyed by id, together with their per-feed subscriptions and
 * notifications, stores them in one packed file and keeps them in step with the server. Load must
 * run first: it reads the file into the static Instance, and most static members use Instance
 * without a null check. Readers that see a newer revision add the ticker id to the shared
 * dirtyTickers set, and UpdateDirtyTrackers later refreshes a batch of those ids from the server
 * in the background. Changes set the shared dirtyFlag, and Save writes the file only while that
 * flag is set. Changes to the ticker dictionary and the dirty set take the single tickerLock,
 * apart from loading.
 */
using Xamarin.Forms;
using System;
using System.Collections.Generic;
using telvelio.shared.RPC;
using System.Xml.Linq;
using telvelio.shared;
using telvelio.IO;
using System.Threading.Tasks;
using System.Linq;
using Xamarin.Forms.Xaml;
namespace telvelio
{
	class TickerManager : IPackable
	{
		/// <summary>
		/// Reads and writes the whole manager as one packable object in document storage; Load
		/// takes its Item as the shared Instance.
		/// </summary>
		private static PackableFile<TickerManager> tickerLoader = new PackableFile<TickerManager>("Subscriptions.lst", 2, Storage.DocumentStorage);
		/// <summary>
		/// Ids of held tickers known to need a refresh. GetTickerInfo, PingLocal and
		/// GetTickerInfoAsync add to it; QueryTickerList, Sync and QueryTickerAsync remove the ids
		/// they handle.
		/// </summary>
		private static HashSet<long> dirtyTickers = new HashSet<long>();
		static TickerManager Instance = null;
		/// <summary>
		/// Set by any change to held data; Save writes only while it is true and then clears it.
		/// </summary>
		static bool dirtyFlag = false;

		private static object tickerLock = new object();
		/// <summary>
		/// Stops a second background batch from starting while one is running; it is cleared on the
		/// main thread once the batch ends.
		/// </summary>
		private static bool updatingDirtyTrackers = false;
		///<summary>
		/// Contient les tickers suivis par l'utilisateur.
		///</summary>
		Dictionary<long, TickerInfo> Tickers = new Dictionary<long, TickerInfo>();

		public TickerManager()
		{
		}
		public static bool HasSubscriptions 
		{
			get 
			{
				// Before Load there is nothing subscribed, so this returns false rather than
				// failing.
				if (Instance == null)
					return false;
				foreach (var ticker in Instance.Tickers.Values)
				{
					if (ticker.IsTickerSubscribed)
						return true;
				}
				return false;
			}
		}

		///<summary>
		/// Load tickers list
		///</summary>
		public static void Load()
		{
			// Only the first call reads the file; later calls keep the current Instance and its
			// unsaved changes.
			if (Instance == null)
			{
				tickerLoader.Load();
				Instance = tickerLoader.Item;
			}
		}
		///<summary>
		/// Save tickers list
		///</summary>
		public static void Save()
		{
			// The file is written while tickerLock is held, so changes made under the lock cannot
			// interleave with the pack.
			lock(tickerLock)
			{
				if (dirtyFlag)
					tickerLoader.Save();
				dirtyFlag = false;
			}
		}

		///<summary>
		/// Add/Update a ticker
		///</summary>
		public static void AddTicker(RPCTicker ticker)
		{
			// Passing the incoming revision also adds the held ticker to dirtyTickers when that
			// revision is newer. The entry is replaced only if it is new or newer: with held
			// revision 3, an incoming 5 replaces it and an incoming 3 keeps it. The replacement is
			// a fresh TickerInfo with no subscriptions, and its LastUpdated of MinValue makes the
			// four-hour age check in GetTickerInfoAsync treat it as due.
			var info = GetTickerInfo(ticker.TickerId, ticker.Revision);
			if (info == null || ticker.Revision > info.Ticker.Revision)
			{
				lock (tickerLock)
				{
					info = new TickerInfo(){Ticker = ticker, LastUpdated = DateTime.MinValue };
					Instance.Tickers[ticker.TickerId] = info;
				}
			}
		}

		public async static Task OpenTickerPage(long tickerId, int tickerRevision, BaseContentPage page = null)
		{
			// With no page given, the new page is pushed onto the app's current page.
			if (page == null)
				page = App.Instance.CurrentPage;
			await page.Navigation.PushAsync(new TickerPage(tickerId, tickerRevision));
		}

		///<summary>
		/// Return all current subscriptions
		///</summary>
		public static Dictionary<long, RPCCloudEnableItem> GetAllSubscriptions()
		{
			// The result is built from copies, so the caller can keep it while the held sets keep
			// changing.
			var result = new Dictionary<long, RPCCloudEnableItem>();
			lock (tickerLock)
			{
				foreach (var info in Instance.Tickers.Values)
				{
					if (info.IsTickerSubscribed)
					{
						var tickerId = info.Ticker.TickerId;
						result[tickerId] = new RPCCloudEnableItem
						{
							TickerId = tickerId,
							SubscriptionList = info.Subscriptions.ToList(),
							NotificationList = info.Notifications.ToList(),
						};
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Fetches the given ids and refreshes the held entries. It returns false when there is no
		/// result, the list is null or anything throws, since the catch swallows every exception.
		/// With forceInsert, tickers that are not held are added; otherwise they are ignored.
		/// </summary>
		static async Task<bool> QueryTickerList(RPCDevice device, HashSet<long> ids, bool forceInsert = false)
		{
			try
			{
				var request = new RPCDeviceGetTickerListRequest();
				request.Device = device;
				request.TickerIds = ids;
				var response = await App.Instance.Post<RPCDeviceGetTickerListResponse>(request).ConfigureAwait(false);
				if (response.HasResult())
				{
					var tickerList = response.Result.List;
					if (tickerList != null)
					{
						lock (tickerLock)
						{
							// maj des trackers avec info nouvelle reçues
							foreach (var id in ids)
							{
								// Every requested id is cleared, even those the server did not
								// return, so missing ones are not retried until something marks
								// them again.
								dirtyTickers.Remove(id);
							}

							TickerInfo info = null;
							for (int i = 0; i < tickerList.Count; i++)
							{
								var ticker = tickerList[i];
								if (Instance.Tickers.TryGetValue(ticker.TickerId, out info))
								{
									info.Ticker = ticker;
									info.LastUpdated = DateTime.UtcNow;
								}
								else if (forceInsert)
								{
									// Monitor locks are re-entrant, so taking tickerLock again
									// inside the outer lock does not block.
									lock (tickerLock)
									{
										Instance.Tickers[ticker.TickerId] = new TickerInfo() { Ticker = ticker, LastUpdated = DateTime.UtcNow };
									}
								}
								// Set for each returned ticker, including ones skipped because
								// they are not held.
								dirtyFlag = true;
							}
						}
						// Called after the outer lock is released; Save takes the lock itself.
						Save();
						return true;
					}
				}
			}
			catch
			{
			}

			return false;
		}

		/// <summary>
		/// Refreshes the local tickers: with all set, every held ticker is marked for the update.
		/// </summary>
		public static void PingLocal(bool all)
		{
			// With all set, every held id is marked, so the batch below starts from the full list.
			if (all)
				lock (tickerLock)
					dirtyTickers.UnionWith(Instance.Tickers.Keys);
			UpdateDirtyTrackers();
		}

		///<summary>
		/// Maj les trackers non valides
		///</summary>
		public static void UpdateDirtyTrackers()
		{
			// The count and the busy flag are read without the lock; an empty set means no request
			// is made.
			if (dirtyTickers.Count > 0)
			{
				if (updatingDirtyTrackers)
					return;
							
				updatingDirtyTrackers = true;
				
				// Taken on the calling thread before the work moves to the thread pool.
				var device = CoreInfo.GetDevice();
				Task.Run(
				async () =>
				{
					// max 20 tickers en même temps
					var ids = new HashSet<long>();
					lock (tickerLock)
					{
						// Takes at most MaxTickerCount ids. With 45 dirty ids and a limit of 20,
						// the batch sends 20 and 25 stay in the set for a later call, since
						// nothing here schedules another batch.
						foreach (var tickerId in dirtyTickers)
						{
							ids.Add(tickerId);
							if (ids.Count >= RPCDeviceGetTickerListRequest.MaxTickerCount)
								break;
						}
					}
					// The outcome is ignored. On failure the ids stay in dirtyTickers, because
					// QueryTickerList removes them only after a list arrives.
					await QueryTickerList(device, ids).ConfigureAwait(false);

					Device.BeginInvokeOnMainThread(() =>
					{
						updatingDirtyTrackers = false;
					});
				});

			}
		}

		///<summary>
		/// Synchronise les abonnements en cours à la demande
		/// Utilisé la première fois qu'un utilisateur s'abonne à un ticker
		///</summary>
		public static async Task<bool> Sync()
		{
			RPCDeviceDataRequest request = new RPCDeviceDataRequest();
			RPCDeviceDataResponse response = null;

			request.Device = CoreInfo.GetDevice();
			request.UserId = CoreInfo.GetUserId();
			request.Session = CoreInfo.GetUserSession();

			try
			{
				request.TickerIds = new HashSet<long>();
				lock (tickerLock)
				{
					foreach (var info in Instance.Tickers)
					{
						RPCTicker ticker = info.Value.Ticker;
						// Only tickers with at least one feed subscription are sent, but every
						// held ticker is cleared from the dirty set.
						if (info.Value.Subscriptions.Count > 0)
							request.TickerIds.Add(ticker.TickerId);
						dirtyTickers.Remove(ticker.TickerId);
					}
				}
				response = await App.Instance.Post<RPCDeviceDataResponse>(request);
				if (response != null && response.HasResult())
				{
					RPCCloudData data = response.Result;
					// Server tickers that are not held are skipped. GetTickerInfo with revision 0
					// is a plain lookup and marks nothing dirty.
					if (data.SubscriptionList != null)
					{
						// maj de la date svg
						CloudManager.LatestSyncId = data.LatestSyncId; 

						// reçus de la maj des données côté clients
						foreach (RPCTicker ticker in data.TickerList)
						{
							var info = GetTickerInfo(ticker.TickerId, 0);
							if (info == null)
							{
								continue;
							}

							// The ticker's feed subscriptions and notifications are applied.
							foreach (var tuple in data.SubscriptionList.Where(t => t.TickerId == ticker.TickerId))
								info.FeedSubscription(tuple.FeedId, true);
							// Entries from the server are only added; feeds held locally but
							// missing from these lists are left as they are.
							foreach (var tuple in data.NotificationList.Where(t => t.TickerId == ticker.TickerId))
								info.FeedNotification(tuple.FeedId, true);
						}
					}

					// Runs whenever a result arrives, even when SubscriptionList is null.
					Save();
					return true;
				}
			}
			catch
			{
			}
			return false;
		}

		public void Pack(PackWriter writer)
		{

			// UnPack reads this back as a count followed by id and TickerInfo pairs.
			writer.Write(Tickers, PackWriter.Long);
		}

		public void UnPack(PackReader reader)
		{
			int count = reader.ReadInt32();
			for (int i = 0; i < count; i++)
			{
				long id = reader.ReadInt64();
				TickerInfo info = reader.ReadObjectEx<TickerInfo>(); 

 				// Unsubscribed tickers not refreshed for over ten days are dropped while loading.
 				// An entry whose LastUpdated is still MinValue has a very large age, so it is
 				// dropped unless subscribed.
 				TimeSpan lastUpdate = DateTime.UtcNow - info.LastUpdated;
				if (!info.IsTickerSubscribed && lastUpdate.TotalDays > 10)
				{
					// elimination des tickers a plus de 10 jours
					continue;
				}

				Tickers[id] = info;
			}
		}

		///<summary>
		/// Charge les informations d'un ticker depuis le serveur.
		///</summary>
		static async Task<RPCTicker> QueryTickerAsync(long tickerid, string identifier)
		{
			
			// A zero id with an identifier asks the server to look the ticker up by identifier, as
			// GetTickerInfoAsync(string) does.
			var request = new RPCDeviceGetTickerRequest();
			request.Device = CoreInfo.GetDevice();
			request.TickerId = tickerid;
			request.TickerIdentifier = identifier;
			request.AnnoucementReceiver = CoreInfo.GetUserId();
			RPCDeviceGetTickerResponse response = await App.Instance.Post<RPCDeviceGetTickerResponse>(request);
			// Clears the dirty mark and stamps LastUpdated on a held entry, but does not replace
			// its Ticker; callers do that with the returned value.
			if (response.Result != null)
			{
				lock (tickerLock)
				{
					var ticker = response.Result;
					dirtyTickers.Remove(ticker.TickerId);

					var info = GetTickerInfo(ticker.TickerId, 0);
					if (info != null)
					{
						info.LastUpdated = DateTime.UtcNow;
					}
				}
			}
			return response.Result;
		}

		///<summary>
		/// Return ticker info
		///</summary>
		public static TickerInfo GetTickerInfo(long tickerid, int revision)
		{
			// Revision 0 is a plain lookup. A positive revision newer than the held one, or -1,
			// marks the ticker dirty. With held revision 4: 5 or -1 mark it, while 4 and 0 do not.
			TickerManager mgr = Instance;
			TickerInfo info = null;
			lock (tickerLock)
			{
				if (mgr.Tickers.TryGetValue(tickerid, out info))
				{
					if (revision > 0 && revision > info.Ticker.Revision || revision == -1)
						dirtyTickers.Add(info.Ticker.TickerId);
					return info;
				}
			}
			return null;
		}
		///<summary>
		/// Check ticker revision
		///</summary>
		public static void CheckTickerRevision(long tickerid, int revision)
		{
			GetTickerInfo(tickerid, revision);
		}

		///<summary>
		/// Return ticker info
		///</summary>
		public static async Task<TickerInfo> GetTickerInfoAsync(string identifier, bool forceSync = false)
		{
			TickerManager mgr = Instance;
			long tickerId = 0;
			lock (tickerLock)
			{
				// Scans every held ticker; if two share the identifier, the last one seen wins.
				foreach (var info in mgr.Tickers.Values)
				{
					var ticker = info.Ticker;
					if (ticker.Identifier == identifier)
						tickerId = ticker.TickerId;
				}
			}
			if (tickerId > 0)
			{
				// The third argument is forceSync, so a ticker found by identifier is always
				// queried again.
				return await GetTickerInfoAsync(tickerId, 0, true);
			}
			else
			{
				// qurey server
				var ticker = await QueryTickerAsync(0,identifier);
				if (ticker != null)
				{
					lock (tickerLock)
					{
						// The new entry's LastUpdated is MinValue, so a later GetTickerInfoAsync
						// by id will treat it as due for a refresh.
						mgr.Tickers[ticker.TickerId] = new TickerInfo { Ticker = ticker };
					}
					dirtyFlag = true;
					return mgr.Tickers[ticker.TickerId];
				}
				return null;
			}
		}

		///<summary>
		/// Return ticker info
		///</summary>
		public static async Task<TickerInfo> GetTickerInfoAsync(long tickerid, int revision, bool forceSync = false)
		{
			TickerManager mgr = Instance;
			// The welcome ticker gets a fresh TickerInfo each time and is never stored.
			if (tickerid == WelcomePage.WelcomeId)
			{
				return new TickerInfo{ Ticker = WelcomePage.WelcomeTicker};
			}
			TickerInfo info = null;
			RPCTicker ticker = null;	
			lock (tickerLock)
			{
				mgr.Tickers.TryGetValue(tickerid, out info);
			}
			if (info != null)
			{
				ticker = info.Ticker;
				TimeSpan lastUpdate = DateTime.UtcNow - info.LastUpdated;
				bool dirty;
				lock (tickerLock)
					dirty = dirtyTickers.Contains(ticker.TickerId);

				// Refreshes when forced, when asked for a newer revision or -1, when already
				// marked dirty, or when the last update is at least four hours old. A ticker
				// updated five hours ago is refreshed even at revision 0.
				if ((forceSync
					|| (revision > 0 && revision > ticker.Revision)
					|| (revision == -1)
					|| dirty
					|| (lastUpdate.TotalHours >= 4)))
				{
					// demande la mis à jour
					lock (tickerLock)
					{
						// If the server then returns nothing, the id stays marked for the next
						// background batch.
						dirtyTickers.Add(ticker.TickerId);
					}

					ticker = await QueryTickerAsync(tickerid, null);
					if (ticker != null)
					{
						lock (tickerLock)
						{
							// Only the ticker data is replaced; the held subscriptions are kept,
							// and QueryTickerAsync has already stamped LastUpdated.
							info.Ticker = ticker;
						}
						dirtyFlag = true;
					}
				}
				// The same entry is returned even when the refresh brought nothing back.
				return info;
			}
			else
			{
				ticker = await QueryTickerAsync(tickerid, null);
				if (ticker != null)
				{
					lock (tickerLock)
					{
						mgr.Tickers[ticker.TickerId] = new TickerInfo { Ticker = ticker };
					}
					dirtyFlag = true;
					return mgr.Tickers[ticker.TickerId];
				}
				return null;
			}
		}

		///<summary>
		/// Return subscribed tickers sorted by name
		///</summary>
		public static Task<List<TickerInfo>> GetSubscriptons()
		{
			TickerManager mgr = Instance;
			// The subscribed entries are collected under the lock. The sort runs outside it and
			// uses string.CompareTo, which is culture-sensitive.
			return Task.Run(() =>
			{
				var result = new List<TickerInfo>();
				lock (tickerLock)
				{
					foreach (var pair in mgr.Tickers)
					{
						if (pair.Value.IsTickerSubscribed)
							result.Add(pair.Value);
					}
				}
				result.Sort((t1, t2) => t1.Ticker.Name.CompareTo(t2.Ticker.Name));
				return result;
			});
		}
		///<summary>
		/// Represent the user abonnements.
		///</summary>
		public class TickerInfo : IPackable
		{
			public RPCTicker Ticker;

			public DateTime LastUpdated; // date de dernière maj
		
			/// <summary>
			/// Null while the ticker has no subscription object. It is created on the first change
			/// and set back to null by SyncFeedSubscriptionsAsync once no subscribed feed remains.
			/// </summary>
			TickerSubscription tickerSubscriptions;
			///<summary>
			/// Contains subscription and notification for a single ticker.
			///</summary>
			public class TickerSubscription : IPackable
			{
				/// <summary>
				/// Only written and read back here; nothing else reads it.
				/// </summary>
				private bool Sychronized;

				public HashSet<long> Notifications = new HashSet<long>(); // contains the feedId to push  notifications
				public HashSet<long> Subscriptions = new HashSet<long>(); // contains a subscription feed

				public TickerSubscription()
				{
				}
				/// <summary>
				/// Disabling a feed also drops its notification, so this path never leaves a
				/// notification on an unsubscribed feed.
				/// </summary>
				public void SetSubscription(long feedId, bool enabled)
				{
					if (enabled)
					{
						Subscriptions.Add(feedId);
					}
					else
					{
						Subscriptions.Remove(feedId);
						Notifications.Remove(feedId);
					}
				}
				public void SetNotification(long feedId, bool enabled)
				{
					if (enabled)
						Notifications.Add(feedId);
					else
						Notifications.Remove(feedId);
				}

				/// <summary>
				/// The field order must match UnPack exactly.
				/// </summary>
				public void Pack(PackWriter writer)
				{
					writer.Write(Sychronized);
					writer.Write(Notifications, PackWriter.Long);
					writer.Write(Subscriptions, PackWriter.Long);
				}
				public void UnPack(PackReader reader)
				{
					reader.Read(out Sychronized);
					Notifications = reader.ReadHashSet(PackReader.Long, true);
					Subscriptions = reader.ReadHashSet(PackReader.Long, true);
				}
			}

			public TickerInfo()
			{
			}
			public void Pack(PackWriter writer)
			{
				// Ticker, subscriptions and LastUpdated are read back in this same order by
				// UnPack.
				writer.WriteEx(Ticker);
				writer.WriteEx(tickerSubscriptions);
				writer.Write(LastUpdated);
			}
			public void UnPack(PackReader reader)
			{
				reader.Read(out Ticker);
				reader.Read(out tickerSubscriptions);
				reader.Read(out LastUpdated);
			}

			/// <summary>
			/// Empties both sets but keeps the subscription object.
			/// </summary>
			public void ClearSubscriptions()
			{
				lock (tickerLock)
				{
					if (tickerSubscriptions != null)
					{
						tickerSubscriptions.Subscriptions.Clear();
						tickerSubscriptions.Notifications.Clear();
					}
				}
			}
			///<summary>
			/// Estce que l'utilisateur est abonné au ticker.
			///</summary>
			public bool IsTickerSubscribed
			{
				get 
				{
					return HasFeedSubscriptions();
				}
			}
			void EnableTickerSubscription()
			{
				lock (tickerLock)
				{
					if (tickerSubscriptions == null)
					{
						// creating subscriptions list
						tickerSubscriptions = new TickerSubscription();
						dirtyFlag = true;
					}
				}
			}
			/// <summary>
			/// Returns a copy, so callers can iterate it without holding tickerLock.
			/// </summary>
			public HashSet<long> Notifications 
			{
				get
				{
					lock (tickerLock)
					{
						if (tickerSubscriptions != null)
							return new HashSet<long>(tickerSubscriptions.Notifications);
						return new HashSet<long>(); 
					}
				}
			}
			public HashSet<long> Subscriptions
			{
				get
				{
					lock (tickerLock)
					{
						if (tickerSubscriptions != null)
							return new HashSet<long>(tickerSubscriptions.Subscriptions);
						return new HashSet<long>(); 
					}
				}
			}
			/// <summary>
			/// Changes only local state and marks the file dirty; nothing is sent or saved here.
			/// </summary>
			public void FeedSubscription(long feedId, bool enable)
			{
				EnableTickerSubscription();
				lock (tickerLock)
				{
					tickerSubscriptions.SetSubscription(feedId, enable);
				}
				dirtyFlag = true;
			}
			public void FeedNotification(long feedId, bool enable)
			{
				EnableTickerSubscription();
				lock (tickerLock)
				{
					tickerSubscriptions.SetNotification(feedId, enable);
				}
				dirtyFlag = true;
			}
			/// <summary>
			/// A ticker counts as subscribed only if some subscribed feed id is still among
			/// Ticker.Feeds. With exclude, it tells whether any would remain without that feed. For
			/// example, with Feeds {1,2} and Subscriptions {2,9} the result is true, but with
			/// exclude 2 it is false.
			/// </summary>
			bool HasFeedSubscriptions(long exclude = 0)
			{
				if (tickerSubscriptions != null)
				{
					// vérifie s'il y a des abonnements, sinon enleve les infos
					if (tickerSubscriptions.Subscriptions.Count == 0)
						return false;
					var ticker = Ticker;

					var set = new HashSet<long>();
					foreach (var feed in ticker.Feeds)
					{
						set.Add(feed.FeedId);
					}

					lock (tickerLock)
					{
						foreach (long id in tickerSubscriptions.Subscriptions)
						{
							if (id == exclude) 
								continue;
							if (set.Contains(id))
								return true;
						}
					}
				}	
				return false;
			}

			public bool IsFeedSubscribed(long feedid)
			{
				lock (tickerLock)
				{
					if (tickerSubscriptions != null)
						return tickerSubscriptions.Subscriptions.Contains(feedid);
				}
				return false;
			}
			public bool HasFeedNotification(long feedid)
			{
				lock (tickerLock)
				{
					if (tickerSubscriptions != null)
						return tickerSubscriptions.Notifications.Contains(feedid);
				}
				return false;
			}
			///<summary>
			/// Met à jour la notification d'un report
			///</summary>
			public Task<bool> SyncFeedNotification(long feedId, bool enable, bool syncCloud)
			{
				return SyncFeedSubscriptionsAsync(feedId, false, true, enable, syncCloud);
			}
			///<summary>
			/// Met à jour l'abonnement d'un report
			///</summary>
			public Task<bool> SyncFeedSubscrition(long feedId, bool enable, bool syncCloud)
			{
				// Disabling a subscription also sets notification, so the server drops that feed's
				// notification along with it.
				bool notification = false;
				if (!enable)
					notification = true;
				return SyncFeedSubscriptionsAsync(feedId, true, notification, enable, syncCloud);
			}

			async Task<bool> SyncFeedSubscriptionsAsync(long feedId, bool subscription, bool notification, bool enable, bool syncCloud)
			{
				// Subscription changes on the welcome ticker succeed without a server call;
				// notification changes still go through.
				if (subscription && Ticker.TickerId == WelcomePage.WelcomeId)
					return true;

				// addTicker is true when this is the first subscribed feed; removeTicker is true
				// when this feed is the only one left. With one subscribed feed 7, disabling 7
				// sets removeTicker.
				bool addTicker = subscription && enable && !HasFeedSubscriptions();
				bool removeTicker = subscription && !enable && !HasFeedSubscriptions(feedId);
				{
					// This block always runs, so the file is marked dirty before the request is
					// sent, whatever its outcome.
					dirtyFlag = true;
				}

				var request = new RPCDeviceSubscriptionRequest();
				request.LatestAnnouncementId = AnnouncementManager.LatestAnnoucementId;
				request.LatestSyncId = CloudManager.LatestSyncId;
				request.Device = CoreInfo.GetDevice();
				request.TickerId = Ticker.TickerId;
				request.FeedId = feedId;
				request.Enable = enable;
				request.Sync = syncCloud;
				request.Subscription = subscription;
				request.Notification = notification;
				request.AddTickerSubscription = addTicker;
				request.RemoveTickerSubscription = removeTicker;
				request.UserId = CoreInfo.GetUserId();
				request.Session = CoreInfo.GetUserSession();
				request.AnnoucementReceiver = CoreInfo.GetUserId();
				
				var response = await App.Instance.Post<RPCAnnouncementsResponse>(request);
				// Local sets change only after the server confirms; on no result nothing changes
				// and false is returned.
				if (response.HasResult())
				{
					lock (tickerLock)
					{
						if (tickerSubscriptions == null)
						{
							// commence une souscription au niveau du ticker
							tickerSubscriptions = new TickerSubscription();
						}
						if (subscription)
						{
							tickerSubscriptions.SetSubscription(feedId, enable);
							if (!enable)
							{
								tickerSubscriptions.SetNotification(feedId,false);
							}
						}
						else if (notification)
						{
							tickerSubscriptions.SetNotification(feedId, enable);
						}

						// Once no listed feed is subscribed, the whole subscription object is
						// dropped, along with any notifications left in it.
						if (!HasFeedSubscriptions())
						{
							// stop la souscription au niveau du ticker
							tickerSubscriptions = null;
						}
					}
					Save();
					return true;
				}
				return false;
			}

		}
	}
}
