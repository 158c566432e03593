using System;
using System.Collections.Generic;
using telvelio.shared;

namespace telvelio.shared.RPC
{
	/// <summary>
	/// Community sync request.
	/// 
	/// The device will initiate this sync in the background after app launch. This request also
	/// serves the purpose of registering all feeds for push.
	/// </summary>
	internal class RPCCommunitySyncRequest : RPCRequest
	{
		/// <summary>
		/// Max count of sync items.
		/// </summary>
		public const int MaxItems = 100;
		/// <summary>
		/// User token, must be managed and active. The token is tied to a specific device, requests from other
		/// devices or unregistered tokens will fail.
		/// </summary>
		public RPCAuthToken Token;
		/// <summary>
		/// Grab any ticker data after this sync id. Initial sync is 0.
		/// </summary>
		public Int64 LastTickerSyncId;
		/// <summary>
		/// Grab any feed data after this sync id. Initial sync is 0.
		/// </summary>
		public Int64 LastFeedSyncId;

		public RPCCommunitySyncRequest() : base("community/sync")
		{
		}

		public override void Pack(PackWriter writer)
		{
			base.Pack(writer);
			// Token comes before both sync ids here, unlike RPCSyncDataRequest.
			writer.WriteEx(Token);
			writer.Write(LastTickerSyncId);
			writer.Write(LastFeedSyncId);
		}
		public override void UnPack(PackReader reader)
		{
			base.UnPack(reader);
			reader.Read(out Token);
			// The ticker sync id precedes the feed sync id, matching Pack.
			reader.Read(out LastTickerSyncId);
			reader.Read(out LastFeedSyncId);
		}
	}

	/// <summary>
	/// Ticker feed sync item.
	/// </summary>
	internal class FeedSyncItem : IPackable
	{
		/// <summary>
		/// Feed sync id.
		/// </summary>
		public Int64 SyncId;
		/// <summary>
		/// Sync operation.
		/// </summary>
		/// <see cref="CommunitySyncType"/>
		public CommunitySyncType CommunitySyncType;
		/// <summary>
		/// Feed identifier.
		/// </summary>
		public Int64 FeedId;
		/// <summary>
		/// Ticker identifier.
		/// </summary>
		public Int64 TickerId;
		/// <summary>
		/// Feed name.
		/// </summary>
		public String Name;
		/// <summary>
		/// Feed description.
		/// </summary>
		public String Description;
		/// <summary>
		/// Optional feed prefix.
		/// </summary>
		public String Prefix;
		/// <summary>
		/// Adult content flag. Defaults to false.
		/// </summary>
		public Boolean Mature;
		/// <summary>
		/// Ticker order in the base list. 100 is default, 1 is first and 999 is last.
		/// </summary>
		public Int32 Order = 100;
		/// <summary>
		/// Ticker bridge type to use for syncing.
		/// </summary>
		/// <see cref="bridgeservice.BridgeType"/>
		public bridgeservice.BridgeType BridgeType;
		/// <summary>
		/// Provider specific configuration.
		/// </summary>
		public string BridgeConfig;

		/// <summary>
		/// Field order is the wire format, so Pack and UnPack must change together.
		/// </summary>
		public void Pack(PackWriter writer)
		{
			writer.Write(SyncId);
			// Enums go out as 4-byte ints. BridgeType takes 4 bytes here but only one byte in
			// BridgeSyncItemBase.
			writer.Write((int)CommunitySyncType);
			writer.Write(FeedId);
			writer.Write(TickerId);
			writer.Write(Name);
			writer.Write(Description);
			writer.Write(Prefix);
			writer.Write(Mature);
			// Written as is. The value is 100 unless it was set.
			writer.Write(Order);
			writer.Write((int)BridgeType);
			writer.Write(BridgeConfig);
		}
		public void UnPack(PackReader reader)
		{
			reader.Read(out SyncId);
			CommunitySyncType = (CommunitySyncType)reader.ReadInt32();
			reader.Read(out FeedId);
			reader.Read(out TickerId);
			reader.Read(out Name);
			reader.Read(out Description);
			reader.Read(out Prefix);
			reader.Read(out Mature);
			reader.Read(out Order);
			BridgeType = (bridgeservice.BridgeType)reader.ReadInt32();
			reader.Read(out BridgeConfig);
		}
	}

	/// <summary>
	/// Ticker sync item.
	/// </summary>
	internal class TickerSyncItem : IPackable
	{
		public Int64 SyncId;
		/// <summary>
		/// Sync operation.
		/// </summary>
		/// <see cref="CommunitySyncType"/>
		public CommunitySyncType CommunitySyncType;
		/// <summary>
		/// Ticker identifier.
		/// </summary>
		public Int64 TickerId;
		/// <summary>
		/// Ticker name.
		/// </summary>
		public String Name;
		/// <summary>
		/// Licence name or other unique identifier.
		/// </summary>
		public String Identifier;
		/// <summary>
		/// Ticker category.
		/// </summary>
		/// <see cref="RPCTickerCategory"/>
		public RPCTickerCategory Category;
		/// <summary>
		/// Ticker logo url.
		/// </summary>
		public String Logo;
		/// <summary>
		/// Ticker description.
		/// </summary>
		public String Description;
		/// <summary>
		/// Ticker homepage url.
		/// </summary>
		public String Homepage;
		/// <summary>
		/// Template for displaying attribution and copyright.
		/// </summary>
		public String Imprint;

		public void Pack(PackWriter writer)
		{
			writer.Write(SyncId);
			// Same order as UnPack. Category, like CommunitySyncType, goes out as a 4-byte int.
			writer.Write((int)CommunitySyncType);
			writer.Write(TickerId);
			writer.Write(Name);
			writer.Write(Identifier);
			writer.Write((int)Category);
			writer.Write(Logo);
			writer.Write(Description);
			writer.Write(Homepage);
			writer.Write(Imprint);
		}
		public void UnPack(PackReader reader)
		{
			reader.Read(out SyncId);
			CommunitySyncType = (CommunitySyncType)reader.ReadInt32();
			reader.Read(out TickerId);
			reader.Read(out Name);
			reader.Read(out Identifier);
			Category = (RPCTickerCategory)reader.ReadInt32();
			reader.Read(out Logo);
			reader.Read(out Description);
			reader.Read(out Homepage);
			reader.Read(out Imprint);
		}
	}

	/// <summary>
	/// Community sync item.
	/// </summary>
	internal class CommunitySyncData : IPackable
	{
		public List<TickerSyncItem> TickerItems;
		public List<FeedSyncItem> FeedItems;

		public void Pack(PackWriter writer)
		{
			// Ticker items are written before feed items. Null and empty lists both go out as
			// count 0.
			writer.Write(TickerItems);
			writer.Write(FeedItems);
		}
		public void UnPack(PackReader reader)
		{
			// Read in the same order as Pack: tickers first, then feeds.
			TickerItems = reader.ReadList<TickerSyncItem>(true);
			FeedItems = reader.ReadList<FeedSyncItem>(true);
		}
	}

	/// <summary>
	/// Community sync api response.
	/// </summary>
	internal class RPCCommunitySyncResponse : RPCResponse<CommunitySyncData>
	{}
}
