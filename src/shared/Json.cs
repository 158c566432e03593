/*
 * Thin helpers over Newtonsoft JsonConvert for compact, indented and filtered serialization, and
 * for generic or Type-based deserialization.
 */
using Newtonsoft.Json;
using System;

namespace telvelio.shared
{
	public static class Json
	{
		public static string ToJson(object data)
		{
			return JsonConvert.SerializeObject(data);
		}

		public static string ToNiceJson(this object data)
		{
			return JsonConvert.SerializeObject(data, Formatting.Indented);
		}

		/// <summary>
		/// Only properties the serializer could also write back are output, minus any whose JSON
		/// name appears in ignoreList.
		/// </summary>
		public static string ToJsonWriteablePropertiesOnly(this Object data, params string[] ignoreList)
		{
			return JsonConvert.SerializeObject(data, new JsonSerializerSettings { ContractResolver = new WriteableOnlyContractResolver(ignoreList) });
		}

		/// <summary>
		/// Plain Newtonsoft deserialization with default settings.
		/// </summary>
		public static T ToObject<T>(this string json)
		{
			return JsonConvert.DeserializeObject<T>(json);
		}

		public static object ToObject(Type type, string json)
		{
			return JsonConvert.DeserializeObject(json, type);
		}
	}
}
