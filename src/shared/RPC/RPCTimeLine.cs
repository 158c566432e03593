using System;
using System.Collections.Generic;

namespace telvelio.shared.RPC
{
	/// <summary>
	/// Asks for the subscribed channels' messages: newer than LatestMessageId from TimeKey on, or,
	/// when Older is set, those of the windows from TimeKey back to the window LatestMessageId
	/// then holds (a loader's last time key).
	/// </summary>
	class RPCTimeLineGetMessagesRequest : RPCDeviceRequestBase
	{
		public string LanguageCode;
		public int TimeKey;
		public long LatestMessageId;
		public bool Older;

		public RPCTimeLineGetMessagesRequest()
			: base("timeline/getmessages")
		{
		}

		public override void Pack(PackWriter writer)
		{
			base.Pack(writer);
			writer.Write(LanguageCode);
			writer.Write(TimeKey);
			writer.Write(LatestMessageId);
			writer.Write(Older);
		}

		public override void UnPack(PackReader reader)
		{
			base.UnPack(reader);
			reader.Read(out LanguageCode);
			reader.Read(out TimeKey);
			reader.Read(out LatestMessageId);
			reader.Read(out Older);
		}
	}

	/// <summary>
	/// The messages of one time-key window; Complete when the window holds no others. Sorts by
	/// TimeKey.
	/// </summary>
	class RPCTimeLineSegment : IPackable, IComparable<RPCTimeLineSegment>
	{
		public int TimeKey;
		public bool Complete;
		public List<RPCMessage> Messages = new List<RPCMessage>();

		public int CompareTo(RPCTimeLineSegment other)
		{
			return TimeKey.CompareTo(other.TimeKey);
		}

		public void Pack(PackWriter writer)
		{
			writer.Write(TimeKey);
			writer.Write(Complete);
			writer.Write(Messages);
		}

		public void UnPack(PackReader reader)
		{
			reader.Read(out TimeKey);
			reader.Read(out Complete);
			Messages = reader.ReadList<RPCMessage>();
		}
	}

	class RPCTimeLineGetMessagesResult : IPackable
	{
		public long MessageId;
		public List<RPCTimeLineSegment> TimeLines = new List<RPCTimeLineSegment>();

		public void Pack(PackWriter writer)
		{
			writer.Write(MessageId);
			writer.Write(TimeLines);
		}

		public void UnPack(PackReader reader)
		{
			reader.Read(out MessageId);
			TimeLines = reader.ReadList<RPCTimeLineSegment>();
		}
	}

	class RPCTimeLineGetMessagesResponse : RPCResponse<RPCTimeLineGetMessagesResult>
	{
		public int CurrentTrendTimeKey;

		public override void Pack(PackWriter writer)
		{
			base.Pack(writer);
			writer.Write(CurrentTrendTimeKey);
		}

		public override void UnPack(PackReader reader)
		{
			base.UnPack(reader);
			reader.Read(out CurrentTrendTimeKey);
		}
	}

	class RPCTimeLineGetFeedMessagesRequest : RPCDeviceRequestBase
	{
		public long FeedId;

		public RPCTimeLineGetFeedMessagesRequest()
			: base("timeline/getfeedmessages")
		{
		}

		public override void Pack(PackWriter writer)
		{
			base.Pack(writer);
			writer.Write(FeedId);
		}

		public override void UnPack(PackReader reader)
		{
			base.UnPack(reader);
			reader.Read(out FeedId);
		}
	}

	class RPCTimeLineGetFeedMessagesResponse : RPCListResponse<RPCMessage>
	{
	}

	/// <summary>
	/// One message by its id (or external id), with the window and channel it was seen in.
	/// </summary>
	class RPCTimeLineGetMessageWithExternalIdRequest : RPCDeviceRequestBase
	{
		public long MessageId;
		public int TimeKey;
		public long FeedId;
		public long TickerId;

		public RPCTimeLineGetMessageWithExternalIdRequest()
			: base("timeline/getmessage")
		{
		}

		public override void Pack(PackWriter writer)
		{
			base.Pack(writer);
			writer.Write(MessageId);
			writer.Write(TimeKey);
			writer.Write(FeedId);
			writer.Write(TickerId);
		}

		public override void UnPack(PackReader reader)
		{
			base.UnPack(reader);
			reader.Read(out MessageId);
			reader.Read(out TimeKey);
			reader.Read(out FeedId);
			reader.Read(out TickerId);
		}
	}

	class RPCTimeLineGetMessageResponse : RPCResponse<RPCMessage>
	{
	}

	/// <summary>
	/// Adds or removes a favourite; with UserId and Session it is kept in the user's cloud set. The
	/// answer is an RPCAnnouncementsResponse with what changed since the two latest ids.
	/// </summary>
	class RPCTimeLineFavouriteRequestV2 : RPCDeviceRequestBase
	{
		public long MessageId;
		public long TickerId;
		public long FeedId;
		public int TimeKey;
		public long UserId;
		public RPCSession Session;
		public bool IsFavourite;
		public long LatestAnnouncementId;
		public long LatestSyncId;

		public RPCTimeLineFavouriteRequestV2()
			: base("timeline/favouriteV2")
		{
		}

		public override void Pack(PackWriter writer)
		{
			base.Pack(writer);
			writer.Write(MessageId);
			writer.Write(TickerId);
			writer.Write(FeedId);
			writer.Write(TimeKey);
			writer.Write(UserId);
			writer.WriteEx(Session);
			writer.Write(IsFavourite);
			writer.Write(LatestAnnouncementId);
			writer.Write(LatestSyncId);
		}

		public override void UnPack(PackReader reader)
		{
			base.UnPack(reader);
			reader.Read(out MessageId);
			reader.Read(out TickerId);
			reader.Read(out FeedId);
			reader.Read(out TimeKey);
			reader.Read(out UserId);
			reader.Read(out Session);
			reader.Read(out IsFavourite);
			reader.Read(out LatestAnnouncementId);
			reader.Read(out LatestSyncId);
		}
	}
}
