/*
 * Looks up localized strings in a primary JSON resource and falls back to a backup language when a
 * key is missing or empty. Dot-separated paths are split into JsonLoader segments. A string value
 * that begins with RedirectString is followed as a new path, and Get fills numbered placeholders
 * with string.Format. Tr wraps one static Translation, so callers need no instance once Initalize
 * has run.
 */
using System;
using System.Collections.Generic;
using System.Text;
using telvelio.system;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace telvelio
{
	public class Translation
	{
		private JsonLoader backupTranslation;
		private JsonLoader translation;

		private Dictionary<string, JsonLoader> translations = new Dictionary<string, JsonLoader>();

		public Translation(string language, string backupLanguage)
		{
			LanguageCode = language;

			// Each language is first looked up as a resource ending in ".de.json" (for "de"), so a
			// dot must precede the code, and only then as a bare "de.json" suffix.
			if (!translations.TryGetValue(language, out translation))
			{
				translation = JsonLoader.FromResource("." + language + ".json");
				if(translation == null)
				{
					translation = JsonLoader.FromResource(language + ".json");
				}
				if (translation != null)
				{
					translations[language] = translation;
				}
			}

			// The dictionary belongs to this instance, so when backupLanguage equals language the
			// loader just stored above is reused here instead of loading it again.
			if (!translations.TryGetValue(backupLanguage, out backupTranslation))
			{
				backupTranslation = JsonLoader.FromResource("." + backupLanguage + ".json");
				if (backupTranslation == null)
				{
					backupTranslation = JsonLoader.FromResource(backupLanguage + ".json");
				}
				if (backupTranslation != null)
				{
					translations[backupLanguage] = backupTranslation;
				}
			}
		}

		public string LanguageCode { get; private set; }

		public string RedirectString = ".";

		public bool IsObject(string path)
		{
			var parts = path.Split('.');
			var obj = translation.GetObject(parts);
			if (obj != null)
			{
				return true;
			}
			obj = backupTranslation.GetObject(parts);
			if (obj != null)
			{
				return true;
			}
			return false;
		}

		public bool Has(string path, bool translationOnly = false)
		{
			var parts = path.Split('.');
			var str = translation.GetString(parts);
			// GetString returns an empty string for a missing key, so an empty value in the file
			// also counts as absent and lets the backup answer.
			if (!string.IsNullOrEmpty(str))
			{
				return true;
			}
			if (!translationOnly)
			{
				str = backupTranslation.GetString(parts);
				if (!string.IsNullOrEmpty(str))
				{
					return true;
				}
			}
			return false;
		}

		public string Get(string path, params object[] parameterList)
		{
			bool success;
			return Get(path, out success, parameterList);
		}

		public string Get(string path, out bool success, params object[] parameterList)
		{
			var parts = path.Split('.');
			var str = translation.GetString(parts);
			if (string.IsNullOrEmpty(str))
			{
				str = backupTranslation.GetString(parts);
			}

			if (string.IsNullOrEmpty(str))
			{
				success = false;
				// On a miss the path itself comes back, so the caller still has text to show, and
				// success is false.
				return path;
			}

			// With the default ".", a stored value ".common.ok" makes the call resolve "common.ok"
			// and carry the parameters along. Redirects are followed before any formatting.
			if (!string.IsNullOrWhiteSpace(RedirectString) && str.StartsWith(RedirectString))
			{
				return Get(str.Substring(RedirectString.Length), out success, parameterList);
			}
			if (parameterList != null && parameterList.Length > 0)
			{
				str = string.Format(str, parameterList);
			}
			success = true;
			return str;
		}

		public List<string> GetKeys(string path)
		{
			var result = new List<string>();
			var parts = path.Split('.');
			var obj = translation.GetObject(parts);
			if (obj == null)
			{
				obj = backupTranslation.GetObject(parts);
			}
			if (obj != null)
			{
				// Keys come from the primary object when it exists and otherwise from the backup;
				// the two are not merged.
				foreach (var kvp in obj)
				{
					result.Add(kvp.Key);
				}
			}
			return result;
		}

		public Dictionary<string, string> GetDict(string path)
		{
			var result = new Dictionary<string, string>();
			var parts = path.Split('.');

			// check if we need to switch because of a redirect code form string
			var redirectStr = translation.GetString(parts);
			if (string.IsNullOrEmpty(redirectStr))
			{
				redirectStr = backupTranslation.GetString(parts);
			}
			// A string at this path that starts with RedirectString names another path, and the
			// dictionary is built from that target object instead.
			if (!string.IsNullOrEmpty(redirectStr) && !string.IsNullOrWhiteSpace(RedirectString) && redirectStr.StartsWith(RedirectString))
			{
				return GetDict(redirectStr.Substring(RedirectString.Length));
			}

			var obj = translation.GetObject(parts);
			if (obj == null)
			{
				obj = backupTranslation.GetObject(parts);
			}
			if (obj != null)
			{
				foreach (var kvp in obj)
				{
					result.Add(kvp.Key, obj.Value<string>(kvp.Key));
				}
			}
			return result;
		}
	}



	class Tr
	{
		private static Translation translation;

		public Tr()
		{
		}

		/// <summary>
		/// Must run before any other Tr member, since each of them dereferences the static instance
		/// created here.
		/// </summary>
		public static void Initalize(string language, string backupLanguage)
		{
			translation = new Translation(language, backupLanguage);
		}

		public static bool Has(string path)
		{
			return translation.Has(path);
		}

		public static string RedirectString
		{
			get { return translation.RedirectString; }
			set { translation.RedirectString = value; }
		}

		public static string Get(string path, params object[] parameterList)
		{
			return translation.Get(path, parameterList);
		}

		public static string Get(string path, out bool success, params object[] parameterList)
		{
			return translation.Get(path, out success, parameterList);
		}

		public static Dictionary<string, string> GetDict(string path)
		{
			return translation.GetDict(path);
		}
	}
}
