/*
 * Read-only login values for a gateway, serialized by Newtonsoft.Json under their property names;
 * each getter returns a constant, so every instance serializes to the same values.
 */
using Newtonsoft.Json;

internal sealed class GatewayCredentials
{
    [JsonProperty("Username")]
    public string Username
    {
        get{ return ""; }
    }
    
    [JsonProperty("Password")]
    public string Password
    {
        get{ return ""; }
    }
    
    [JsonProperty("Alias")]
    public string Alias
    {
        get{ return "master"; }
    }
    
    [JsonProperty("LicenseToken")]
    public string LicenseToken
    {
        get{ return "YOUR_LICENSE_TOKEN"; }
    }
}
