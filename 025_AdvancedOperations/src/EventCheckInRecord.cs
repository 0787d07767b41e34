/*
 * Maps a JSON check-in entry with snake_case keys onto string properties; arrival and departure
 * stay as raw text.
 */
using Newtonsoft.Json;

internal sealed class EventCheckInRecord
{
    [JsonProperty("event_name")]
    public string EventName { get; set; }

    [JsonProperty("checkin_status")]
    public string CheckinStatus { get; set; }

    [JsonProperty("arrival")]
    public string Arrival { get; set; }

    [JsonProperty("departure")]
    public string Departure { get; set; }

    [JsonProperty("folio_id")]
    public string FolioId { get; set; }

    [JsonProperty("folio_name")]
    public string FolioName { get; set; }

    /// <summary>
    /// Adds " - " and the folio name only when FolioName has non-blank text, e.g. "Gala - Room 12";
    /// otherwise shows just the event name.
    /// </summary>
    public override string ToString() => EventName + (string.IsNullOrWhiteSpace(FolioName) ? string.Empty : $" - {FolioName}");
}
