/*
 * Defines the packed messages for the cloud/data, cloud/syncdata, cloud/enable, cloud/disable,
 * cloud/devicelist and cloud/devicerename routes, plus the data and device types they carry.
 * Requests pack their base fields first, then their own fields, and UnPack reads them back in the
 * same order. RPCCloudData and RPCCloudSyncData add FavouritesList only at pack version 2 or
 * above. Lists of packable types go through the generic Write and ReadList. Plain long lists use
 * the PackWriter.Long and PackReader.Long element handlers.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace telvelio.shared.RPC
{
	internal class RPCCloudDataRequest : RPCSessionRequestBase
	{
		/// <summary>
		/// Sent as a bool after the base fields, and true unless the caller clears it.
		/// </summary>
		public bool IncludeTickers = true;

		public RPCCloudDataRequest() : base("cloud/data")
		{
		}


		public override void Pack(PackWriter writer)
		{
			base.Pack(writer);
			writer.Write(IncludeTickers);
		}

		public override void UnPack(PackReader reader)
		{
			base.UnPack(reader);
			reader.Read(out IncludeTickers);
		}
	}

	internal class RPCCloudData : IPackable
	{
		public long LatestSyncId;
		/// <summary>
		/// The lists start empty, so a freshly built object packs empty lists rather than nulls.
		/// </summary>
		public List<RPCTicker> TickerList = new List<RPCTicker>();

		/// <summary>
		/// A nested pair of ticker and feed ids. Inside RPCCloudData this name hides System.Tuple,
		/// so Tuple here always means this type.
		/// </summary>
		public class Tuple : IPackable
		{
			public long TickerId;
			public long FeedId;

			public Tuple()
			{
			}

			public void Pack(PackWriter writer)
			{
				writer.Write(TickerId);
				writer.Write(FeedId);
			}

			public void UnPack(PackReader reader)
			{
				reader.Read(out TickerId);
				reader.Read(out FeedId);
			}
		}

		public List<Tuple> SubscriptionList = new List<Tuple>();
		public List<Tuple> NotificationList = new List<Tuple>();
		public List<RPCMessage> FavouritesList = new List<RPCMessage>();

		public RPCCloudData()
		{
		}

		public void Pack(PackWriter writer)
		{
			writer.Write(LatestSyncId);
			writer.Write(TickerList);
			writer.Write(SubscriptionList);
			writer.Write(NotificationList);
			// Below pack version 2, FavouritesList is neither written nor read, so a reader keeps
			// the initialised empty list rather than null.
			if(writer.PackVersion>=2)
				writer.Write(FavouritesList);

		}

		public void UnPack(PackReader reader)
		{
			reader.Read(out LatestSyncId);
			TickerList = reader.ReadList<RPCTicker>();
			SubscriptionList = reader.ReadList<Tuple>();
			NotificationList = reader.ReadList<Tuple>();
			if(reader.PackVersion>=2)
				FavouritesList = reader.ReadList<RPCMessage>();
		}
	}

	internal class RPCCloudDataResponse : RPCResponse<RPCCloudData>
	{
		public RPCCloudDataResponse()
		{
		}
	}

	internal class RPCCloudSyncDataRequest : RPCSessionRequestBase
	{
		public long LatestSyncId;

		public bool IncludeTickers = true;

		public RPCCloudSyncDataRequest() : base("cloud/syncdata")
		{
		}

		public override void Pack(PackWriter writer)
		{
			base.Pack(writer);
			writer.Write(LatestSyncId);
		}

		public override void UnPack(PackReader reader)
		{
			base.UnPack(reader);
			reader.Read(out LatestSyncId);

		}
	}

	internal class RPCCloudSyncData : IPackable
	{
		public class RPCCloudSyncItem : IPackable
		{
			public long SyncId;
			public RPCCloudSyncType SyncType;
			public long TickerId;
			public long ObjectId;



			public RPCCloudSyncItem()
			{
			}

			public void Pack(PackWriter writer)
			{
				writer.Write(SyncId);
				writer.Write((int)SyncType);
				writer.Write(TickerId);
				writer.Write(ObjectId);
			}

			public void UnPack(PackReader reader)
			{
				reader.Read(out SyncId);
				// The sync type is sent as Int32 and cast back unchecked, like the other enums in
				// these messages.
				SyncType = (RPCCloudSyncType)reader.ReadInt32();
				reader.Read(out TickerId);
				reader.Read(out ObjectId);
			}
		}

		public List<RPCTicker> TickerList = new List<RPCTicker>();
		public List<RPCCloudSyncItem> SyncList = new List<RPCCloudSyncItem>();
		public List<RPCMessage> FavouritesList = new List<RPCMessage>();

		public RPCCloudSyncData()
		{
		}

		public void Pack(PackWriter writer)
		{
			writer.Write(TickerList);
			writer.Write(SyncList);
			// Follows the same version 2 rule, so a version 1 reader sees only tickers and sync
			// items.
			if(writer.PackVersion>=2)
				writer.Write(FavouritesList);
		}

		public void UnPack(PackReader reader)
		{
			TickerList = reader.ReadList<RPCTicker>();
			SyncList = reader.ReadList<RPCCloudSyncItem>();
			if(reader.PackVersion>=2)
				FavouritesList = reader.ReadList<RPCMessage>();
		}
	}

	internal class RPCCloudSyncDataResponse : RPCResponse<RPCCloudSyncData>, IRPCCloudSyncResponse
	{
		public RPCCloudSyncDataResponse()
		{
		}

		public List<RPCCloudSyncData.RPCCloudSyncItem> CloudSyncData
		{
			get
			{
				// Unlike the announcement responses, only Result is null-checked here. The list
				// itself is returned as stored.
				if (Result != null)
					return Result.SyncList;

				return new List<RPCCloudSyncData.RPCCloudSyncItem>();
			}
		}

		public List<RPCMessage> Favourites
		{
			get
			{
				if (Result != null)
					return Result.FavouritesList;

				return new List<RPCMessage>();
			}
		}
	}

	internal class RPCCloudEnableItem : IPackable
	{
		public long TickerId;
		public List<long> SubscriptionList = new List<long>();
		public List<long> NotificationList = new List<long>();
		
		public RPCCloudEnableItem()
		{
		}

		public void Pack(PackWriter writer)
		{
			writer.Write(TickerId);
			// Long lists take an element handler instead of the generic IPackable overload, and
			// UnPack must pass the matching PackReader.Long.
			writer.Write(SubscriptionList, PackWriter.Long);
			writer.Write(NotificationList, PackWriter.Long);
		}

		public void UnPack(PackReader reader)
		{
			reader.Read(out TickerId);
			SubscriptionList = reader.ReadList(PackReader.Long);
			// Reassigns both lists from the reader, replacing the empty lists set at construction.
			NotificationList = reader.ReadList( PackReader.Long );
		}
	}





	internal class RPCCloudEnableRequest : RPCSessionRequestBase
	{
		public List<RPCCloudEnableItem> MissingSubscriptions = new List<RPCCloudEnableItem>();
		public List<RPCCloudEnableItem> NewSubscriptions = new List<RPCCloudEnableItem>();
		/// <summary>
		/// The strings start empty rather than null, so an unset device name or OS is packed as an
		/// empty string.
		/// </summary>
		public string DeviceName = string.Empty;
		public string OS = string.Empty;



		public RPCCloudEnableRequest() : base("cloud/enable")
		{
		}

		public override void Pack(PackWriter writer)
		{
			base.Pack(writer);
			writer.Write(MissingSubscriptions);
			writer.Write(NewSubscriptions);
			writer.Write(DeviceName);
			writer.Write(OS);
		}

		public override void UnPack(PackReader reader)
		{
			base.UnPack(reader);
			MissingSubscriptions = reader.ReadList<RPCCloudEnableItem>();
			NewSubscriptions = reader.ReadList<RPCCloudEnableItem>();
			reader.Read(out DeviceName);
			reader.Read(out OS);	
		}
	}

	internal class RPCCloudDisableRequest : RPCSessionRequestBase
	{
		public long DeviceId;

		public RPCCloudDisableRequest() : base("cloud/disable")
		{
		}

		public override void Pack(PackWriter writer)
		{
			base.Pack(writer);
			writer.Write(DeviceId);
		}

		public override void UnPack(PackReader reader)
		{
			base.UnPack(reader);
			reader.Read(out DeviceId);
		}
	}

	internal class RPCCloudDeviceListRequest : RPCSessionRequestBase
	{
		/// <summary>
		/// Adds no fields, so the inherited Pack and UnPack are used as they are.
		/// </summary>
		public RPCCloudDeviceListRequest() : base("cloud/devicelist")
		{
		}
	}

	internal class RPCCloudDevice : IPackable
	{
		public long UserId;
		public long DeviceId;
		public long TimeStamp;
		public string OS;
		public string Name;

		public RPCCloudDevice()
		{
		}

		public void Pack(PackWriter writer)
		{
			writer.Write(UserId);
			writer.Write(DeviceId);
			writer.Write(TimeStamp);
			// The strings OS and Name follow the three longs. Their order here is the wire layout
			// that UnPack reads back.
			writer.Write(OS);
			writer.Write(Name);
		}

		public void UnPack(PackReader reader)
		{
			reader.Read(out UserId);
			reader.Read(out DeviceId);
			reader.Read(out TimeStamp);
			reader.Read(out OS);
			reader.Read(out Name);
		}
	}


	internal class RPCCloudDeviceListResponse : RPCListResponse<RPCCloudDevice>
	{
		public RPCCloudDeviceListResponse()
		{
		}
	}

	internal class RPCCloudDeviceRenameRequest : RPCSessionRequestBase
	{
		public long DeviceId;
		public string NewName;

		public RPCCloudDeviceRenameRequest() : base("cloud/devicerename")
		{
		}

		public override void Pack(PackWriter writer)
		{
			base.Pack(writer);
			// DeviceId and NewName follow the base fields in the same order that UnPack reads
			// them.
			writer.Write(DeviceId);
			writer.Write(NewName);
		}

		public override void UnPack(PackReader reader)
		{
			base.UnPack(reader);
			reader.Read(out DeviceId);
			reader.Read(out NewName);
		}
	}
}
