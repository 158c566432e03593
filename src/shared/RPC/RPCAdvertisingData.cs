/*
 * Turns the current time into a day-numbered advertising id and carries one advertisement's data
 * over the wire. AdvertisingId counts whole days since a fixed Unix timestamp. RPCAdvertisingData
 * writes and reads its fields in one fixed order through PackWriter and PackReader.
 */
using System;

namespace telvelio.shared.RPC
{
	static class AdvertisingId
	{
		private static TimeSpan startOffset = TimeSpan.FromHours(-4);

		public static int GetCurrentId(CountryCodes country)
		{
			var countryInfo = Language.GetCountryInfo(country);
			// The country's UtcOffset is added, then startOffset moves the day boundary back four
			// hours. For example, 90000 elapsed seconds with a +3600 offset give 90000 + 3600 -
			// 14400 = 79200, which is day 0.
			long seconds = Helper.UnixTimeStampUtcNow - 417139200L;
			if (countryInfo != null)
			{
				seconds += (long)countryInfo.UtcOffset.TotalSeconds;
			}
			seconds += (long)startOffset.TotalSeconds;
			// 86400 s per day; e.g. 172800 seconds give id 2.
			return (int)(seconds / 86400L);
		}

		public static int DateTimeToId(DateTime date)
		{
			// Unlike GetCurrentId, this applies no country or start offset. IdToDateTime returns
			// the first second of day id, so converting a date and back lands on the start of its
			// day.
			return (int)((Helper.DateTimeToUnixTimeStamp(date) - 417139200L) / 86400L);
		}
		
		public static DateTime IdToDateTime(int id)
		{
			return Helper.UnixTimeStampToDateTime(id * 86400 + 417139200);
		}
	}

	class RPCAdvertisingData : IPackable
	{
		public long Id;
		public int AdvertisingId;
		public CountryCodes Country;
		public byte[] BackgroundColor;
		public RPCMedia PortraitBanner;
		public RPCMedia LandscapeBanner;
		public int Recurrence;
		public AdvertisingActionType ActionType;
		public long TickerId;
		public long MessageId;
		public string Link;
		public string LinkIOS;
		public string LinkAndroid;
		public string LinkWindows;

		public RPCAdvertisingData()
		{
		}

		/// <summary>
		/// Field order, with enums written as int32, must match UnPack exactly; a new field has to
		/// go in at the same position in both methods.
		/// </summary>
		public void Pack(PackWriter writer)
		{
			writer.Write(Id);
			writer.Write(AdvertisingId);
			writer.Write((int)Country);
			writer.Write(BackgroundColor);
			writer.WriteEx(PortraitBanner);
			writer.WriteEx(LandscapeBanner);
			writer.Write(Recurrence);
			writer.Write((int)ActionType);
			writer.Write(TickerId);
			writer.Write(MessageId);
			writer.Write(Link);
			writer.Write(LinkIOS);
			writer.Write(LinkAndroid);
			writer.Write(LinkWindows);
		}
		public void UnPack(PackReader reader)
		{
			reader.Read(out Id);
			reader.Read(out AdvertisingId);
			Country = (CountryCodes)reader.ReadInt32();
			reader.Read(out BackgroundColor);
			reader.Read(out PortraitBanner);
			reader.Read(out LandscapeBanner);
			reader.Read(out Recurrence);
			ActionType = (AdvertisingActionType)reader.ReadInt32();
			reader.Read(out TickerId);
			reader.Read(out MessageId);
			reader.Read(out Link);
			reader.Read(out LinkIOS);
			reader.Read(out LinkAndroid);
			reader.Read(out LinkWindows);
		}
	}

	class RPCAdvertisingDataResponse : RPCResponse<RPCAdvertisingData>
	{
		public RPCAdvertisingDataResponse()
		{
		}
	}
}
