/*
 * Loads a JSON document from an embedded resource or a file into a JObject and reads typed values
 * by a path of property names. FromResource and FromFile open a stream and pass it to the private
 * constructor, which parses it. Failures go to EH.Handle and leave the root null. Every getter
 * routes through GetToken, which descends object by object and yields null on a missing key or a
 * type mismatch. Each getter then turns null into a default: null, 0, an empty string or false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace telvelio.system
{
	class JsonLoader
	{
		private JsonLoader(Stream stream, bool verbose = false)
		{
			Verbose = verbose;
			using (MemoryStream memoryStream = new MemoryStream())
			{
				try
				{
					stream.CopyTo(memoryStream);
					var data = memoryStream.ToArray();
					var json = Encoding.UTF8.GetString(data, 0, data.Length);
					// U+FEFF, the byte order mark, is replaced with a space so a BOM at the start
					// of the text does not reach JObject.Parse.
					json = json.Replace('\uFEFF', ' ');
					rootObject = JObject.Parse(json);
				}
				catch (Exception e)
				{
					EH.Handle(e, GetType());
					if (Verbose)
					{
						Console.WriteLine(e.Message);
					}
				}
			}
		}

		public static JsonLoader FromResource(string resourceName, bool verbose = false)
		{
			try
			{
				var assembly = typeof(JsonLoader).GetTypeInfo().Assembly;
				foreach (var res in assembly.GetManifestResourceNames())
				{
					// The first manifest resource whose full name ends with resourceName is used,
					// so a short suffix can match a resource with a longer name.
					if (res.EndsWith(resourceName))
					{
						using (var stream = assembly.GetManifestResourceStream(res))
						{
							return new JsonLoader(stream, verbose);
						}
					}
				}
			}
			catch (Exception e)
			{
				EH.Handle(e, typeof(JsonLoader));
			}
			if (verbose)
			{
				Console.WriteLine("JsonLoader could not find" + resourceName);
			}
			return null;
		}

		public static JsonLoader FromFile(string fileName, bool verbose = false)
		{
			try
			{
				using (var stream = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				{
					return new JsonLoader(stream, verbose);
				}
			}
			catch (Exception e)
			{
				EH.Handle(e, typeof(JsonLoader));
			}
			if (verbose)
			{
				Console.WriteLine("JsonLoader could not find" + fileName);
			}
			return null;
		}

		public bool Verbose = true;

		private JObject rootObject;
		public JObject RootObject { get { return rootObject; } }

		private JToken GetToken(JObject source, JTokenType tokenType, int index, params string[] path)
		{
			if (path.Length <= 0)
			{
				if (Verbose)
				{
					Console.WriteLine("JsonLoader.GetToken Path empty");
				}
				return null;
			}

			JToken token = null;
			var success = source.TryGetValue(path[index], out token);

			if (success)
			{
				++index;
				// Descent continues only while segments remain and the current token is an object.
				// For example, path "menu","title" reads menu, then title inside it, then checks
				// the type.
				if (index < path.Length && token.Type == JTokenType.Object)
				{
					return this.GetToken(token as JObject, tokenType, index, path);
				}
			}
			else
			{
				if (Verbose)
				{
					Console.WriteLine("JsonLoader.GetToken Path not found " + string.Join(".", path));
				}
				return null;
			}

			// The final token must have exactly the requested type, so GetDouble on the JSON
			// integer 3 returns 0, and GetLong on 3.0 returns 0 as well.
			if (tokenType != token.Type)
			{
				if (Verbose)
				{
					Console.WriteLine("JsonLoader.GetToken Type mismatch " + string.Join(".", path));
				}
				return null;
			}
			return token;
		}

		public JToken GetToken(JTokenType tokenType, params string[] path)
		{
			if (rootObject != null)
			{
				return GetToken(rootObject, tokenType, 0, path);
			}

			return null;
		}

		public JArray GetArray(params string[] path)
		{
			var token = this.GetToken(JTokenType.Array, path);
			if (token != null)
				return token as JArray;
			return null;
		}

		public JObject GetObject(params string[] path)
		{
			var token = this.GetToken(JTokenType.Object, path);
			if (token != null)
				return token as JObject;
			return null;
		}

		public int GetInt(params string[] path)
		{
			// Long values outside the int range are truncated by the cast and keep only their low
			// 32 bits.
			return (int)GetLong(path);
		}

		public long GetLong(params string[] path)
		{
			var token = this.GetToken(JTokenType.Integer, path);
			if (token != null)
				return token.Value<long>();
			return 0;
		}

		public float GetFloat(params string[] path)
		{
			return (float)GetDouble(path);
		}

		public double GetDouble(params string[] path)
		{
			var token = this.GetToken(JTokenType.Float, path);
			if (token != null)
				return token.Value<double>();
			return 0;
		}

		public string GetString(params string[] path)
		{
			var token = this.GetToken(JTokenType.String, path);
			if (token != null)
				return token.Value<string>();
			return string.Empty;
		}

		public bool GetBool(params string[] path)
		{
			var token = this.GetToken(JTokenType.Boolean, path);
			if (token != null)
				return token.Value<bool>();
			return false;
		}
	}
}
