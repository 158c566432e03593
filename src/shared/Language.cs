/*
 * Maps country and language enum values to lowercase codes, fixed UTC offsets and shared content
 * regions, using static tables. Lookups by int check that the value is defined in the enum.
 * Lookups by string compare the lowercased input with the table strings. A failed lookup reports
 * through EH where it threw and otherwise returns the caller's default, except GetCountryInfo,
 * which returns null.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace telvelio.shared
{
	/// <summary>
	/// Country code with its lowercase two-letter string and a fixed UTC offset with no daylight
	/// saving.
	/// </summary>
	class CountryInfo
	{
		public CountryCodes CountryCode { get; private set; }
		public string CountryString { get; private set; }
		public TimeSpan UtcOffset { get; private set; }

		public CountryInfo(CountryCodes code, string countryString, TimeSpan utcOffset)
		{
			CountryCode = code;
			CountryString = countryString;
			UtcOffset = utcOffset;
		}
	}

	class Language
	{
		/// <summary>
		/// Filled once in the static constructor with every enum value, including values the tables
		/// below lack.
		/// </summary>
		public static CountryCodes[] Countries { get; private set; }
		public static LanguageCodes[] Languages { get; private set; }

		/// <summary>
		/// Only German and English have codes, so any other language gets the caller's default from
		/// GetLanguageString.
		/// </summary>
		private static Dictionary<LanguageCodes, string> languageLookup = new Dictionary<LanguageCodes, string>
		{
			{ LanguageCodes.German, "de" },
			{ LanguageCodes.English, "en" }
		};

		/// <summary>
		/// Offsets are whole hours fixed per country: Canada shares the United States' -7 and
		/// Germany, Austria and Switzerland use +1.
		/// </summary>
		private static Dictionary<CountryCodes, CountryInfo> countryLookup = new Dictionary<CountryCodes, CountryInfo>
		{
			{ CountryCodes.Unknown, new CountryInfo(CountryCodes.Unknown, "unknown", TimeSpan.FromHours(0)) },
			{ CountryCodes.UnitedStates, new CountryInfo(CountryCodes.UnitedStates, "us", TimeSpan.FromHours(-7)) },
			{ CountryCodes.Canada, new CountryInfo(CountryCodes.Canada, "ca", TimeSpan.FromHours(-7)) },
			{ CountryCodes.Australia, new CountryInfo(CountryCodes.Australia, "au", TimeSpan.FromHours(10)) },
			{ CountryCodes.UnitedKingdom, new CountryInfo(CountryCodes.UnitedKingdom, "gb", TimeSpan.FromHours(0)) },
			{ CountryCodes.Switzerland, new CountryInfo(CountryCodes.Switzerland, "ch", TimeSpan.FromHours(1)) },
			{ CountryCodes.Austria, new CountryInfo(CountryCodes.Austria, "at", TimeSpan.FromHours(1)) },
			{ CountryCodes.Germany, new CountryInfo(CountryCodes.Germany, "de", TimeSpan.FromHours(1)) },
		};

		/// <summary>
		/// Maps a country to the country whose content it shares; unlisted countries map to
		/// themselves.
		/// </summary>
		private static Dictionary<CountryCodes, CountryCodes> regionLookup = new Dictionary<CountryCodes, CountryCodes> {
			{CountryCodes.Canada, CountryCodes.UnitedStates},
			{CountryCodes.Australia, CountryCodes.UnitedStates},
			{CountryCodes.UnitedKingdom, CountryCodes.UnitedStates},
			{CountryCodes.Austria, CountryCodes.Germany},
			{CountryCodes.Switzerland, CountryCodes.Germany}
		};

		static Language()
		{
			Countries = EnumHelper.EnumValues<CountryCodes>();
			Languages = EnumHelper.EnumValues<LanguageCodes>();
		}

		/// <summary>
		/// Returns def for any int that is not a defined CountryCodes value.
		/// </summary>
		public static CountryCodes GetCountryCode(int code, CountryCodes def)
		{
			// Casting any int to an enum always succeeds in C#, so the value is checked first; an
			// int that is not a defined member returns def.
			if (EnumHelper.IsEnumValue((CountryCodes)code))
			{
				return (CountryCodes)code;
			}
			return def;
		}

		public static CountryCodes GetRegionCountryCode(CountryCodes country)
		{
			CountryCodes regionCountry;
			// One hop only: Austria gives Germany, and Germany, being unlisted, gives itself.
			if (regionLookup.TryGetValue(country, out regionCountry))
			{
				return regionCountry;
			}
			else {
				return country;
			}
		}

		/// <summary>
		/// Null for a country missing from the table, so callers must check before using the
		/// result.
		/// </summary>
		public static CountryInfo GetCountryInfo(CountryCodes country)
		{
			CountryInfo countryInfo = null;
			if (countryLookup.TryGetValue(country, out countryInfo))
			{
				return countryInfo;
			}
			return null;
		}

		public static CountryCodes GetCountryCode(string code, CountryCodes def)
		{
			try
			{
				// A null code throws here and is reported, then def is returned.
				var lcode = code.ToLower();
				foreach (var kvp in countryLookup)
				{
					var info = kvp.Value;
					// Codes are compared lowercased against the table strings, so "DE" matches
					// Germany.
					if (info.CountryString == lcode)
					{
						return info.CountryCode;
					}
				}
			}
			catch (Exception e)
			{
				system.EH.Handle(e, typeof(Language));
			}
			return def;
		}

		public static LanguageCodes GetLanguageCode(int code, LanguageCodes def)
		{
			if (EnumHelper.IsEnumValue((LanguageCodes)code))
			{
				return (LanguageCodes)code;
			}
			return def;
		}

		/// <summary>
		/// "EN" matches English; an unlisted code returns def, and a null code throws inside the
		/// try and is reported before def is returned.
		/// </summary>
		public static LanguageCodes GetLangaugeCode(string code, LanguageCodes def)
		{
			try
			{
				var lcode = code.ToLower();
				foreach (var kvp in languageLookup)
				{
					if (kvp.Value == lcode)
					{
						return kvp.Key;
					}
				}
			}
			catch (Exception e)
			{
				system.EH.Handle(e, typeof(Language));
			}
			return def;
		}

		/// <summary>
		/// Returns def for a language without an entry in languageLookup.
		/// </summary>
		public static string GetLanguageString(LanguageCodes language, string def)
		{
			string result = null;
			if (languageLookup.TryGetValue(language, out result))
			{
				return result;
			}
			return def;
		}

		/// <summary>
		/// Returns the table's code, such as "gb" for the United Kingdom, or def for a country not
		/// in the table.
		/// </summary>
		public static string GetCountryString(CountryCodes country, string def)
		{
			CountryInfo result = null;
			if (countryLookup.TryGetValue(country, out result))
			{
				return result.CountryString;
			}
			return def;
		}
	}
}
