/*
 * Request and response types for the explore screens: category overviews, ticker lists per section
 * and ticker search, all serialized through PackWriter and PackReader. Each request packs its base
 * fields first and then its own, and each UnPack reads the same fields back in the same order, so
 * the two methods must change together. Later request versions subclass the first version, get
 * their own path through its protected constructor and append new fields after the inherited ones.
 * Responses wrap result types and give EstimatedSize figures.
 */
using System.Collections.Generic;
using telvelio.shared;

namespace telvelio.shared.RPC
{
	/// <summary>
	/// Explore content sections
	/// </summary>
	internal class RPCExploreSection : IPackable
	{
		/// <summary>
		/// Feeds or tickers section.
		/// </summary>
		/// <see cref="SectionType"/>
		public RPCExploreSectionType SectionType;
		/// <summary>
		/// Section name.
		/// </summary>
		public string Heading;
		/// <summary>
		/// List of top tickers
		/// </summary>
		public List<RPCTicker> TopTickers;
		/// <summary>
		/// List of tickers, if <see cref="SectionType"/> is tickers
		/// </summary>
		public List<RPCTicker> TickerList = new List<RPCTicker>();

		/// <summary>
		/// Writes the section type as a 4-byte int, then the heading preceded by PackWriter's null
		/// flag, then TopTickers as a count followed by each ticker; a null or empty list writes
		/// only a zero count.
		/// </summary>
		public void Pack(telvelio.shared.PackWriter writer)
		{
			writer.Write((int)SectionType);
			writer.Write(Heading);
			// PackWriter checks that the first ticker's runtime type is exactly RPCTicker and
			// throws InvalidOperationException for a subclass instance.
			writer.Write(TopTickers);
		}
		public void UnPack(telvelio.shared.PackReader reader)
		{
			SectionType = (RPCExploreSectionType)reader.ReadInt32();
			Heading = reader.ReadString();
			TopTickers = reader.ReadList<RPCTicker>(true);
		}
	}

	internal class RPCExploreOverview : IPackable
	{
		public RPCTickerCategory Category;
		public List<RPCExploreSection> Sections;

		public void Pack(telvelio.shared.PackWriter writer)
		{
			writer.Write((int)Category);
			// Sections go through the same list path, so each section's own Pack runs nested
			// inside this one, after a presence flag.
			writer.Write(Sections);
		}
		public void UnPack(telvelio.shared.PackReader reader)
		{
			Category = (RPCTickerCategory)reader.ReadInt32();
			Sections = reader.ReadList<RPCExploreSection>(true);
		}
	}

	internal class RPCExploreSearchTickerRequest : RPCDeviceRequestBase
	{
		public string Query;
		/// <summary>
		/// Ticker category
		/// </summary>
		public RPCTickerCategory Category;

		public RPCExploreSearchTickerRequest() : base("explore/searchticker") { }
		/// <summary>
		/// Lets V2 reuse this packing and validation under its own route path.
		/// </summary>
		protected RPCExploreSearchTickerRequest(string path) : base(path) { }

		/// <summary>
		/// Keeps any error from the base check and adds at most one more: a null or empty query
		/// gives BadRequest, otherwise a query longer than 32 characters gives SearchQueryTooLong,
		/// so 32 characters still pass and 33 fail.
		/// </summary>
		public override RPCError HasError()
		{
			var error = base.HasError();
			if(string.IsNullOrEmpty(Query)) RPCError.AddError(ref error, "BadRequest");
			/// Validate search query length
			else if(Query.Length > 32) RPCError.AddError(ref error, "SearchQueryTooLong");
			return error;
		}
		public override void Pack(PackWriter writer)
		{
			base.Pack(writer);
			writer.Write(Query);
			writer.Write((int)Category);
		}
		public override void UnPack(PackReader reader)
		{
			base.UnPack(reader);
			Query = reader.ReadString();
			Category = (RPCTickerCategory)reader.ReadInt32();
		}
	}
	/// <summary>
	/// IncludeAdultContent flag was added.
	/// </summary>
	internal class RPCExploreSearchTickerRequestV2 : RPCExploreSearchTickerRequest
	{
		public bool IncludeAdultContent;

		public RPCExploreSearchTickerRequestV2() : base("explore/searchtickerV2") { }

		/// <summary>
		/// The base request fields, Query and Category are written first, so IncludeAdultContent
		/// follows them as the last field.
		/// </summary>
		public override void Pack(PackWriter writer)
		{
			base.Pack(writer);
			writer.Write(IncludeAdultContent);
		}
		public override void UnPack(PackReader reader)
		{
			base.UnPack(reader);
			reader.Read(out IncludeAdultContent);
		}
	}
	internal class RPCExploreSearchTickerResponse : RPCResponse<ListResult<RPCTicker>>
	{
		/// <summary>
		/// Reserves 256 bytes per ticker plus one extra slot: 10 results give (10 + 1) * 256 =
		/// 2816, and an empty result still gives 256.
		/// </summary>
		public override int EstimatedSize()
		{
			var count = Result.Count + 1;
			return count * 256;
		}
	}

	internal class RPCExploreOverviewRequest : RPCDeviceRequestBase
	{
		/// <summary>
		/// Ticker category
		/// </summary>
		public RPCTickerCategory Category;

		public RPCExploreOverviewRequest() : base("explore/overview") { }
		protected RPCExploreOverviewRequest(string path) : base(path) { }

		public override void Pack(PackWriter writer)
		{
			base.Pack(writer);
			writer.Write((int)Category);
		}
		public override void UnPack(PackReader reader)
		{
			base.UnPack(reader);
			Category = (RPCTickerCategory)reader.ReadInt32();
		}
	}
	/// <summary>
	/// LanguageCode and CountryCode added.
	/// </summary>
	internal class RPCExploreOverviewRequestV2 : RPCExploreOverviewRequest
	{
		public string LanguageCode;
		public string CountryCode;

		public RPCExploreOverviewRequestV2() : base("explore/overviewv2") { }

		public override void Pack(PackWriter writer)
		{
			base.Pack(writer);
			writer.Write(LanguageCode);
			writer.Write(CountryCode);
		}
		public override void UnPack(PackReader reader)
		{
			base.UnPack(reader);
			reader.Read(out LanguageCode);
			reader.Read(out CountryCode);
		}
	}
	/// <summary>
	/// LanguageCode and CountryCode use enum types instead of strings now.
	/// </summary>
	internal class RPCExploreOverviewRequestV3 : RPCExploreOverviewRequest
	{
		public CountryCodes CountryCode;
		public LanguageCodes LanguageCode;

		/// <summary>
		/// V3 derives from the first overview request, not from V2, so it carries the codes only as
		/// enums.
		/// </summary>
		public RPCExploreOverviewRequestV3() : base("explore/overviewv3") { }

		public override void Pack(PackWriter writer)
		{
			base.Pack(writer);
			// Each code is written as a 2-byte ushort, country before language, the reverse of
			// V2's string order.
			writer.Write((ushort)CountryCode);
			writer.Write((ushort)LanguageCode);
		}
		public override void UnPack(PackReader reader)
		{
			base.UnPack(reader);
			CountryCode = (CountryCodes)reader.ReadUInt16();
			LanguageCode = (LanguageCodes)reader.ReadUInt16();
		}
	}
	/// <summary>
	/// Response added
	/// </summary>
	internal class RPCExploreOverviewResponse : RPCResponse<RPCExploreOverview>
	{
		public override int EstimatedSize()
		{
			// A fixed estimate, independent of how many sections the overview holds.
			return 2048;
		}
	}

	/// <summary>
	/// List tickers in given sections.
	/// </summary>
	internal class RPCExploreListRequest : RPCDeviceRequestBase
	{
		public RPCTickerCategory Category;
		public RPCExploreSectionType SectionType;

		public RPCExploreListRequest() : base("explore/list") { }
		protected RPCExploreListRequest(string path) : base(path) { }

		public override void Pack(PackWriter writer)
		{
			base.Pack(writer);
			writer.Write((int)Category);
			writer.Write((int)SectionType);
		}
		public override void UnPack(PackReader reader)
		{
			base.UnPack(reader);
			Category = (RPCTickerCategory)reader.ReadInt32();
			SectionType = (RPCExploreSectionType)reader.ReadInt32();
		}
	}
	/// <summary>
	/// LanguageCode and CountryCode added
	/// </summary>
	internal class RPCExploreListRequestV2 : RPCExploreListRequest
	{
		public string LanguageCode;
		public string CountryCode;
		/// <summary>
		/// Add top tickers filter
		/// </summary>
		public bool TopTickersOnly;

		public RPCExploreListRequestV2() : base("explore/listv2") { }

		public override void Pack(PackWriter writer)
		{
			base.Pack(writer);
			writer.Write(LanguageCode);
			writer.Write(CountryCode);
			writer.Write(TopTickersOnly);
		}
		public override void UnPack(PackReader reader)
		{
			base.UnPack(reader);
			reader.Read(out LanguageCode);
			reader.Read(out CountryCode);
			reader.Read(out TopTickersOnly);
		}
	}
	/// <summary>
	/// LanguageCode and CountryCode use enum types instead of strings now.
	/// </summary>
	internal class RPCExploreListRequestV3 : RPCExploreListRequest
	{
		public CountryCodes CountryCode;
		public LanguageCodes LanguageCode;
		public bool TopTickersOnly;

		public RPCExploreListRequestV3() : base("explore/listv3") { }

		public override void Pack(PackWriter writer)
		{
			base.Pack(writer);
			// Country and language again travel as ushorts ahead of the flag; UnPack reads them
			// with ReadUInt16 and ReadBoolean in this order.
			writer.Write((ushort)CountryCode);
			writer.Write((ushort)LanguageCode);
			writer.Write(TopTickersOnly);
		}

		public override void UnPack(PackReader reader)
		{
			base.UnPack(reader);
			CountryCode = (CountryCodes)reader.ReadUInt16();
			LanguageCode = (LanguageCodes)reader.ReadUInt16();
			TopTickersOnly = reader.ReadBoolean();
		}
	}
	internal class RPCExploreListResponse : RPCResponse<ListResult<RPCTicker>>
	{
		public override int EstimatedSize()
		{
			// Same sizing as the search response: five tickers give 6 * 256 = 1536 bytes.
			var count = Result.Count + 1;
			return count * 256;
		}
	}
}
