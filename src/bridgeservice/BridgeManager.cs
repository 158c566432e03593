/*
 * Holds one Bridge per BridgeType, sorts incoming messages into a plain list and an image list,
 * and keeps each bridge syncing in its own repeating loop. Init fixes the order: it registers
 * every bridge, blocks until bridge data is loaded, starts the two queue runners, then starts one
 * loop per registered bridge. The two queue lists are shared state guarded by listLock.
 */
using System;
using System.Collections.Generic;

using System.Threading.Tasks;

using telvelio.shared;

namespace telvelio.bridgeservice
{
    class BridgeManager
    {
        public class QueueItem
        {
            public BridgeSyncItem SyncItem;

            public Message Message;
        }

        /// <summary>
        /// A single lock covers both plainItemList and imageItemList; QueueMessages holds it for
        /// the whole batch.
        /// </summary>
        private object listLock = new object();

        private List<QueueItem> plainItemList = new List<QueueItem>();

        private List<QueueItem> imageItemList = new List<QueueItem>();

        private Dictionary<BridgeType, Bridge> bridgeTable = new Dictionary<BridgeType, Bridge>();

        private static DateTime zeroHour = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static DateTime ZeroHour
        {
            get { return zeroHour; }
        }

        /// <summary>
        /// Counts seconds from ZeroHour in UTC, so 90 gives ZeroHour plus 1 minute 30 seconds.
        /// Negative values fall before ZeroHour, and a result outside DateTime's range makes
        /// AddSeconds throw.
        /// </summary>
        public static DateTime UnixTimeStampToDateTime(long timestamp)
        {
            return zeroHour.AddSeconds(timestamp);
        }

        public BridgeManager()
        {
        }

        public Task LoadBridgeData()
        {
            // un-implemented
            return Task.Delay(0);
        }

        private Task RunPlainQueue()
        {
            // un-implemented
            return Task.Delay(0);
        }

        private Task RunImageQueue()
        {
            // un-implemented
            return Task.Delay(0);
        }

        public Task SaveChanges(HostData hostData)
        {
            // un-implemented
            return Task.Delay(0);
        }

        public static void Warning(string warning, params object[] parameters)
        {
            // un-implemented
        }

        public static void Notification(string notification, params object[] parameters)
        {
            // un-implemented
        }

        public static void Error(string error, params object[] parameters)
        {
            // un-implemented
        }

        public static System.Net.Http.HttpClientHandler NewHttpClientHandler
        {
            get { return App.NewClientHandler(); }
        }

        public static bool UseCurl
        {
            get;
            protected set;
        }

        public static string FacebookAccessToken
        {
            get;
            private set;
        }

        public static string TwitterAccessToken
        {
            get;
            private set;
        }

        /// <summary>
        /// Wait() blocks the caller until loading finishes, so no queue or loop starts before
        /// bridge data is in place. The loops begin only after all eleven bridges are registered.
        /// </summary>
        private void Init()
        {
            RegisterBridge(new RssBridge(this));
            RegisterBridge(new RedditBridge(this));
            RegisterBridge(new YouTubeBridge(this));
            RegisterBridge(new TumblrBridge(this));
            RegisterBridge(new BuzzFeedBridge(this));
            RegisterBridge(new FlickrBridge(this));
            RegisterBridge(new PinterestBridge(this));
            RegisterBridge(new DeviantArtBridge(this));
            RegisterBridge(new InstagramBridge(this));
            RegisterBridge(new FacebookBridge(this));
            RegisterBridge(new TwitterBridge(this));

            // Load

            LoadBridgeData().Wait();

            // Start Queues

            Task.Run(RunPlainQueue);
            Task.Run(RunImageQueue);

            // start loops

            foreach (Bridge bridge in (bridgeTable.Values))
            {
                // Each foreach iteration has its own bridge variable, so every lambda starts the
                // loop for its own bridge. The returned tasks are not awaited.
                Task.Run(() => BridgeLoop(bridge));
            }
        }

        /// <summary>
        /// Routes each item by ImageUrl: null or empty goes to the plain list, anything else, even
        /// whitespace, goes to the image list. Items keep their order within each list, and an item
        /// with a null Message throws.
        /// </summary>
        public void QueueMessages(List<QueueItem> queueItems)
        {
            lock (listLock)
            {
                foreach (var item in queueItems)
                {
                    if (string.IsNullOrEmpty(item.Message.ImageUrl))
                    {
                        // add to plain queue

                        plainItemList.Add(item);
                    }
                    else
                    {
                        // add to image list

                        imageItemList.Add(item);
                    }
                }
            }
        }

        private void UpdateSyncItem(BridgeSyncItem item)
        {
            // Hands the same sync item to every registered bridge through QueueSyncItem.
            foreach (var bridge in bridgeTable.Values)
            {
                bridge.QueueSyncItem(item);
            }
        }

        /// <summary>
        /// Each pass waits one second, runs UpdateAndSync, then starts a fresh pass on a new task
        /// instead of looping, so no await chain builds up and passes for one bridge never overlap.
        /// If UpdateAndSync throws, the rescheduling line is not reached and that bridge's loop
        /// stops.
        /// </summary>
        private async Task BridgeLoop(Bridge bridge)
        {
            // wait for start

            await Task.Delay(TimeSpan.FromSeconds(1)).ConfigureAwait(false);

            await bridge.UpdateAndSync().ConfigureAwait(false);
            Helper.FireAndForget(Task.Run(() => this.BridgeLoop(bridge)));
        }

        private void RegisterBridge(Bridge bridge)
        {
            // Dictionary.Add throws on a repeated BridgeType, so each registered bridge must
            // report a distinct type.
            bridgeTable.Add(bridge.BridgeType, bridge);
        }
    }
}
