/*
 * Holds the access_token value read from JSON, alongside the inherited API error fields.
 */
using Newtonsoft.Json;

internal sealed class AccessTokenModel : ApiErrorResponse
{
    #region Public Properties
    [JsonProperty(PropertyName = "access_token")]
    public string AccessToken { get; set; }
    #endregion Public Properties
}
