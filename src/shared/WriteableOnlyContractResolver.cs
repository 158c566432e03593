/*
 * Limits Newtonsoft serialization to properties the serializer can also write back, and drops any
 * whose name is in the ignore list given at construction.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace telvelio.shared
{
	class WriteableOnlyContractResolver : DefaultContractResolver
	{
		readonly HashSet<string> ignoreList = new HashSet<string>();

		public WriteableOnlyContractResolver(string[] ignoreList = null)
		{
			if (ignoreList != null)
				for(int i = 0; i < ignoreList.Length; ++i)
					this.ignoreList.Add(ignoreList[i]);
		}

		protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
		{
			IList<JsonProperty> props = base.CreateProperties(type, memberSerialization);
			// PropertyName is the resolved JSON name, so ignore entries must use that name, and
			// the default HashSet comparison is case-sensitive.
			return props.Where(p => p.Writable && !ignoreList.Contains(p.PropertyName)).ToList();
		}
	}
}
