/*
 * JSON body for a paged query: page number, page size and attribute filters.
 */
using Newtonsoft.Json;

internal sealed class PagedQuery {
    [JsonProperty("page")]
    public int Page { get; set; }

    [JsonProperty("pageSize")]
    public int PageSize { get; set; }

    [JsonProperty("attributeFilters")]
    public FilterGroup AttributeFilters { get; set; }
}
