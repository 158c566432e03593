using System;
using System.IO;
using System.Text;

namespace telvelio.shared
{
    /// <summary>
    /// Base packable object for all remote messages.
    /// </summary>
    internal abstract class RemoteMessage : IPackable
    {
        /// <summary>
        /// Pack the data.
        /// </summary>
        /// <param name="writer"></param>
        public abstract void Pack(PackWriter writer);
        /// <summary>
        /// Unpack the data.
        /// </summary>
        /// <param name="reader"></param>
        public abstract void UnPack(PackReader reader);

        /// <summary>
        /// Constructor.
        /// </summary>
        public RemoteMessage(RemoteMessageType messageType)
        {
            MessageType = messageType;
        }

        /// <summary>
        /// Type of message.
        /// </summary>
        public RemoteMessageType MessageType
        { get; private set; }

        /// <summary>
        /// Pack to data.
        /// </summary>
        /// <returns></returns>
        public byte[] Pack()
        {
            return Pack(this);
        }
        /// <summary>
        /// Pack to data.
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public static byte[] Pack(RemoteMessage message)
        {
            // Layout is a 4-byte message type, then the API version as two bytes, then the message
            // fields. Any failure goes to EH.Handle and null is returned.
            try
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    // leaveOpen keeps the stream usable for Packable.Pack after this writer is
                    // disposed.
                    using(BinaryWriter writer = new BinaryWriter(stream, Encoding.Unicode, true))
                    {
                        writer.Write((Int32)message.MessageType);
                    }
                    // Packable.Pack closes the stream, but MemoryStream.ToArray still works on a
                    // closed stream.
                    Packable.Pack(RPC.RPCVersion.ApiVersion, stream, message);
                    return stream.ToArray();
                }
            }
            catch(Exception e)
            {
                system.EH.Handle(e, typeof(RemoteMessage));
            }
            return null;
        }

        /// <summary>
        /// Get message type.
        /// </summary>
        /// <param name="messageType"></param>
        /// <returns></returns>
        static Type GetType(RemoteMessageType messageType)
        {
            // Only these three types can be unpacked. Any other message type maps to null.
            switch (messageType)
            {
                case RemoteMessageType.Push:
                    return typeof(PushRemoteMessage);
                case RemoteMessageType.PushTest:
                    return typeof(PushTestRemoteMessage);
				case RemoteMessageType.PushBackgroundSync:
					return typeof(PushBackgroundSyncMessage);
            }
            return null;
        }
        /// <summary>
        /// Unpack remote message from data.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static RemoteMessage Unpack(byte[] data)
        {
            try
            {
                using (MemoryStream stream = new MemoryStream(data))
                {
                    Type type = null;
                    // leaveOpen lets the stream, now positioned after the 4-byte type, be handed
                    // on to PackReader.
                    using (BinaryReader reader = new BinaryReader(stream, Encoding.Unicode, true))
                    {
                        RemoteMessageType messageType = (RemoteMessageType)reader.ReadInt32();
                        type = GetType(messageType);
                        // For an unknown type, nothing beyond the type field is read.
                        if (type == null) return null;
                    }
                    // Yields null when the created object is not a RemoteMessage.
                    return Packable.UnPack(type, stream) as RemoteMessage;
                }
            }
            catch(Exception e)
            {
                system.EH.Handle(e, typeof(RemoteMessage));
            }
            return null;
        }
    }

    /// <summary>
    /// Push remote test messages.
    /// </summary>
    internal class PushTestRemoteMessage : RemoteMessage
    {
        /// <summary>
        /// Push Id.
        /// </summary>
        public String PushId;
        /// <summary>
        /// Mobile platform.
        /// </summary>
        public String Platform;

        /// <summary>
        /// Constructor.
        /// </summary>
        public PushTestRemoteMessage()
            : base(RemoteMessageType.PushTest)
        { }

        public override void Pack(PackWriter writer)
        {
            // PushId before Platform, matching UnPack.
            writer.Write(PushId);
            writer.Write(Platform);
        }
        public override void UnPack(PackReader reader)
        {
            reader.Read(out PushId);
            reader.Read(out Platform);
        }
    }

    /// <summary>
    /// Remote message for feed updates.
    /// </summary>
    internal class PushRemoteMessage : RemoteMessage
    {
        /// <summary>
        /// Message id in tickebtj_data.tl_teed_log.
        /// </summary>
        public Int64 MessageId;
        /// <summary>
        /// Ticker id, tickebtj_data.tl_ticker#idticker.
        /// </summary>
        public Int64 TickerId;

        public Int64 FeedId;
        /// <summary>
        /// Sequence key, this key take the form of YMMDD (Year, month and day).
        /// This value is used to trigger clients cache refresh for the news feed
        /// queries.
        /// </summary>
        public Int32 TimeKey;
        /// <summary>
        /// Update message.
        /// </summary>
        public String Message;
        /// <summary>
        /// Message prefix. This is an optional value that can be used to grab the attention
        /// of the user.
        /// </summary>
        public String Prefix = string.Empty;
        /// <summary>
        /// Name of the ticker, the title of the notification.
        /// </summary>
        public String TickerName = string.Empty;
        public String TickerLogo;

        /// <summary>
        /// Constructor.
        /// </summary>
        public PushRemoteMessage()
            : base(RemoteMessageType.Push)
        { }

        public override void Pack(PackWriter writer)
        {
            // Message is written before TimeKey. UnPack reads in exactly this order, so the two
            // must change together.
            writer.Write(MessageId);
            writer.Write(TickerId);
            writer.Write(FeedId);
            writer.Write(Message);
            writer.Write(TimeKey);
            writer.Write(Prefix);
            writer.Write(TickerName);
            writer.Write(TickerLogo);
        }
        public override void UnPack(PackReader reader)
        {
            MessageId = reader.ReadInt64();
            TickerId = reader.ReadInt64();
            FeedId = reader.ReadInt64();
            Message = reader.ReadString();
            TimeKey = reader.ReadInt32();
            Prefix = reader.ReadString();
            TickerName = reader.ReadString();
            TickerLogo = reader.ReadString();
        }
    }

	/// <summary>
	/// Background sync message.
	/// </summary>
	internal class PushBackgroundSyncMessage : RemoteMessage
    {
		public long LatestAnnoucementId;
		/// <summary>
		/// Push Id.
		/// </summary>
		public String PushId;
		/// <summary>
		/// Mobile platform.
		/// </summary>
		public String Platform;

		public PushBackgroundSyncMessage() : base(RemoteMessageType.PushBackgroundSync)
		{}

		public override void Pack(PackWriter writer)
		{
			// The id comes first, then PushId and Platform, matching UnPack.
			writer.Write(LatestAnnoucementId);
			writer.Write(PushId);
			writer.Write(Platform);
		}
		public override void UnPack(PackReader reader)
		{
			reader.Read(out LatestAnnoucementId);
			reader.Read(out PushId);
			reader.Read(out Platform);
		}
	}
}
