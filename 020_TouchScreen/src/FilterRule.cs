/*
 * JSON-mapped single filter condition; the operator stays "contains" when the JSON omits it.
 */
using Newtonsoft.Json;

internal sealed class FilterRule
{
    [JsonProperty("field")]
    public string Field { get; set; }

    [JsonProperty("operator")]
    public string Operator { get; set; } = "contains";

    [JsonProperty("value")]
    public string Value { get; set; }
}
