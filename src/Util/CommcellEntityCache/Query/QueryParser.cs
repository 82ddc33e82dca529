/*
 * Builds the cache's list request from query arguments matched without regard to case. Each fq
 * filter is split into path, operator and value; the first sort value gives path and direction;
 * start and limit give paging only when one of them is present. Malformed filters, unknown
 * operators and bad numbers throw HandlerException with InvalidInput.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GALLANIX.WebServer.Services;

namespace GALLANIX.Util.CommcellEntityCache.Query
{
    /// <summary>
    /// Turns a list call's query arguments into the entity cache's list request: "fq" filters
    /// ("path:eq:value", "path:in:value1,value2", "path:contains:value"; one or a list), "sort"
    /// ("path" or "path:desc"), "start" and "limit". Other arguments are left to their callers.
    /// </summary>
    public class QueryParser
    {
        private readonly Dictionary<string, object> args;

        public QueryParser(Dictionary<string, object> args)
        {
            // The copy uses a case-insensitive comparer so FQ or Start match; null gives no
            // arguments, and two keys differing only in case make this constructor throw.
            this.args = new Dictionary<string, object>(args ?? new Dictionary<string, object>(), StringComparer.OrdinalIgnoreCase);
        }

        public ApiMsg.CommcellEntityListReq Build()
        {
            // The filter list always exists, possibly empty; ProcessGETEntityReq's All over an
            // empty list then keeps every entity.
            var req = new ApiMsg.CommcellEntityListReq { rowFilter = new ApiMsg.CommcellEntityRowFilter { attrFilter = new List<ApiMsg.CommcellEntityAttributeFilter>() } };
            foreach (string filter in Texts("fq"))
            {
                // A limit of three keeps later colons in the value: name:eq:a:b filters name for
                // a:b.
                string[] parts = filter.Split(':', 3);
                if (parts.Length < 3 || parts[0].Length == 0)
                {
                    throw new HandlerException(HandlerError.InvalidInput, "Filter [" + filter + "] is not path:operator:value");
                }
                var attrFilter = new ApiMsg.CommcellEntityAttributeFilter { attrPath = parts[0], filterValue = new List<string> { parts[2] } };
                switch (parts[1].ToLowerInvariant())
                {
                    case "eq":
                        attrFilter.filterOp = ApiMsg.FilterOperator.EQ;
                        break;
                    case "in":
                        attrFilter.filterOp = ApiMsg.FilterOperator.OR;
                        // status:in:a, b gives the values a and b; empty items such as in a,,b are
                        // kept.
                        attrFilter.filterValue = parts[2].Split(',').Select(v => v.Trim()).ToList();
                        break;
                    case "contains":
                        attrFilter.filterOp = ApiMsg.FilterOperator.CONTAINS;
                        break;
                    default:
                        throw new HandlerException(HandlerError.InvalidInput, "Filter operator [" + parts[1] + "] is unknown");
                }
                req.rowFilter.attrFilter.Add(attrFilter);
            }
            string sort = Texts("sort").FirstOrDefault();
            if (!string.IsNullOrEmpty(sort))
            {
                // name:desc sorts descending; any other second part, or none, sorts ascending.
                string[] parts = sort.Split(':');
                req.sort = new ApiMsg.CommcellEntitySort { attrPath = parts[0], descending = parts.Length > 1 && parts[1].Equals("desc", StringComparison.OrdinalIgnoreCase) };
            }
            if (args.ContainsKey("start") || args.ContainsKey("limit"))
            {
                // A missing one of the two becomes 0; a limit of 0 makes ProcessGETEntityReq
                // return every match from start.
                req.paging = new ApiMsg.CommcellEntityPaging { start = Number("start"), limit = Number("limit") };
            }
            return req;
        }

        /// <summary>The argument's texts: one for a single value, each for a list.</summary>
        private List<string> Texts(string name)
        {
            if (!args.TryGetValue(name, out object value) || value == null)
            {
                return new List<string>();
            }
            // Checked before IEnumerable because a string is itself a sequence of chars and would
            // otherwise split into single letters.
            if (value is string text)
            {
                return new List<string> { text };
            }
            if (value is IEnumerable list)
            {
                // Null and empty items are dropped.
                return list.Cast<object>().Select(v => v?.ToString()).Where(v => !string.IsNullOrEmpty(v)).ToList();
            }
            return new List<string> { value.ToString() };
        }

        private int Number(string name)
        {
            string text = Texts(name).FirstOrDefault();
            if (text == null)
            {
                return 0;
            }
            // start= gives an empty text, which fails TryParse and throws, unlike an absent
            // argument that gives 0; -5 and 1.5 throw too.
            if (!int.TryParse(text, out int number) || number < 0)
            {
                throw new HandlerException(HandlerError.InvalidInput, "[" + name + "] is not a number: " + text);
            }
            return number;
        }
    }
}
