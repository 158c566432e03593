/*
 * Defines the packed request and response shapes for trend calls, plus a time key counted in fixed
 * slots. Each trend request carries the base device fields plus a message id, a country and a
 * language. The concrete request subclasses differ only by the path handed to the base
 * constructor, and each response wraps its result type through RPCResponse.
 */
using System.Collections.Generic;

namespace telvelio.shared.RPC
{
	class RPCTrendData : IPackable
	{
		public RPCMessage Message;
		public RPCTicker Ticker;
		
		public RPCTrendData()
		{
		}

		public void Pack(PackWriter writer)
		{
			writer.WriteEx(Message);
			writer.WriteEx(Ticker);
		}

		public void UnPack(PackReader reader)
		{
			reader.Read(out Message);
			reader.Read(out Ticker);
		}

		// 5 min timekeys
		public static int CurrentTimeKey(int offsetInSeconds)
		{
			// Seconds since the same fixed Unix timestamp plus offsetInSeconds, truncated to int.
			// For example, 901 seconds with offset 0 give key 901 / 300 = 3.
			int seconds = (int)(Helper.UnixTimeStampUtcNow - 417139200L + offsetInSeconds);

			return seconds / 300;
		}
	}

	class RPCTrendDataResult : IPackable
	{
		public int TimeKey;
		public List<RPCTrendData> TrendData = new List<RPCTrendData>();

		public RPCTrendDataResult()
		{
		}

		public void Pack(PackWriter writer)
		{
			writer.Write(TimeKey);
			writer.Write(TrendData);
		}

		public void UnPack(PackReader reader)
		{
			reader.Read(out TimeKey);
			TrendData = reader.ReadList<RPCTrendData>(true);
		}
	}

	class RPCTrendDataResponse : RPCResponse<RPCTrendDataResult>
	{
		public int CurrentTimeKey;

		public RPCTrendDataResponse()
		{
		}

		public override void Pack(PackWriter writer)
		{
			// Base fields go first and CurrentTimeKey last, the same order UnPack reads them in.
			base.Pack(writer);
			writer.Write(CurrentTimeKey);
		}

		public override void UnPack(PackReader reader)
		{
			base.UnPack(reader);
			reader.Read(out CurrentTimeKey);
		}
	}

	class RPCTrendRequestBase : RPCDeviceRequestBase
	{
		public long MessageId;
		public CountryCodes CountryCode;
		public LanguageCodes LanguageCode;

		public RPCTrendRequestBase(string path) : base(path)
		{
		}

		public override void Pack(PackWriter writer)
		{
			base.Pack(writer);
			writer.Write(MessageId);
			writer.Write((int) CountryCode);
			writer.Write((int) LanguageCode);
		}

		public override void UnPack(PackReader reader)
		{
			base.UnPack(reader);
			reader.Read(out MessageId);
			// Enums travel as int32 and are cast back directly, so any received integer becomes a
			// value of the enum type.
			CountryCode = (CountryCodes) reader.ReadInt32();
			LanguageCode = (LanguageCodes) reader.ReadInt32();
		}
	}

	class RPCTrendCurrentTimeKeyRequest : RPCDeviceRequestBase
	{
		public RPCTrendCurrentTimeKeyRequest()
			: base("trend/currenttimekey")
		{
		}
	}

	class RPCTrendCurrentTimeKeyResponse : RPCResponse<LongResult>
	{
		public RPCTrendCurrentTimeKeyResponse()
		{
		}
	}

	class RPCTrendFavoriteRequest : RPCTrendRequestBase
	{
		public RPCTrendFavoriteRequest()
			: base("trend/favorite")
		{
		}
	}

	class RPCTrendLinkRequest : RPCTrendRequestBase
	{
		public RPCTrendLinkRequest()
			: base("trend/link")
		{
		}
	}

	class RPCTrendDetailRequest : RPCTrendRequestBase
	{
		public RPCTrendDetailRequest()
			: base("trend/detail")
		{
		}
	}

	class RPCTrendImageRequest : RPCTrendRequestBase
	{
		public RPCTrendImageRequest()
			: base("trend/image")
		{
		}
	}

	class RPCTrendResponse : RPCResponse<BoolResult>
	{
		public RPCTrendResponse()
		{
		}
	}
}
