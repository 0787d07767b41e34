/*
 * Holds a loyalty member's status as read from JSON by Newtonsoft.Json, each property bound to the
 * key in its attribute: id and join date as strings, four integer point counts and an app flag.
 */
using Newtonsoft.Json;

sealed class LoyaltyStatus
{
    [JsonProperty("id")]
    public string MemberId { get; set; }

    [JsonProperty("memberSince")]
    public string MemberSince { get; set; }

    [JsonProperty("pointsWeb")]
    public int WebPoints { get; set; }

    [JsonProperty("pointsPos")]
    public int PosPoints { get; set; }

    [JsonProperty("pointsWebReward")]
    public int WebRewardPoints { get; set; }

    [JsonProperty("pointsPosReward")]
    public int PosRewardPoints { get; set; }

    [JsonProperty("hasLoyaltyApp")]
    public bool HasLoyaltyApp { get; set; }
}
