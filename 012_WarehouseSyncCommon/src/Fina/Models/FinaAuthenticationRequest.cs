/*
 * JSON body holding credentials under the keys "login" and "password".
 */
using Newtonsoft.Json;

namespace Warehouse.Sync.Common.Fina.Models
{
	public class FinaAuthenticationRequest
	{
		public FinaAuthenticationRequest()
		{
		}
		
		[JsonProperty("login")]
		public string Login { get; set; }
		
		[JsonProperty("password")]
		public string Password { get; set; }
	}
}
