/*
 * Caches a timeline on disk. An index file holds TimeLine, the list of segments, each carrying its
 * TimeKey and flags. Each segment's messages sit in their own file, named from its TimeKey.
 * LoadTimeLine reads the index, loads messages for only the newest segments, and subscribes to
 * message deletions. Save writes the index and then every segment that has changed.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.IO;
using System.Collections;

using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json.Converters;

using Xamarin.Forms;

using telvelio.shared;
using telvelio.shared.RPC;

namespace telvelio
{
	/// <summary>
	/// One time-key window of a timeline, kept in its own cache file; segments sort newest first.
	/// </summary>
	class TimeLineSegment : IPackable, IComparer<TimeLineSegment>, IComparable<TimeLineSegment>
	{
		class TimeLineSegmentMessages : IPackable
		{
			public List<TimeLineMessageViewItem> Messages = new List<TimeLineMessageViewItem>();

			// needed for unpacking from seaializer
			public TimeLineSegmentMessages()
			{
			}

			public void Pack(PackWriter writer)
			{
				writer.Write(Messages);
			}

			public void UnPack(PackReader reader)
			{
				// Items whose Ticker is null are dropped while reading.
				int count = reader.ReadInt32();
				for (int i = 0; i < count; i++) {
					TimeLineMessageViewItem item = reader.ReadObjectEx<TimeLineMessageViewItem>();
					if (item.Ticker != null) {
						Messages.Add(item);
					}
				}
			}
		}

		public long MessageId;
		public bool Completed;

		PackableFile<TimeLineSegmentMessages> messageFile;

		public TimeLineSegment()
		{
		}

		public TimeLineSegment(int timeKey)
		{
			this.TimeKey = timeKey;
			// Each segment's messages live in TimeLine/TimeLineSegments_<timeKey>.pak; the
			// parameterless constructor leaves the file unset until UnPack builds it.
			messageFile = new PackableFile<TimeLineSegmentMessages>(Path.Combine(TimeLine.TimeLinePath, "TimeLineSegments_" + timeKey + ".pak"), 2, IO.Storage.CacheStorage);
		}

		public int TimeKey { get; private set; }


		List<TimeLineMessageViewItem> Messages {
			get {
				return this.messageFile.Item.Messages;
			}
		}

		public bool Dirty { get; private set; }
		public bool Active { get; private set; }

		public bool LoadMessages()
		{
			this.Active = messageFile.Load();

			// BinarySearch in AddMessageItem and DeleteMessage relies on this sorted order.
			Messages.Sort();

			return this.Active;
		}

		public bool SaveMessages()
		{
			if (this.Dirty) {
				this.Dirty = false;
				return messageFile.Save();
			} else {
				return true;
			}
		}

		public void Delete()
		{
			messageFile.Delete();
		}

		public static TimeLineSegment NewActiveSegment(int timeKey)
		{
			// Dirty makes the first Save write the file even while it is empty.
			return new TimeLineSegment(timeKey) { Active = true, Dirty = true };
		}

		// returns true if the messageItem was added to the segment
		public bool AddMessageItem(TimeLineMessageViewItem messageItem)
		{
			bool added = false;

			// The probe wraps the incoming message so the search uses the items' own ordering. A
			// new item is appended at the end, so the list may be out of order until
			// SortMessageItems runs. Dirty and Active are set even for a duplicate.
			if (Messages.BinarySearch(new TimeLineMessageViewItem(TimeLineMessageViewItem.ItemType.Message, messageItem.Message, null)) < 0) {
				Messages.Add(messageItem);
				added = true;
			}

			this.Dirty = true;
			this.Active = true;

			return added;
		}

		public void SortMessageItems()
		{
			this.Messages.Sort();
			this.Dirty = true;
		}

		public int MessageItemsCount {
			get {
				return this.Messages.Count;
			}
		}

		public IList<TimeLineMessageViewItem> MessageItems {
			get {
				return this.Messages;
			}
		}

		public void DeleteMessage(RPCMessage message)
		{
			int index = Messages.BinarySearch(new TimeLineMessageViewItem(TimeLineMessageViewItem.ItemType.Message, message, null));
			if (index >= 0) {
				Messages.RemoveAt(index);
				this.Dirty = true;
				// The removal is saved straight away rather than waiting for TimeLine.Save.
				this.SaveMessages();
			}
		}

		public void Pack(PackWriter writer)
		{
			// Messages are not packed here; they are in the segment's own file. UnPack reads these
			// three fields back in this order.
			writer.Write(Completed);
			writer.Write(MessageId);

			// version 2 does not need the tickerId
			writer.Write(TimeKey);
		}

		public void UnPack(PackReader reader)
		{
			this.Completed = reader.ReadBoolean();
			this.MessageId = reader.ReadInt64();

			// this gets re packed on next save!
			this.TimeKey = reader.ReadInt32();

			// The file path is rebuilt from the key just read, so a segment read from the index
			// can load its messages.
			messageFile = new PackableFile<TimeLineSegmentMessages>(Path.Combine(TimeLine.TimeLinePath, "TimeLineSegments_" + TimeKey + ".pak"), 2, IO.Storage.CacheStorage);
		}

		/// <summary>
		/// Both comparisons are negated, so larger TimeKeys, the newer windows, come first.
		/// </summary>
		public int Compare(TimeLineSegment a, TimeLineSegment b)
		{
			return a.TimeKey.CompareTo(b.TimeKey) * -1;
		}

		public int CompareTo(TimeLineSegment segment)
		{
			return TimeKey.CompareTo(segment.TimeKey) * -1;
		}
	}

	class TimeLine : IPackable
	{
		PackableFile<TimeLine> timeLineFile;

		public List<TimeLineSegment> Segments = new List<TimeLineSegment>();

		public const string TimeLinePath = "TimeLine";

		public TimeLine()
		{

		}

		void Init()
		{
			// Only LoadTimeLine calls this, after timeLineFile is set.
			PubSub.Subscribe<MessageDeletedEvent>(this, MessageDeleted);
		}

		void MessageDeleted(MessageDeletedEvent del)
		{
			try {
				// A probe segment is enough because segments compare only on TimeKey. Lookup
				// failures are swallowed. A segment not loaded yet is loaded first, so the message
				// is removed from its file.
				int index = Segments.BinarySearch(new TimeLineSegment(del.Message.TimeKey));
				if (index >= 0) {
					TimeLineSegment segment = Segments[index];
					if (!segment.Active)
						segment.LoadMessages();
					segment.DeleteMessage(del.Message);
				}
			} catch {
			}
		}

		public void Save()
		{
			// The index file is saved first, then each segment writes its messages only if Dirty.
			timeLineFile.Save();
			for (int i = 0; i < Segments.Count; i++) {
				Segments[i].SaveMessages();
			}
		}

		public static async Task<TimeLine> LoadTimeLine(string fileName, int messageLimit = 150)
		{
			var storage = telvelio.IO.Storage.CacheStorage;
			var file = new PackableFile<TimeLine>(Path.Combine(TimeLinePath, fileName), 2, storage);

			await file.LoadAsync();
			var timeLine = file.Item;

			// Without this, Save would have no file to write to.
			timeLine.timeLineFile = file;
			timeLine.Init();

			int total = 0;

			// only load the messages from a limited number of segments to start with
			// this keeps the memory down and makes the load times shorter
			for (int i = 0; i < timeLine.Segments.Count; i++) {
				TimeLineSegment segment = timeLine.Segments [i];
				segment.LoadMessages ();
				total = total + segment.MessageItemsCount;
				if (total > messageLimit) {
					break;
				}
			}

			return timeLine;
		}

		public void Pack(PackWriter writer)
		{
			writer.Write(this.Segments);
		}

		public void UnPack(PackReader reader)
		{
			var oldestDateTime = DateTime.UtcNow.AddDays(-14);

			int count = reader.ReadInt32();
			for (int i = 0; i < count; i++) {
				TimeLineSegment segment = reader.ReadObjectEx<TimeLineSegment>();
				if (segment == null) {
					continue;
				}

				try {
					// Used as a check: a TimeKey that makes this call throw skips the segment.
					shared.RPC.RPCMessage.ChangeTimeKey(segment.TimeKey, -1);
				} catch {
					continue;
				}

				DateTime dt = RPCMessage.ParseTimeKey(segment.TimeKey);
				// A segment older than 14 days has its message file deleted and is dropped, but
				// the first valid segment read is always kept, whatever its age.
				if (dt < oldestDateTime && this.Segments.Count > 0) {
					segment.Delete();
					continue;
				}

				this.Segments.Add(segment);
			}

			// Sorts newest first, as MessageDeleted's BinarySearch needs.
			this.Segments.Sort();
		}
	}
}
