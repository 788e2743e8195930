/*
 * Json.NET shapes for query filters, where DateFilter adds a single value and StoreCodesFilter
 * adds a list of store codes.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SMART.Alerts.Service
{
    public class Filter
    {
        public string filter { get; set; }

        public string attribute { get; set; }

        [JsonProperty(PropertyName = "type")]
        public string type { get; set; }

    }

    public class DateFilter: Filter
    {
        public string value { get; set; }

    }

    /// <summary>
    /// A request body can mix these subclasses in one List&lt;Filter&gt;.
    /// </summary>
    public class StoreCodesFilter : Filter
    {
        public List<string> values { get; set; }
    }
}
