/*
 * JSON model of an access token response, with the token, its expiry and the token type.
 */
using Newtonsoft.Json;

sealed class TokenResponse
{
	[JsonProperty("access_token")]
	public string AccessToken { get; set; }

	[JsonProperty("expires_in")]
	public string ExpiresIn { get; set; }

	[JsonProperty("token_type")]
	public string TokenType { get; set; }
}
