/*
 * JSON data holder for an event report filter; Newtonsoft serializes each property under its own
 * name, and the dates travel as strings.
 */
using Newtonsoft.Json;

sealed class EventReportFilter
{
    [JsonProperty("IdEvent")]
    public string IdEvent { get; set; }

    [JsonProperty("EventName")]
    public string EventName { get; set; }
    
    [JsonProperty("IdCompany")]
    public string IdCompany { get; set; }

    [JsonProperty("Company")]
    public string Company { get; set; }

    [JsonProperty("FromDate")]
    public string FromDate { get; set; }

    [JsonProperty("ToDate")]
    public string ToDate { get; set; }
}
