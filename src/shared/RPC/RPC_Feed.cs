/*
 * Describes a feed for RPC transfer. RPCFeed packs FeedId, Name, Description, MatureContent and
 * LastAccess in that order, and RPCFeedEx appends its own fields after calling the base. The
 * properties are virtual, and IsWrapper returns false for both classes.
 */
using System;

using telvelio.bridgeservice;

namespace telvelio.shared.RPC
{
	class RPCFeed : IPackable
	{
		public RPCFeed()
		{
		}

		public virtual bool IsWrapper { get { return false; } }

		public virtual long FeedId
		{
			get;
			set;
		}

		public virtual string Name
		{
			get;
			set;
		}

		public virtual string Description
		{
			get;
			set;
		}

		public virtual bool MatureContent
		{
			get;
			set;
		}

		public virtual DateTime LastAccess
		{
			get;
			set;
		}

		public virtual void Pack(PackWriter writer)
		{
			writer.Write(FeedId);
			writer.Write(Name);
			writer.Write(Description);
			writer.Write(MatureContent);
			writer.Write(LastAccess);
		}

		public virtual void UnPack(PackReader reader)
		{
			FeedId = reader.ReadInt64();
			Name = reader.ReadString();
			Description = reader.ReadString();
			MatureContent = reader.ReadBoolean();
			LastAccess = reader.ReadDateTime();
		}
	}

	class RPCFeedEx : RPCFeed
	{
		public string Prefix = string.Empty;
		public BridgeType Bridge;
		public string ConfigData = string.Empty;

		public int SortOrder;

		public RPCFeedEx()
		{

		}

		public override void Pack(PackWriter writer)
		{
			base.Pack(writer);

			writer.Write(Prefix);
			// Name is written a second time here, after Prefix, and UnPack reads it again at the
			// same position, so both sides must keep this slot.
			writer.Write(Name);
			// Only one byte of Bridge is sent, and UnPack casts that byte back to BridgeType.
			writer.Write((byte)Bridge);
			writer.Write(ConfigData);
			writer.Write(SortOrder);
		}

		public override void UnPack(PackReader reader)
		{
			base.UnPack(reader);

			Prefix = reader.ReadString();
			Name = reader.ReadString();
			Bridge = (BridgeType)reader.ReadByte();
			ConfigData = reader.ReadString();
			reader.Read(out SortOrder);
		}
	}

}
