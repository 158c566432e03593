/*
 * Schedules per-host sync work for one bridge type. Callers queue add and remove requests from any
 * thread with QueueSyncItem. Each UpdateAndSync call applies those requests, grouping items by
 * host into HostData objects. It then walks a rotating list of hosts and starts background
 * processing for those that are due, never running more than MaxTaskCount tasks at once. Each
 * started task sends every URL entry of its host to the processor, then unlocks the host and frees
 * its task slot.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using telvelio.shared;
using telvelio.system;

namespace telvelio.bridgeservice
{
    abstract class Bridge
    {
        #region Members

        BridgeManager bridgeManager;
        Processor processor;

        /// <summary>
        /// Guards only the pending queue, which QueueSyncItem may fill from other threads.
        /// </summary>
        object updateLock = new object();
        List<BridgeSyncItem> newItems = new List<BridgeSyncItem>();

        /// <summary>
        /// These host tables are changed only inside UpdateAndSync and without a lock, so calls to
        /// UpdateAndSync must not overlap.
        /// </summary>
        Dictionary<string, HostData> hostDataLookup = new Dictionary<string, HostData>();
        Dictionary<long, HostData> hostDataIdentifierLookup = new Dictionary<long, HostData>();
        /// <summary>
        /// Round-robin order of hosts. New hosts go to the front, visited ones move to the back,
        /// and removed ones are dropped when they are next visited.
        /// </summary>
        LinkedList<HostData> hostDataList = new LinkedList<HostData>();

        /// <summary>
        /// Copied into each HostData when it is created, so changing it later only affects hosts
        /// added afterwards.
        /// </summary>
        protected TimeSpan ProcessDelay = TimeSpan.FromMinutes(10);

        /// <summary>
        /// taskCount is raised on the scheduling thread and lowered by finished tasks, so every
        /// read and write goes through countLock.
        /// </summary>
        object countLock = new object();
        int taskCount = 0;
        protected int MaxTaskCount = 1;

        #endregion

        #region Initialization

        protected Bridge(BridgeType bridgeType, BridgeManager bridgeManager, Processor processor)
        {
            BridgeType = bridgeType;
            this.bridgeManager = bridgeManager;
            this.processor = processor;
        }

        public BridgeType BridgeType { get; private set; }

        #endregion

        public void QueueSyncItem(BridgeSyncItem syncItem)
        {
            lock (updateLock)
            {
                newItems.Add(syncItem);
            }
        }

        /// <summary>
        /// Creates the host's HostData on first use and records which host owns the item's
        /// identifier, so RemoveSyncItem can find it by id alone.
        /// </summary>
        void AddSyncItem(BridgeSyncItem syncItem)
        {
            string host = syncItem.Config.GetHost();
            HostData hostData = null;
            
            if (!hostDataLookup.TryGetValue(host, out hostData))
            {
                hostData = new HostData(host);
                hostData.ProcessDelay = ProcessDelay;

                hostDataLookup[host] = hostData;
                hostDataList.AddFirst(hostData);
            }

            hostDataIdentifierLookup[syncItem.Identifier] = hostData;
            hostData.AddSyncItem(syncItem);
        }

        /// <summary>
        /// Unknown identifiers are ignored. When the host reports itself removed, its name is freed
        /// in the lookup, so a later add creates a fresh HostData. Its list node is dropped later
        /// by the scheduling loop.
        /// </summary>
        void RemoveSyncItem(BridgeSyncItem syncItem)
        {
            long id = syncItem.Identifier;
            HostData hostData = null;

            if (hostDataIdentifierLookup.TryGetValue(id, out hostData))
            {
                hostDataIdentifierLookup.Remove(id);
                hostData.RemoveSyncItem(syncItem);

                if (hostData.Removed)
                {
                    hostDataLookup.Remove(hostData.Host);
                }
            }
        }

        bool TaskAvailable
        {
            get
            {
                lock (countLock)
                {
                    return taskCount < MaxTaskCount;
                }
            }
        }
        
        public async Task UpdateAndSync()
        {
            await Task.Delay(0).ConfigureAwait(false);

            List<BridgeSyncItem> addItems = null;

            // Swaps in a new list under the lock, so producers are blocked only for the swap and
            // the items are applied outside it.
            lock (updateLock)
            {
                if (newItems.Count > 0)
                {
                    addItems = newItems;
                    newItems = new List<BridgeSyncItem>();
                }
            }

            if (addItems != null)
            {
                for (int i = 0; i < addItems.Count; ++i)
                {
                    var item = addItems[i];
                    // Every item first removes any earlier entry with the same identifier. An Add
                    // then replaces that entry, while a Remove, or an Add for another bridge type,
                    // simply drops it.
                    RemoveSyncItem(item);

                    if (item.SyncType == BridgeSyncType.Add && item.BridgeType == BridgeType)
                    {
                        AddSyncItem(item);
                    }
                }
            }

            if (TaskAvailable)
            {
                var current = hostDataList.First;
                var last = hostDataList.Last;
                var now = DateTime.UtcNow;

                // Visits each host at most once per call. Because visited nodes move to the back,
                // the loop stops after the node that was last at the start. The walk also ends
                // when no task slot is free, or at the first active host whose NextUpdate is still
                // in the future, which keeps its place.
                while (current != null)
                {
                    if (!TaskAvailable)
                    {
                        break;
                    }

                    var next = current.Next;
                    var hostData = current.Value;

                    if (!hostData.Removed && !hostData.Locked)
                    {
                        if (hostData.NextUpdate >= now)
                        {
                            break;
                        }

                        // A slot is taken and the host's URL entries are processed in a background
                        // task only if LockAndUpdateHostData returns true. The finally block
                        // always unlocks the host and returns the slot, even when processing
                        // throws.
                        var locked = hostData.LockAndUpdateHostData();
                        if (locked)
                        {
                            lock (countLock)
                            {
                                ++taskCount;
                            }

                            Helper.FireAndForget(Task.Run(async delegate
                            {
                                try
                                {
                                    foreach (var urlData in hostData.UrlDataList)
                                    {
                                        await processor.ProcessUrlData(urlData).ConfigureAwait(false);
                                    }
                                }
                                finally
                                {
                                    hostData.UnlockHostData();

                                    lock (countLock)
                                    {
                                        --taskCount;
                                    }
                                }
                            }));
                        }
                    }

                    // The visited node moves to the back of the list, except a removed host, which
                    // leaves the list here.
                    hostDataList.Remove(current);
                    if (!hostData.Removed)
                    {
                        hostDataList.AddLast(current);
                    }

                    current = current != last ? next : null;
                }
            }
        }
    }
}
