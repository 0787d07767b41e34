/*
 * A DataFilter that also carries a FilterType and a condition-joining mode, both serialised to
 * JSON by enum name. GetDescription builds a column filter from the filtered fields, logic and
 * type, loads this filter into it and returns that filter's explanation text.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Warehouse.Data;

namespace Warehouse.ReportDesigner {
    public class StaticFilter : DataFilter {
        public StaticFilter() {
        }

        private FilterType type;

        [JsonConverter(typeof(StringEnumConverter))]
        public FilterType Type {
            get { return type; }
            set { type = value; }
        }

        /// <summary>How the filter's conditions are joined.</summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public ConditionCombineLogic CombineLogic { get; set; }

        public string GetDescription() {
            var settings = new ColumnSettings() { Fields = FilteredFields, Logic = Logic, Type = Type };
            var filter = settings.CreateFilter();
            filter.SetDataFilter(this);
            return filter.GetExplanation();
        }

        public override object Clone() {
            var clone = (StaticFilter)base.Clone();
            clone.Type = Type;
            return clone;
        }
    }
}
