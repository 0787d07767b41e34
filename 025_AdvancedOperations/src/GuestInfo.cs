using Newtonsoft.Json;

/// <summary>A guest staying in a room, as the hotel service lists the rooms.</summary>
internal sealed class GuestInfo : ContentBlock
{
  [JsonProperty("folio")]
  public string Folio { get; set; }

  [JsonProperty("room")]
  public string Room { get; set; }

  /// <summary>
  /// This JSON name is capitalized unlike the others, so serialized data must use "GuestID"
  /// exactly.
  /// </summary>
  [JsonProperty("GuestID")]
  public string GuestId { get; set; }

  [JsonProperty("guest")]
  public string Guest { get; set; }

  public GuestInfo()
  {
  }
}
