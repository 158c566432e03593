/*
 * Defines the packed announcement messages: the announcement record, the check, query and list
 * requests, their results and the response wrappers. Each type writes its fields through
 * PackWriter and reads them back through PackReader in exactly the same order, so a type's Pack
 * and UnPack must change together. Requests pack their base fields first and pass their route to
 * the base constructor. The result types write FavouritesList only when PackVersion is at least 2.
 * Their response wrappers hand out empty lists when a result or list is missing.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace telvelio.shared.RPC
{
	internal class RPCAnnouncement : IPackable
	{
		public RPCAnnouncement(long receiver, RPCAnnouncementType type)
		{
			Receiver = receiver;
			Type = type;
		}

		/// <summary>
		/// Leaves Receiver and Type at their defaults until UnPack fills them.
		/// </summary>
		public RPCAnnouncement()
		{


		}

		public long Receiver { get; private set; }

		public RPCAnnouncementType Type { get; private set; }

		public long AnnoucementId;

		public long Timestamp;

		public long ExternalId1;

		public long ExternalId2;

		public string Payload;

		public void Pack(PackWriter writer)
		{
			writer.Write(Receiver);
			// Enum values travel as Int32. UnPack casts the number back without checking that it
			// names a defined RPCAnnouncementType.
			writer.Write((int)Type);

			writer.Write(AnnoucementId);
			writer.Write(Timestamp);
			writer.Write(ExternalId1);
			writer.Write(ExternalId2);
			writer.Write(Payload);
		}

		public void UnPack(PackReader reader)
		{
			Receiver = reader.ReadInt64();
			// Receiver and Type are properties, which cannot be passed as out arguments, so they
			// are assigned from ReadInt64 and ReadInt32 instead.
			Type = (RPCAnnouncementType)reader.ReadInt32();

			reader.Read(out AnnoucementId);
			reader.Read(out Timestamp);
			reader.Read(out ExternalId1);
			reader.Read(out ExternalId2);
			reader.Read(out Payload);
		}
	}

	internal class RPCAnnouncementsCheckRequest : RPCSessionRequestBase
	{
		public long LocalAnnouncementId;


		public RPCAnnouncementsCheckRequest() : base("announcements/check")
		{
		}

		public override void Pack(PackWriter writer)
		{
			// Base fields come first on the wire, so UnPack must also call the base before reading
			// LocalAnnouncementId.
			base.Pack(writer);

			writer.Write(LocalAnnouncementId);
		}

		public override void UnPack(PackReader reader)
		{
			base.UnPack(reader);
			reader.Read(out LocalAnnouncementId);
		}
	}

	internal class AnnouncementsCheckResult : IPackable
	{
		public long CurrentAnnouncementId;

		public AnnouncementsCheckResult()
		{
		}

		public void Pack(PackWriter writer)
		{
			writer.Write(CurrentAnnouncementId);
		}

		public void UnPack(PackReader reader)
		{
			reader.Read(out CurrentAnnouncementId);
		}
	}

	internal class RPCAnnouncementsCheckResponse : RPCResponse<AnnouncementsCheckResult>
	{
		public RPCAnnouncementsCheckResponse()
		{
		}
	}

	internal class RPCAnnouncementsQueryRequest : RPCSessionRequestBase
	{
		public long LocalAnnouncementId;
		public long LatestSyncId;

		public RPCAnnouncementsQueryRequest() : base("announcements/query")
		{
		}

		public override void Pack(PackWriter writer)
		{
			base.Pack(writer);

			writer.Write(LocalAnnouncementId);
			writer.Write(LatestSyncId);
		}

		public override void UnPack(PackReader reader)
		{
			base.UnPack(reader);
			reader.Read(out LocalAnnouncementId);
			reader.Read(out LatestSyncId);
		}
	}

	internal class RPCAnnoucementQuery : IPackable
	{
		public long AnnouncementId;
		public RPCAnnouncementType AnnouncementType;
		public long ExternalId1;

		public RPCAnnoucementQuery()
		{
		}

		public void Pack(PackWriter writer)
		{
			writer.Write(AnnouncementId);
			writer.Write((int)AnnouncementType);
			writer.Write(ExternalId1);
		}

		public void UnPack(PackReader reader)
		{
			reader.Read(out AnnouncementId);
			AnnouncementType = (RPCAnnouncementType)reader.ReadInt32();
			reader.Read(out ExternalId1);
		}
	}

	internal class RPCAnnouncementsResult : IPackable
	{
		public List<RPCAnnoucementQuery> Annoucements;
		public List<RPCCloudSyncData.RPCCloudSyncItem> SyncItems;
		public List<RPCMessage> FavouritesList;

		public RPCAnnouncementsResult()
		{
		}

		public void Pack(PackWriter writer)
		{
			writer.Write(Annoucements);
			writer.Write(SyncItems);
			// FavouritesList exists on the wire only from pack version 2. At lower versions
			// neither side touches it, so it stays null after UnPack.
			if(writer.PackVersion>=2)
				writer.Write(FavouritesList);
		}

		public void UnPack(PackReader reader)
		{
			// The read order must mirror Pack: announcements, then sync items, then favourites.
			Annoucements  = reader.ReadList<RPCAnnoucementQuery>();
			SyncItems = reader.ReadList<RPCCloudSyncData.RPCCloudSyncItem>();
			if(reader.PackVersion>=2)
				FavouritesList = reader.ReadList<RPCMessage>();
		}
	}

	internal class RPCDeviceSyncResult : IPackable
	{
		public List<RPCCloudSyncData.RPCCloudSyncItem> CloudSyncData;
		public List<RPCAnnoucementQuery> Announcements;
		public List<RPCMessage> FavouritesList;

		public RPCDeviceSyncResult()
		{
		}

		public void Pack(PackWriter writer)
		{
			// Packs the same kinds of lists as RPCAnnouncementsResult, but with sync data before
			// announcements, so the two layouts are not interchangeable.
			writer.Write(CloudSyncData);
			writer.Write(Announcements);
			if(writer.PackVersion>=2)
				writer.Write(FavouritesList);
		}

		public void UnPack(PackReader reader)
		{
			CloudSyncData = reader.ReadList<RPCCloudSyncData.RPCCloudSyncItem>();
			Announcements = reader.ReadList<RPCAnnoucementQuery>();
			if(reader.PackVersion>=2)
				FavouritesList = reader.ReadList<RPCMessage>();
		}
	}

	internal class RPCAnnouncementsResponse : RPCResponse<RPCAnnouncementsResult>, IRPCAnnoucmentsResponse, IRPCCloudSyncResponse
	{
		public RPCAnnouncementsResponse()
		{
		}

		public List<RPCAnnoucementQuery> Announcements
		{
			get
			{
				// A missing result or list yields a new empty list, so callers need no null check.
				// The new list is not stored, so anything added to it is lost.
				if (Result != null && Result.Annoucements != null)
					return Result.Annoucements;

				return new List<RPCAnnoucementQuery>();
			}
		}

		public List<RPCCloudSyncData.RPCCloudSyncItem> CloudSyncData
		{
			get
			{
				if (Result != null && Result.SyncItems != null)
					return Result.SyncItems;

				return new List<RPCCloudSyncData.RPCCloudSyncItem>();
			}
		}

		public List<RPCMessage> Favourites
		{
			get
			{
				// FavouritesList is null after an unpack below version 2, so this falls back to an
				// empty list.
				if (Result != null && Result.FavouritesList != null)
					return Result.FavouritesList;

				return new List<RPCMessage>();
			}
		}
	}

	internal class RPCDeviceSyncResponse : RPCResponse<RPCDeviceSyncResult>, IRPCAnnoucmentsResponse, IRPCCloudSyncResponse
	{
		public RPCDeviceSyncResponse()
		{
		}

		public List<RPCAnnoucementQuery> Announcements
		{
			get
			{
				if (Result != null && Result.Announcements != null)
					return Result.Announcements;

				return new List<RPCAnnoucementQuery>();
			}
		}

		public List<RPCCloudSyncData.RPCCloudSyncItem> CloudSyncData
		{
			get
			{
				if (Result != null && Result.CloudSyncData != null)
					return Result.CloudSyncData;

				return new List<RPCCloudSyncData.RPCCloudSyncItem>();
			}
		}

		public List<RPCMessage> Favourites
		{
			get
			{
				if (Result != null && Result.FavouritesList != null)
					return Result.FavouritesList;

				return new List<RPCMessage>();
			}
		}
	}

	internal class RPCAnnouncementsListRequest : RPCSessionRequestBase
	{
		/// <summary>
		/// Defaults are the extreme long values, and these are what gets packed if the caller sets
		/// neither bound.
		/// </summary>
		public long MaxIndex = long.MaxValue;
		public long MinIndex = long.MinValue;

		public RPCAnnouncementsListRequest() : base("announcements/list")
		{
		}

		public override void Pack(PackWriter writer)
		{
			base.Pack(writer);
			// MaxIndex is written before MinIndex, and UnPack reads them in the same order.
			writer.Write(MaxIndex);
			writer.Write(MinIndex);
		}

		public override void UnPack(PackReader reader)
		{
			base.UnPack(reader);
			reader.Read(out MaxIndex);
			reader.Read(out MinIndex);
		}
	}

	internal class RPCAnnouncementsListResponse : RPCListResponse<RPCAnnouncement>
	{
		public RPCAnnouncementsListResponse()
		{
		}
	}
}
