/*
 * Holds operator login data for JSON exchange: a password, a numeric operator code written under
 * "cashier", and a PIN string.
 */
using Newtonsoft.Json;

sealed class OperatorCredentials
{
	private string password;
	private int operatorCode;
	private string operatorPassword;

	[JsonProperty("password")]
	public string Password { get => password; set => password = value; }
	[JsonProperty("cashier")]
	public int OperatorCode { get => operatorCode; set => operatorCode = value; }
	[JsonProperty("pin")]
	public string OperatorPassword { get => operatorPassword; set => operatorPassword = value; }
}
