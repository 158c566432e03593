using System;
using System.Collections.Generic;
using System.Linq;
using telvelio.shared;
using telvelio.shared.RPC;
using Xamarin.Forms;

namespace telvelio
{
    class FavouriteListItem : IPackable, IGenericListViewItem<FavouriteListItem>
    {
        public long TickerId;
        public RPCTicker Ticker;
        public DateTime LastAdded { get; private set; }

        /// <summary>
        /// The most messages a favourite shows; UnPack also keeps no more than this number when
        /// LatestOnly is set.
        /// </summary>
        public const int MaxLatestCount = 5;

        List<RPCMessage> Messages = new List<RPCMessage>();

        public FavouriteListItem()
        {
        }

        public int MessageCount
        {
            get;
            private set;
        }

        /// <summary>
        /// This is static, so it affects every UnPack in the process.
        /// </summary>
        public static bool LatestOnly = false;

        public void AddMessage(RPCMessage message)
        {
            // Removing first keeps each message id at most once; a message added again moves to
            // the front.
            RemoveMessage(message.MessageId);
            Messages.Insert(0, message);

            MessageCount = Messages.Count;

            LastAdded = DateTime.UtcNow;
        }

        public RPCMessage FirstMessage => Messages.FirstOrDefault();

        public IEnumerable<RPCMessage> MessagesEnum => Messages;

        public bool Contains(long messageId)
        {
            return Messages.Exists(x => x.MessageId == messageId);
        }

        public void RemoveMessage(long messageId)
        {
            Messages.RemoveAll(m => m.MessageId == messageId);
            MessageCount = Messages.Count;
        }

        public FavouriteListItem Item => this;

        public void Pack(PackWriter writer)
        {
            writer.WriteEx(Ticker);
            writer.Write(LastAdded);
            // UnPack reads this back as a count followed by the messages.
            writer.Write(Messages);
        }

        public void UnPack(PackReader reader)
        {
            Ticker = reader.ReadObjectEx<RPCTicker>();
            LastAdded = reader.ReadDateTime();
			var count = reader.ReadInt32();
            // Keeps the full stored count even when LatestOnly keeps only the first messages, so
            // "more" stays right. The messages not kept are still read past.
            MessageCount = count;
            for (int i = 0; i < count; i++)
			{
				if (LatestOnly && i >= MaxLatestCount)
				{
                    reader.ReadObjectEx<RPCMessage>();
                    continue;
				}

				RPCMessage m = reader.ReadObjectEx<RPCMessage>();
				Messages.Add(m);
			}
        }
    }
}
