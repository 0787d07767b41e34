/*
 * JSON shape of one terminal: a numeric id and a name.
 */
using Newtonsoft.Json;

namespace Warehouse.Sync.Common.Fina.Models
{
	public class FinaTerminal
	{
		[JsonProperty("id")]
		public int Id { get; set; }

		[JsonProperty("name")]
		public string Name { get; set; }
	}
}
