/*
 * Json.NET contract resolver that camel-cases property names and dictionary keys, including names
 * set by attributes. It leaves out every property whose resolved name appears in the exclusion
 * list passed to the constructor.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Flow.FlowCode
{
    public class JSONexcludePropertiesContract : DefaultContractResolver
    {
        readonly IEnumerable<string> listExclude;

        public JSONexcludePropertiesContract(IEnumerable<string> excludedProperties)
        {
            // Must be assigned before the loop below, because ResolvePropertyName applies this
            // strategy to the exclusion names.
            NamingStrategy = new CamelCaseNamingStrategy { ProcessDictionaryKeys = true, OverrideSpecifiedNames = true };
            var modifiedExclude = new List<string>();
            foreach (var s in excludedProperties)
            {
                // Names are matched after camel-casing by this resolver, so "Name" is stored as
                // "name" and "ID" as "id".
                modifiedExclude.Add(ResolvePropertyName(s));
            }
            listExclude = modifiedExclude;
        }

        protected override IList<JsonProperty> CreateProperties(System.Type type, MemberSerialization memberSerialization)
        {
            // The comparison is exact and case-sensitive on the final, camel-cased names.
            return base.CreateProperties(type, memberSerialization).ToList().FindAll(p => !listExclude.Contains(p.PropertyName));
        }
    }
}
