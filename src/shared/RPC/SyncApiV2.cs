using telvelio.shared;

namespace telvelio.shared.RPC
{
	/// <summary>
	/// Sync data item
	/// </summary>
	internal class SyncItemPlain : bridgeservice.BridgeSyncItemBase
	{
		/// <summary>
		/// Parser data fields set keys
		/// </summary>
		public string ParserDataPlain;

		/// <summary>
		/// Base fields come first, then the string, in the same order UnPack reads them.
		/// </summary>
		public override void Pack(PackWriter writer)
		{
			base.Pack(writer);
			writer.Write(ParserDataPlain);
		}
		public override void UnPack(PackReader reader)
		{
			base.UnPack(reader);
			reader.Read(out ParserDataPlain);
		}
	}

	/// <summary>
	/// Retrieve data.
	/// </summary>
    internal class RPCSyncDataRequest : RPCRequest
    {
		/// <summary>
		/// Max items per request
		/// </summary>
        public const int MaxItems = 100;
		/// <summary>
		/// Service token for accessing sync data
		/// </summary>
		public RPCAuthToken Token;
		/// <summary>
		/// Get everything after this index
		/// </summary>
        public long LastIndex;

        public RPCSyncDataRequest() : base("sync/data") { }

		public override RPCError HasError()
		{
			RPCError error = null;
			// LastIndex 0 passes. Only a negative index or a missing token gives BadRequest.
			if(Token == null || LastIndex < 0) RPCError.AddError(ref error, "BadRequest");
			return error;
		}
		public override void Pack(PackWriter writer)
		{
			base.Pack(writer);
			// LastIndex is written before Token, the reverse of RPCCommunitySyncRequest, and
			// UnPack follows this order.
			writer.Write(LastIndex);
			writer.WriteEx(Token);
		}
        public override void UnPack(PackReader reader)
        {
            base.UnPack(reader);
			reader.Read(out LastIndex);
			reader.Read(out Token);
        }
    }

	internal class RPCSyncDataResponse : RPCResponse<ListResult<SyncItemPlain>>
	{}

	/// <summary>
	/// Check sync status.
	/// </summary>
	internal class RPCSyncCheckRequest : RPCRequest
	{
		/// <summary>
		/// The feed whose sync is checked.
		/// </summary>
		public long FeedId;

		public RPCSyncCheckRequest() : base("sync/check") {}

		public override RPCError HasError()
		{
			RPCError error = null;
			// FeedId must be positive, so 0 fails.
			if(FeedId <= 0) RPCError.AddError(ref error, "BadRequest");
			return error;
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
	/// <summary>
	/// Check sync result.
	/// </summary>
	internal class RPCSyncCheckResult : IPackable
	{
		/// <summary>
		/// Status code
		/// </summary>
		public Code StatusCode;

		public enum Code
		{
			/// <summary>
			/// A feed sync id was out of range.
			/// </summary>
			Failure = 0x00,
		}

		public void Pack(PackWriter writer)
		{
			// Stored as one byte. UnPack casts any byte to Code without checking that it is a
			// defined member.
			writer.Write((byte)StatusCode);
		}
		public void UnPack(PackReader reader)
		{
			StatusCode = (Code)reader.ReadByte();
		}
	}
	internal class RPCSyncCheckResponse : RPCResponse<RPCSyncCheckResult>
	{}

	/// <summary>
	/// Sync message for posting an update.
	/// </summary>
	internal class RPCSyncMessage : IPackable
	{
		/// <summary>
		/// Feed identifier.
		/// </summary>
		public long FeedId;
		/// <summary>
		/// Title of update.
		/// </summary>
		public string Title;
		/// <summary>
		/// Description of update.
		/// </summary>
		public string Text;
		/// <summary>
		/// URL to display for update.
		/// </summary>
		public string Url;
		/// <summary>
		/// Image url, JPEG format.
		/// </summary>
		public RPCMedia Image;

		public string ImageCopyright;

		public void Pack(PackWriter writer)
		{
			writer.Write(FeedId);
			writer.Write(Title);
			writer.Write(Text);
			writer.Write(Url);
			// Image carries a presence flag, so null is allowed.
			writer.WriteEx(Image);
			writer.Write(ImageCopyright);
		}
		public void UnPack(PackReader reader)
		{
			reader.Read(out FeedId);
			reader.Read(out Title);
			reader.Read(out Text);
			reader.Read(out Url);
			reader.Read(out Image);
			reader.Read(out ImageCopyright);
		}
	}

	/// <summary>
	/// Write sync message for a ticker.
	/// </summary>
	internal class RPCSyncPostMessagesRequest : RPCRequest
	{
		public RPCAuthToken Token;
		/// <summary>
		/// Starts empty. An empty list and a null list both go out as count 0.
		/// </summary>
		public System.Collections.Generic.List<RPCSyncMessage> Messages = new System.Collections.Generic.List<RPCSyncMessage>();

		public RPCSyncPostMessagesRequest() : base("sync/postmessages") {}

		public override void Pack(PackWriter writer)
		{
			base.Pack(writer);
			writer.WriteEx(Token);
			// Every message must be exactly RPCSyncMessage, or the writer's type check throws.
			writer.Write(Messages);
		}
		public override void UnPack(PackReader reader)
		{
			base.UnPack(reader);
			reader.Read(out Token);
			Messages = reader.ReadList<RPCSyncMessage>(true);
		}
	}

	internal class RPCSyncPostMessagesResponse : RPCBoolResponse
	{}
}
