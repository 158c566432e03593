/*
 * A timeline list entry that is a message, loader, trend or advertisement, sorted newest message
 * id first and packable for storage. Packing writes the message, only the ticker id, and the type.
 * Unpacking looks the ticker up by id and the message's ticker revision, and falls back to a
 * wrapper holding just the id.
 */
using System;
using telvelio.shared;
using telvelio.shared.RPC;

namespace telvelio
{
	class TimeLineMessageViewItem : MessageViewItemGeneric<TimeLineMessageViewItem>, IPackable, IComparable<TimeLineMessageViewItem>
	{
		public LoaderInfo LoaderInfo;

        public bool SkipSeparatorLine;

		public TimeLineMessageViewItem()
		{
		}

        public TimeLineMessageViewItem(ItemType type)
		{
			Type = type;
		}

		public TimeLineMessageViewItem(ItemType type, RPCMessage message, RPCTicker ticker) : base(message, ticker)
		{
			Type = type;
            UpdateFeed();
		}

        public enum ItemType
        {
            Message,
            Loader,
            Trend,
            Advertisement
        }

        public ItemType Type
        {
            get;
            private set;
        }

        public override TimeLineMessageViewItem Item => this;

        /// <summary>
        /// Negating the comparison sorts larger ids first: this id 10 against item id 20 gives -1 *
        /// -1 = 1, so 20 comes before 10.
        /// </summary>
        public int CompareTo(TimeLineMessageViewItem item)
		{
            return Message.MessageId.CompareTo(item.Message.MessageId)*-1;
		}

		public virtual void Pack(PackWriter writer)
		{
			writer.WriteEx(Message);
			writer.Write(Ticker.TickerId);
			writer.Write((int)Type);
		}

		public virtual void UnPack(PackReader reader)
		{
			Message = reader.ReadObjectEx<RPCMessage>();
			var tickerId = reader.ReadInt64();

            var tickerInfo = TickerManager.GetTickerInfo(tickerId, Message.TickerRevision);
			if(tickerInfo != null)
			{
				Ticker = tickerInfo.Ticker;
			}
			else
			{
                Ticker = new RPCTickerWrapper(tickerId);
            }

			UpdateFeed();

			// Type is read last, in the order Pack writes it.
			Type = (ItemType)reader.ReadInt32();
        }
	}

	class LoaderInfo
	{
		public int StartTimeKey; // newest time key still to load
		public int EndTimeKey;   // oldest time key to load
	}
}
