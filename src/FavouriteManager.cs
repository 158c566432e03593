/*
 * Keeps a local record of favourite messages: a set of message ids saved in an index file, plus
 * one packed file per ticker holding that ticker's favourite messages. The static constructor
 * loads the index and folds in ids from an older single-file list. Adding or removing a favourite
 * changes the set, saves the index, edits the ticker file and then publishes PubSub events. The
 * Local methods also adjust the message's count and post a request first, either awaiting the
 * reply (sync) or sending it on the main thread without waiting. LoadFavouriteListItems reads
 * every ticker file, fills in missing or stale ticker data, and returns the lists newest first.
 */
using System;
using System.Linq;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Timers;
using System.Runtime.CompilerServices;

using Xamarin.Forms;

using telvelio.shared;
using telvelio.system;
using telvelio.shared.RPC;
using telvelio.IO;
using File = System.IO.File;

namespace telvelio
{
	internal static class FavouriteManager
	{
		public const string FavouritesFolder = "Favorites";


		/// <summary>
		/// Holds the ids of all favourite messages, packed as a set of longs, so IsFavourite needs
		/// no disk access.
		/// </summary>
		private class FavouritesIndex : IPackable
		{
			public HashSet<long> Favourites = new HashSet<long>();


			public void Pack(PackWriter writer)
			{
				writer.Write(Favourites, PackWriter.Long);
			}


			public void UnPack(PackReader reader)
			{
				Favourites = reader.ReadHashSet(PackReader.Long);
			}
		}


		private static Storage storage;
		private static PackableFile<FavouritesIndex> indexFile;
		/// <summary>
		/// Replaced by indexFile.Item once the constructor has loaded the file; the add and remove
		/// methods change this set and then call indexFile.Save.
		/// </summary>
		private static FavouritesIndex indexData = new FavouritesIndex();


		static FavouriteManager()
		{
			storage = Storage.DocumentStorage;

			indexFile = new PackableFile<FavouritesIndex>("FavouriteIndex.lst", 2, storage);
			indexFile.Load();
			indexData = indexFile.Item;

			// Any failure while migrating is swallowed, so a bad old file never stops the manager
			// from starting; the old file is deleted only after every entry has been read and the
			// index saved.
			try
			{
				// Migrate from V1 favourites index to faster individual File per message Index.
				var sourcePath = Path.Combine(storage.RootPath, FavouritesFolder, "Favorites.lst");

				if (File.Exists(sourcePath))
				{
					using (var stream = File.OpenRead(sourcePath))
					{
						using (var packReader = new PackReader(stream))
						{
							// The old file holds one Social object; only entries whose FavInfo is
							// set count as favourites, keyed by their MessageId.
							var social = packReader.ReadObjectEx<Social>();

							foreach (var info in social.SocialInfoList)
							{
								if (info.FavInfo != null)
									indexData.Favourites.Add(info.MessageId);
							}
						}
					}

					// Saving comes before deleting, so if deleting fails the old file is read
					// again on the next start; the HashSet absorbs the repeated ids.
					indexFile.Save();
					File.Delete(sourcePath);
				}
			}
			catch
			{
			}
		}


		/// <summary>
		/// Builds a handle for FavouritesFolder plus the ticker id, e.g. ticker 42 gives
		/// "Favorites/42.pak"; nothing is read until Load or LoadAsync is called.
		/// </summary>
		public static PackableFile<FavouriteListItem> GetTickerFile(long tickerId)
		{
			return new PackableFile<FavouriteListItem>(Path.Combine(FavouritesFolder, tickerId + ".pak"), 2, storage);
		}


		public static async Task<List<FavouriteListItem>> LoadFavouriteListItems()
		{
			var files = await storage.FileList(FavouritesFolder, "*.pak");
			var list = new List<FavouriteListItem>();

			// Stays set for the whole loop so each ticker file is read only in part, and is
			// cleared after the loop so later loads read full lists.
			FavouriteListItem.LatestOnly = true;

			foreach (var file in files)
			{
				// Takes the part before the first dot, so "42.pak" gives 42; names whose first
				// part is not a number are skipped.
				var tickerIdPart = file.Split('.')[0];
				var tickerId = 0L;

				if (long.TryParse(tickerIdPart, out tickerId))
				{
					var listFile = FavouriteManager.GetTickerFile(tickerId);
					var haveFile = await listFile.LoadAsync();
					var item = listFile.Item;

					// Files for which LoadAsync returns false are left out of the result.
					if (haveFile)
					{
						item.TickerId = tickerId;

						if (item.Ticker != null)
						{
              var tickerInfo = TickerManager.GetTickerInfo(item.Ticker.TickerId, item.Ticker.Revision);

							if (tickerInfo != null && tickerInfo.Ticker != null && item.Ticker.Revision != tickerInfo.Ticker.Revision)
							{
								// A stored ticker whose revision differs from the cached one is
								// replaced and written back, so later loads skip this step; a list
								// read only in part (LatestOnly) is not written back, or it would
								// lose its older messages.
								item.Ticker = tickerInfo.Ticker;
								if (item.MessageCount <= FavouriteListItem.MaxLatestCount)
									await listFile.SaveAsync();
							}
						}

						// With no stored ticker, the last message in MessagesEnum supplies the
						// ticker id and revision, looked up first in the cache and then
						// asynchronously; the result is saved under the same rule as above.
						if (item.Ticker == null && item.MessageCount > 0)
						{
              var message = item.MessagesEnum.Last();
							var tickerInfo = TickerManager.GetTickerInfo(message.TickerId, message.TickerRevision);

							if (tickerInfo == null)
								tickerInfo = await TickerManager.GetTickerInfoAsync(message.TickerId, message.TickerRevision);

							if (tickerInfo != null)
								item.Ticker = tickerInfo.Ticker;

							if (item.Ticker != null && item.MessageCount <= FavouriteListItem.MaxLatestCount)
								await listFile.SaveAsync();
						}

						// Lists with no messages are left out, though their files stay on disk.
						if (item.MessageCount > 0)
							list.Add(listFile.Item);
					}
				}
			}

			FavouriteListItem.LatestOnly = false;
			// Compares b against a, so larger LastAdded values come first.
			list.Sort((a, b) => { return b.LastAdded.CompareTo(a.LastAdded); });

			return list;
		}
		
	

		/// <summary>
		/// User id and session are filled only when sync is true; otherwise they are sent as 0 and
		/// null. When sync is true, CloudManager and the local files change only if the response
		/// has a result, so a failed post leaves local state as it was.
		/// </summary>
		private static async Task PostFavourite(RPCMessage message, bool sync, bool addFavourite)
		{
			var userId = 0L;
			RPCSession session = null;

			if (sync)
			{
				userId = CoreInfo.GetUserId(0);
				session = CoreInfo.GetUserSession();
			}

			var request = new RPCTimeLineFavouriteRequestV2
			{
				Device = CoreInfo.GetDevice(),
				MessageId = message.MessageId,
				TickerId = message.TickerId,
				FeedId = message.FeedId,
				TimeKey = message.TimeKey,
				UserId = userId,
				Session = session,
				IsFavourite = addFavourite,
				AnnoucementReceiver = CoreInfo.GetUserId(0),
				LatestAnnouncementId = AnnouncementManager.LatestAnnoucementId,
				LatestSyncId = CloudManager.LatestSyncId
			};

			if (sync)
			{
				var response = await App.Instance.Post<RPCAnnouncementsResponse>(request);

				if (response.HasResult())
				{
					CloudManager.UpdateFavourite(message.TickerId, message.MessageId, addFavourite);

					if (addFavourite)
						await AddFavourite(message.TickerId, message.MessageId, message);
					else
						await RemoveFavourite(message.TickerId, message.MessageId, message);
				}
			}
			else
			{
				// This lambda is not awaited, so the local change below is applied whatever the
				// send returns.
				Device.BeginInvokeOnMainThread(async () => 
					{
						var client = new Client() { Verbose = false };

						await client.SendRequest<RPCTrendResponse>(request).ConfigureAwait(false);
					});

				if (addFavourite)
					await AddFavourite(message.TickerId, message.MessageId, message);
				else
					await RemoveFavourite(message.TickerId, message.MessageId, message);
			}
		}


		public static async Task AddLocalFavourite(RPCMessage message, bool sync)
		{
			// The count rises before the post, whatever its result.
			message.FavoriteCount++;

			await FavouriteManager.PostFavourite(message, sync, true);

			// A second, trend-related request is sent on the main thread without being awaited.
			Device.BeginInvokeOnMainThread(async () => 
			{
				var request = new RPCTrendFavoriteRequest
				{
					Device = CoreInfo.GetDevice(),
					MessageId = message.MessageId,
					LanguageCode = App.LanguageCode,
					CountryCode = App.RegionCode()
				};

				var client = new Client() { Verbose = false };

				await client.SendRequest<RPCTrendResponse>(request).ConfigureAwait(false);
			});
		}


		public static async Task RemoveLocalFavourite(RPCMessage message, bool sync)
		{
			// Clamped at zero, so a count of 0 stays 0.
			message.FavoriteCount = Math.Max(0, message.FavoriteCount - 1);

			await FavouriteManager.PostFavourite(message, sync, false);
		}


		public static async Task AddFavourite(long tickerId, long messageId, RPCMessage message)
		{
			// A null message changes nothing and publishes no event.
			if (message != null)
			{
				indexData.Favourites.Add(messageId);
				indexFile.Save();

				var listFile = FavouriteManager.GetTickerFile(tickerId);
				var haveFile = await listFile.LoadAsync();

				if (haveFile)
				{
					listFile.Item.TickerId = tickerId;

					var newest = listFile.Item.FirstMessage;

					// Only the newest message is compared; if it already has this id, the method
					// returns before publishing either event.
					if (newest != null && newest.MessageId == messageId)
						return;

					listFile.Item.AddMessage(message);
					await listFile.SaveAsync();


					var publishAdded = new FavouriteListItemAddedEvent();

					publishAdded.MessageId = messageId;
					publishAdded.TickerId = tickerId;
					publishAdded.ListItem = listFile.Item;

					await PubSub.PublishAsync(publishAdded);
				}

				// Sent even when no ticker file loaded, in which case only the index has changed.
				var publishFavourite = new FavouriteAddedEvent();

				publishFavourite.MessageId = messageId;
				publishFavourite.TickerId = tickerId;

				await PubSub.PublishAsync(publishFavourite);
			}
		}


		public static async Task RemoveFavourite(long tickerId, long messageId, RPCMessage message = null)
		{
			// The index is updated and saved even when no ticker file exists or it lacks the id.
			indexData.Favourites.Remove(messageId);
			indexFile.Save();

			var listFile = FavouriteManager.GetTickerFile(tickerId);
			var haveFile = await listFile.LoadAsync();

			if (haveFile)
			{
				if (listFile.Item.Contains(messageId))
				{
					listFile.Item.TickerId = tickerId;

					listFile.Item.RemoveMessage(messageId);

					await listFile.SaveAsync();

					var publishRemove = new FavouriteListItemRemovedEvent();

					publishRemove.MessageId = messageId;
					publishRemove.TickerId = tickerId;
					publishRemove.ListItem = listFile.Item;

					await PubSub.PublishAsync(publishRemove);
				}
			}

			// Published on every call, even when the id was not a favourite.
			var publishFavourite = new FavouriteRemovedEvent();

			publishFavourite.MessageId = messageId;
			publishFavourite.TickerId = tickerId;

			await PubSub.PublishAsync(publishFavourite);
		}


		public static bool IsFavourite(long messageId)
		{
			return indexData.Favourites.Contains(messageId);
		}
	}
}
