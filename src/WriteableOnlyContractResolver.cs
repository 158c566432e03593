/*
 * A Json.NET contract resolver that serializes only properties Json.NET can write back, excluding
 * any names given in an optional ignore list.
 */
using Newtonsoft.Json.Serialization;
using System.Collections.Generic;
using System.Linq;

namespace telvelio
{
    public class WriteableOnlyContractResolver : DefaultContractResolver
    {
        /// <summary>
        /// Property names to drop. The default comparer makes matching case-sensitive.
        /// </summary>
        readonly HashSet<string> ignoreList = new HashSet<string>();

        public WriteableOnlyContractResolver(string[] ignoreList = null)
        {
            if (ignoreList != null)
            {
                for (int i = 0; i < ignoreList.Length; i++)
                {
                    this.ignoreList.Add(ignoreList[i]);
                }
            }
        }

        protected override IList<Newtonsoft.Json.Serialization.JsonProperty> CreateProperties(System.Type type, Newtonsoft.Json.MemberSerialization memberSerialization)
        {
            IList<Newtonsoft.Json.Serialization.JsonProperty> properties = base.CreateProperties(type, memberSerialization);
            // Keeps a property only if it is writable and its JSON name is not ignored. A get-only
            // property, or one whose name is in the list, is left out of the output.
            return properties.Where(p => p.Writable && !ignoreList.Contains(p.PropertyName)).ToList();
        }
    }
}
