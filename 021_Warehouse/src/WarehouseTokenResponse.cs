/*
 * Token reply read from JSON. CreatedAt is stamped when the object is constructed, so expiry
 * counts from deserialization; with expires_in 3600, IsExpired turns true an hour later.
 */
using Newtonsoft.Json;
using System;

internal sealed class WarehouseTokenResponse
{
    [JsonProperty("access_token")]
    public string AccessToken { get; set; }

    [JsonProperty("token_type")]
    public string TokenType { get; set; }

    [JsonProperty("expires_in")]
    public int ExpiresIn { get; set; }

    public DateTime CreatedAt { get; } = DateTime.Now;

    public bool IsExpired
    {
        get { return CreatedAt.AddSeconds(ExpiresIn) < DateTime.Now; }
    }
}
