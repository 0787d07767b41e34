/*
 * JSON-mapped group of filter rules combined by its logic string.
 */
using Newtonsoft.Json;

internal sealed class FilterGroup
{
    [JsonProperty("logic")]
    public string Logic { get; set; }

    [JsonProperty("filters")]
    public FilterRule[] Filters { get; set; }
}
