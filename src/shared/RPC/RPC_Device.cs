/*
 * Defines the packable messages a device exchanges over RPC: device identity records, requests
 * that name their endpoint by the path string passed to RPCRequest, and responses that wrap a
 * result type in RPCResponse. Each Pack writes fields in a fixed order, and the matching UnPack
 * must read them in that same order. Derived classes call the base first, so base fields always
 * lead the stream. Requests that need a device derive from RPCDeviceRequestBase, whose HasError
 * reports BadRequest when Device is missing, and several subclasses start from that result before
 * adding their own checks.
 */
using System;
using System.Collections.Generic;

using telvelio.bridgeservice;

namespace telvelio.shared.RPC
{
	/// <summary>
	/// Short platform codes; ValidOs accepts exactly these three values and compares them
	/// case-sensitively.
	/// </summary>
	class OS
	{
		public const string IOS = "IOS";
		public const string ANDROID = "ANDR";
		public const string WINDOWS = "WIN";
	}

	/// <summary>
	/// Base device identity carried by device-scoped requests; its wire order is DeviceId,
	/// SessionId, FeatureLevel.
	/// </summary>
	class RPCDevice : IPackable
	{
		/// <summary>
		/// Byte length given for SessionId; Pack and UnPack here write and read whatever length the
		/// array has.
		/// </summary>
		public static readonly int SessionIdLength = 16;

		public long DeviceId;
		public byte[] SessionId;
		public long FeatureLevel;

		public RPCDevice()
		{
		}

		/// <summary>
		/// Virtual so that RPCDeviceEx can append its fields after these three; reordering any
		/// write here breaks every reader of this layout.
		/// </summary>
		public virtual void Pack(PackWriter writer)
		{
			writer.Write(DeviceId);
			writer.Write(SessionId);
			writer.Write(FeatureLevel);
		}

		public virtual void UnPack(PackReader reader)
		{
			DeviceId = reader.ReadInt64();
			SessionId = reader.ReadBytes();
			reader.Read(out FeatureLevel);
		}
	}

	/// <summary>
	/// Extended device record used by device/hello; its packed form is the three RPCDevice fields
	/// followed by AppId, PushId, OS and OSVersion.
	/// </summary>
	class RPCDeviceEx : RPCDevice
	{
		public byte[] AppId;
		public string PushId;
		public string OS;
		public string OSVersion;

		/// <summary>
		/// Not written by Pack or read by UnPack, so it never crosses the wire and is
		/// DateTime.MinValue on any freshly unpacked copy.
		/// </summary>
		public DateTime LastPushIdSentDate = DateTime.MinValue;

		public RPCDeviceEx()
		{

		}

		public override void Pack(PackWriter writer)
		{
			base.Pack(writer);
			writer.Write(AppId);
			writer.Write(PushId);
			writer.Write(OS);
			writer.Write(OSVersion);
		}

		public override void UnPack(PackReader reader)
		{
			base.UnPack(reader);
			AppId = reader.ReadBytes();
			PushId = reader.ReadString();
			OS = reader.ReadString();
			OSVersion = reader.ReadString();
		}

		public bool ValidOs()
		{
			return ValidOs(OS);
		}

		/// <summary>
		/// Returns false for null, empty or whitespace-only input and for any value other than the
		/// three OS codes; for example "ios" or "WINDOWS" fails because the comparison is exact.
		/// </summary>
		public static bool ValidOs(string os)
		{
			if (string.IsNullOrWhiteSpace(os)
				|| (os != "IOS" && os != "ANDR" && os != "WIN"))
				return false;

			return true;
		}

	}

	/// <summary>
	/// Derives straight from RPCRequest, so the Device check in RPCDeviceRequestBase does not apply
	/// here; Device is the extended record.
	/// </summary>
	class RPCDeviceHelloRequest : RPCRequest
	{
		public RPCDeviceEx Device;
		public string LanguageCode;
		public string CountryCode;

		public RPCDeviceHelloRequest()
			: base("device/hello")
		{
		}

		public override void Pack(PackWriter writer)
		{
			base.Pack(writer);
			// Written with WriteEx, so UnPack reads this slot with ReadObjectEx of the same type
			// before the two string fields.
			writer.WriteEx<RPCDeviceEx>(Device);
			writer.Write(LanguageCode);
			writer.Write(CountryCode);
		}

		public override void UnPack(PackReader reader)
		{
			base.UnPack(reader);
			Device = reader.ReadObjectEx<RPCDeviceEx>();
			reader.Read(out LanguageCode);
			reader.Read(out CountryCode);
		}
	}

	/// <summary>
	/// The result of device/hello is an RPCDeviceEx.
	/// </summary>
	class RPCDeviceHelloResponse : RPCResponse<RPCDeviceEx>
	{
		public RPCDeviceHelloResponse()
		{
		}
	}

	/// <summary>
	/// Common base for requests that identify the calling device; the subclass supplies the
	/// endpoint path.
	/// </summary>
	class RPCDeviceRequestBase : RPCRequest
	{
		public RPCDevice Device;

		public RPCDeviceRequestBase(string path)
			: base(path)
		{
		}

		/// <summary>
		/// Returns null when Device is set; otherwise it returns an error added with code
		/// BadRequest and an empty message.
		/// </summary>
		public override RPCError HasError()
		{
			RPCError error = null;
			if (Device == null)
				RPCError.AddError(ref error, "BadRequest", string.Empty);
			return error;
		}

		public override void Pack(PackWriter writer)
		{
			base.Pack(writer);
			writer.WriteEx<RPCDevice>(Device);
		}

		public override void UnPack(PackReader reader)
		{
			base.UnPack(reader);
			Device = reader.ReadObjectEx<RPCDevice>();
		}
	}

	/// <summary>
	/// Adds a session and a user id after the device in the packed stream.
	/// </summary>
	class RPCSessionRequestBase : RPCDeviceRequestBase
	{
		public RPCSession Session;
		public long UserId;

		public RPCSessionRequestBase(string path)
			: base(path)
		{
		}

		/// <summary>
		/// A UserId of zero or below, or a null Session, gives BadRequest; otherwise null is
		/// returned.
		/// </summary>
		public override RPCError HasError()
		{
			RPCError error = null;
			if (UserId <= 0 || Session == null)
			{
				RPCError.AddError(ref error, "BadRequest", string.Empty);
				return error;
			}
			return error;
		}

		/// <summary>
		/// Packed order is Device first (from the base), then Session, then UserId; UnPack follows
		/// the same order.
		/// </summary>
		public override void Pack(PackWriter writer)
		{
			base.Pack(writer);
			writer.WriteEx<RPCSession>(Session);
			writer.Write(UserId);
		}

		public override void UnPack(PackReader reader)
		{
			base.UnPack(reader);
			Session = reader.ReadObjectEx<RPCSession>();
			UserId = reader.ReadInt64();
		}
	}

	class RPCDeviceGetSubscribedFeedIdsRequest : RPCDeviceRequestBase
	{
		public RPCDeviceGetSubscribedFeedIdsRequest()
			: base("device/subscribedfeedids")
		{
		}
	}

	/// <summary>
	/// One ticker/feed pair, packed as TickerId then FeedId.
	/// </summary>
	class SubscribedItem : IPackable
	{
		public long TickerId;
		public long FeedId;

		public SubscribedItem()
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

	/// <summary>
	/// Holds two lists of pairs; Subscriptions is always packed before Notifications, and UnPack
	/// reads them in that order.
	/// </summary>
	class SubscribedFeedIdsResult : IPackable
	{
		public List<SubscribedItem> Subscriptions;
		public List<SubscribedItem> Notifications;

		public SubscribedFeedIdsResult()
		{

		}

		public void Pack(PackWriter writer)
		{
			writer.Write<SubscribedItem>(Subscriptions);
			writer.Write<SubscribedItem>(Notifications);
		}

		public void UnPack(PackReader reader)
		{
			Subscriptions = reader.ReadList<SubscribedItem>();
			Notifications = reader.ReadList<SubscribedItem>();
		}
	}

	class RPCDeviceGetSubscribedFeedIdsResponse : RPCResponse<SubscribedFeedIdsResult>
	{
	}

	/// <summary>
	/// Carries both a numeric TickerId and a string TickerIdentifier; with no HasError override,
	/// only the Device check applies.
	/// </summary>
	class RPCDeviceGetTickerRequest : RPCDeviceRequestBase
	{
		public long TickerId;
		public string TickerIdentifier;

		public RPCDeviceGetTickerRequest()
			: base("device/getticker")
		{
		}

		public override void Pack(PackWriter writer)
		{
			base.Pack(writer);
			writer.Write(TickerId);
			writer.Write(TickerIdentifier);
		}

		public override void UnPack(PackReader reader)
		{
			base.UnPack(reader);
			TickerId = reader.ReadInt64();
			TickerIdentifier = reader.ReadString();
		}


	}

	class RPCDeviceGetTickerResponse : RPCResponse<RPCTicker>
	{
		public RPCDeviceGetTickerResponse()
		{
		}
	}

	class RPCDeviceGetTickerListRequest : RPCDeviceRequestBase
	{
		/// <summary>
		/// The most ticker ids one request carries; the caller leaves the rest for a later request.
		/// </summary>
		public const int MaxTickerCount = 20;

		/// <summary>
		/// Being a set, duplicate ids collapse before sending; this class does not check the count
		/// against MaxTickerCount.
		/// </summary>
		public HashSet<long> TickerIds;

		public RPCDeviceGetTickerListRequest()
			: base("device/gettickerlist")
		{
		}

		public override void Pack(PackWriter writer)
		{
			base.Pack(writer);
			// Each id is written as a long by the inline lambda, and UnPack reads each back with
			// ReadInt64.
			writer.Write<long>(TickerIds, (w, i) => w.Write(i));
		}

		public override void UnPack(PackReader reader)
		{
			base.UnPack(reader);
			TickerIds = reader.ReadHashSet<long>(r => r.ReadInt64());
		}
	}


	class RPCDeviceGetTickerListResponse : RPCResponse<ListResult<RPCTicker>>
	{

	}

	/// <summary>
	/// Shared base for ticker requests that may also sync. It adds ticker, sync flags and
	/// user/session fields after the device.
	/// </summary>
	class RPCDeviceSyncRequestBase : RPCDeviceRequestBase
	{
		public long TickerId;
		public bool Sync;
		public bool SyncOnly;
		public long UserId;
		public RPCSession Session;

		public RPCDeviceSyncRequestBase(string path) : 
			base(path)
		{
		}

		/// <summary>
		/// Starts from the Device check, then adds BadRequest when TickerId is zero, and when Sync
		/// is true also when UserId is zero or Session is null. For example, a null Device with
		/// TickerId 0 calls AddError twice on the same error.
		/// </summary>
		public override RPCError HasError()
		{
			RPCError error = base.HasError();
			if (TickerId == 0)
				RPCError.AddError(ref error, "BadRequest", string.Empty);
			if (Sync)
			{
				if (UserId == 0 || Session == null)
					RPCError.AddError(ref error, "BadRequest", string.Empty);
			}
			return error;
		}

		public override void Pack(PackWriter writer)
		{
			base.Pack(writer);
			writer.Write(TickerId);
			writer.Write(Sync);
			writer.Write(SyncOnly);
			writer.Write(UserId);
			// The session goes last, after the three flags and UserId, and UnPack reads it last as
			// well.
			writer.WriteEx<RPCSession>(Session);
		}

		public override void UnPack(PackReader reader)
		{
			base.UnPack(reader);
			reader.Read(out TickerId);
			reader.Read(out Sync);
			reader.Read(out SyncOnly);
			reader.Read(out UserId);
			reader.Read(out Session);
		}

	}

	/// <summary>
	/// Its subscription fields are appended after all RPCDeviceSyncRequestBase fields, so the base
	/// validation rules for TickerId and Sync apply.
	/// </summary>
	class RPCDeviceSubscriptionRequest : RPCDeviceSyncRequestBase
	{
		public long FeedId;
		public bool Subscription;
		public bool Notification;
		public bool Enable;

		public bool AddTickerSubscription;
		public bool RemoveTickerSubscription;

		public long LatestSyncId;
		public long LatestAnnouncementId;

		public RPCDeviceSubscriptionRequest()
			: base("device/subscription")
		{
		}

		public override void Pack(PackWriter writer)
		{
			base.Pack(writer);
			writer.Write(FeedId);
			writer.Write(Subscription);
			writer.Write(Notification);
			writer.Write(Enable);

			writer.Write(AddTickerSubscription);
			writer.Write(RemoveTickerSubscription);

			writer.Write(LatestSyncId);
			writer.Write(LatestAnnouncementId);
		}

		public override void UnPack(PackReader reader)
		{
			base.UnPack(reader);
			reader.Read(out FeedId);
			reader.Read(out Subscription);
			reader.Read(out Notification);
			reader.Read(out Enable);

			reader.Read(out AddTickerSubscription);
			reader.Read(out RemoveTickerSubscription);

			reader.Read(out LatestSyncId);
			reader.Read(out LatestAnnouncementId);
		}
	}

	class RPCDeviceSubscribeRequest : RPCDeviceRequestBase
	{
		public long TickerId;
		public List<long> FeedSubscriptions;
		public List<long> FeedNotifiactions;
		public bool Subscribe;

		public RPCDeviceSubscribeRequest()
			: base("device/subscribe")
		{
		}

		/// <summary>
		/// Requires a positive TickerId and both lists non-null; empty lists pass, as do the flags
		/// in any combination.
		/// </summary>
		public override RPCError HasError()
		{
			RPCError error = base.HasError();
			if (TickerId <= 0 || FeedSubscriptions == null || FeedNotifiactions == null)
				RPCError.AddError(ref error, "BadRequest", string.Empty);
			return error;
		}

		public override void Pack(PackWriter writer)
		{
			base.Pack(writer);
			writer.Write(TickerId);
	
			// Both lists are written element by element as longs, subscriptions before
			// notifications, matching the two ReadList calls in UnPack.
			writer.Write<long>(FeedSubscriptions, (w, i) => w.Write(i));
			writer.Write<long>(FeedNotifiactions,(w, i) => w.Write(i));
			writer.Write(Subscribe);
		}

		public override void UnPack(PackReader reader)
		{
			base.UnPack(reader);
			TickerId = reader.ReadInt64();

			FeedSubscriptions = reader.ReadList<long>(r => r.ReadInt64());
			FeedNotifiactions = reader.ReadList<long>(r => r.ReadInt64());

			Subscribe = reader.ReadBoolean();
		}
	}

	class RPCDeviceSubscribeResponse : RPCResponse<BoolResult>
	{

	}


	class RPCDeviceUnSubscribeRequest : RPCDeviceRequestBase
	{
		public long TickerId;

		public RPCDeviceUnSubscribeRequest()
			: base("device/unsubscribe")
		{
		}

		/// <summary>
		/// Zero or negative TickerId is rejected on top of the Device check.
		/// </summary>
		public override RPCError HasError()
		{
			RPCError error = base.HasError();
			if (TickerId <= 0)
				RPCError.AddError(ref error, "BadRequest", string.Empty);
			return error;
		}

		public override void Pack(PackWriter writer)
		{
			base.Pack(writer);
			writer.Write(TickerId);
		}

		public override void UnPack(PackReader reader)
		{
			base.UnPack(reader);
			TickerId = reader.ReadInt64();
		}
	}

	class RPCDeviceUnSubscribeResponse : RPCResponse<BoolResult>
	{

	}

	class RPCDeviceCheckPushRequest : RPCDeviceRequestBase
	{
		public const string TestMessage = "telvelio Push Test";

		/// <summary>
		/// Defaults to true, so a request built without setting it asks for a push.
		/// </summary>
		public bool SendPushNotification = true;

		public RPCDeviceCheckPushRequest()
			: base("device/checkpush")
		{
		}

		public override void Pack(PackWriter writer)
		{
			base.Pack(writer);
			writer.Write(SendPushNotification);
		}

		public override void UnPack(PackReader reader)
		{
			base.UnPack(reader);
			reader.Read(out SendPushNotification);
		}
	}

	class RPCCheckPushResult : IPackable
	{
		public string PushId;

		public RPCCheckPushResult()
		{
		}

		public void Pack(PackWriter writer)
		{
			writer.Write(PushId);
		}

		public void UnPack(PackReader reader)
		{
			reader.Read(out PushId);
		}
	}

	class RPCDeviceCheckPushResponse : RPCResponse<RPCCheckPushResult>
	{
	}

	/// <summary>
	/// One crash report record; AppVersion is a ushort, so its value range is 0 to 65535.
	/// </summary>
	class RPCCrashDump : IPackable
	{
		public long TimeStamp;
		public string Language;
		public ushort AppVersion;
		public long DeviceId;
		public string Os;
		public string OsVersion;
		public string Exception;

		public RPCCrashDump()
		{
		}

		public void Pack(PackWriter writer)
		{
			writer.Write(TimeStamp);
			writer.Write(Language);
			writer.Write(AppVersion);
			writer.Write(DeviceId);
			writer.Write(Os);
			writer.Write(OsVersion);
			writer.Write(Exception);
		}

		public void UnPack(PackReader reader)
		{
			reader.Read(out TimeStamp);
			reader.Read(out Language);
			reader.Read(out AppVersion);
			reader.Read(out DeviceId);
			reader.Read(out Os);
			reader.Read(out OsVersion);
			reader.Read(out Exception);
		}
	}

	/// <summary>
	/// Derives straight from RPCRequest, so no device is required; the dumps are sent as a packed
	/// list.
	/// </summary>
	class RPCDeviceCrashDumpRequest : RPCRequest
	{
		public List<RPCCrashDump> CrashDumps;

		public RPCDeviceCrashDumpRequest()
			: base("device/crashdump")
		{
		}

		public override void Pack(PackWriter writer)
		{
			base.Pack(writer);
			writer.Write<RPCCrashDump>(CrashDumps);
		}

		public override void UnPack(PackReader reader)
		{
			base.UnPack(reader);
			CrashDumps = reader.ReadList<RPCCrashDump>();
		}
	}

	class RPCDeviceCrashDumpResponse : RPCBoolResponse
	{
	}

	class RPCDeviceNotificationSoundRequest : RPCDeviceRequestBase
	{
		public const string DefaultSoundNameIOS = "key.m4r";
		/// <summary>
		/// UTF-8 bytes of DefaultSoundNameIOS, computed once when the type is initialised.
		/// </summary>
		public readonly static byte[] DefaultSoundIOS = System.Text.Encoding.UTF8.GetBytes(DefaultSoundNameIOS);

		public bool Check = false;

		public string Sound;

		public RPCDeviceNotificationSoundRequest()
			: base("device/notificationsound")
		{
		}

		public override void Pack(PackWriter writer)
		{
			base.Pack(writer);
			writer.Write(Check);
			writer.Write(Sound);
		}

		public override void UnPack(PackReader reader)
		{
			base.UnPack(reader);
			reader.Read(out Check);
			reader.Read(out Sound);
		}
	}

	class RPCDeviceNotificationSoundResponse : RPCResponse<StringResult>
	{
	}

	class RPCDeviceDoNotDisturbRequest : RPCDeviceRequestBase
	{
		/// <summary>
		/// All three flags default to false, so a request sets only the flag it needs.
		/// </summary>
		public bool Enable = false;
		public bool Disable = false;
		public bool Check = false;
		public string OS;

		public RPCDeviceDoNotDisturbRequest()
			: base("device/dnd")
		{
		}

		public override void Pack(PackWriter writer)
		{
			base.Pack(writer);
			writer.Write(Enable);
			writer.Write(Disable);
			writer.Write(Check);
			writer.Write(OS);
		}

		public override void UnPack(PackReader reader)
		{
			base.UnPack(reader);
			reader.Read(out Enable);
			reader.Read(out Disable);
			reader.Read(out Check);
			reader.Read(out OS);
		}
	}

	class RPCDoNotDisturbResult : IPackable
	{
		public long TimeoutTimestamp;

		public RPCDoNotDisturbResult()
		{

		}

		public void Pack(PackWriter writer)
		{
			writer.Write(TimeoutTimestamp);
		}

		public void UnPack(PackReader reader)
		{
			reader.Read(out TimeoutTimestamp);
		}
	}

	class RPCDeviceDoNotDisturbResponse : RPCResponse<RPCDoNotDisturbResult>
	{
	}

	class RPCDeviceDataRequest : RPCDeviceRequestBase
	{
		/// <summary>
		/// Defaults to true, so tickers are requested unless the caller turns this off.
		/// </summary>
		public bool IncludeTickers = true;
		public long UserId;
		public RPCSession Session;
		public HashSet<long> TickerIds;

		public RPCDeviceDataRequest()
			: base("device/data")
		{

		}

		public override void Pack(PackWriter writer)
		{
			base.Pack(writer);
			writer.Write(IncludeTickers);
			writer.Write(UserId);
			writer.WriteEx(Session);
			// PackWriter.Long is passed where other requests use an inline lambda for long
			// elements, and UnPack pairs it with PackReader.Long.
			writer.Write<long>(TickerIds, PackWriter.Long);
		}

		public override void UnPack(PackReader reader)
		{
			base.UnPack(reader);
			reader.Read(out IncludeTickers);
			reader.Read(out UserId);
			reader.Read(out Session);
			TickerIds = reader.ReadHashSet(PackReader.Long);
		}
	}

	class RPCDeviceDataResponse : RPCResponse<RPCCloudData>
	{
	}
}
