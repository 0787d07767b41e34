/*
 * JSON payload with an array of terminals plus an optional "ex" error string.
 */
using Newtonsoft.Json;

namespace Warehouse.Sync.Common.Fina.Models
{
	public class FinaTerminalsResponse
	{
		[JsonProperty("terminals")]
		public FinaTerminal[] Terminals { get; set; }
		[JsonProperty("ex")]
		public string Error { get; set; }
	}
}
