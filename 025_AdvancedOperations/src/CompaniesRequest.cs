/*
 * Holds a request content block whose JSON "companies" property carries the list of companies.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

internal sealed class CompaniesRequest : ContentBlock
{
    [JsonProperty("companies")]
    public List<CompanyInfo> Companies { get; set; }
}
