// Stand-in for the ERP "XY" API (order query, order node, store-close query) read by
// SMART.Alerts.Service.ErpXY. Data: erpxy/key.txt, erpxy/transactions/*.json, erpxy/storecloses/*.json.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace RemoteServices
{
    public static class ErpXY
    {
        public static bool Handle(Http h)
        {
            bool orders = h.Path.EndsWith("/transaction/order/query"), closes = h.Path.EndsWith("/storemanagement/storeclose/query");
            int node = h.Path.IndexOf("/transaction/orders/node/");
            if (!orders && !closes && node < 0) return false;

            string key = Http.ReadData("erpxy/key.txt")?.Trim();
            if (key == null || h.Header("XY-GATEWAY-KEY") != key)
            {
                h.Json(401, new { status = 401, message = "Invalid XY-GATEWAY-KEY" });
                return true;
            }

            var transactions = Http.ReadObjects("erpxy/transactions");
            if (node >= 0)
            {
                string id = Uri.UnescapeDataString(h.Path.Substring(node + "/transaction/orders/node/".Length));
                var hit = transactions.FirstOrDefault(t => (string)t["id"] == id);
                if (hit == null)
                    h.Json(404, new { status = 404, message = "Order not found: " + id, requestId = Guid.NewGuid().ToString() });
                else
                    h.Json(200, new { response = hit["node"], lastModified = (long?)hit["lastModified"] ?? 0, status = 200, requestId = Guid.NewGuid().ToString() });
                return true;
            }

            var request = h.BodyJson();
            IEnumerable<JObject> hits = orders ? transactions : Http.ReadObjects("erpxy/storecloses");
            foreach (var filter in request["filters"] ?? new JArray())
                hits = hits.Where(x => Matches(x.SelectToken((string)filter["attribute"]), (string)filter["filter"], (string)filter["value"], (string)filter["type"])).ToList();

            IOrderedEnumerable<JObject> sorted = null;
            foreach (var sort in request["sortBy"] ?? new JArray())
            {
                string path = (string)sort["attribute"];
                Func<JObject, JObject, int> cmp = (a, b) => Compare(a.SelectToken(path), b.SelectToken(path));
                var comparer = Comparer<JObject>.Create((a, b) => (bool?)sort["desc"] == true ? cmp(b, a) : cmp(a, b));
                sorted = sorted == null ? hits.OrderBy(x => x, comparer) : sorted.ThenBy(x => x, comparer);
            }
            var all = (sorted ?? hits).ToList();

            int from = int.Parse(h.Query["from"] ?? "0"), size = int.Parse(h.Query["size"] ?? "20");
            var page = all.Skip(from).Take(size).Select(x => { var c = (JObject)x.DeepClone(); c.Remove("node"); return c; }).ToList();
            h.Json(200, new
            {
                cursor = new { total = all.Count, size, count = page.Count, from },
                hits = page,
                requestId = Guid.NewGuid().ToString()
            });
            return true;
        }

        static bool Matches(JToken token, string op, string value, string type)
        {
            if (token == null || token.Type == JTokenType.Null) return false;
            int c = type == "long" ? ((long)token).CompareTo(long.Parse(value)) : string.CompareOrdinal(token.ToString(), value);
            switch (op)
            {
                case ">=": return c >= 0;
                case "<=": return c <= 0;
                case ">": return c > 0;
                case "<": return c < 0;
                case "==": case "=": return c == 0;
                case "!=": return c != 0;
                default: throw new ArgumentException("Unknown filter " + op);
            }
        }

        static int Compare(JToken a, JToken b)
        {
            if (a == null || b == null) return (a == null ? 0 : 1) - (b == null ? 0 : 1);
            if (a.Type == JTokenType.Integer || a.Type == JTokenType.Float) return ((decimal)a).CompareTo((decimal)b);
            return string.CompareOrdinal(a.ToString(), b.ToString());
        }
    }
}
