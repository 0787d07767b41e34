/*
 * A staff member as a numeric id and name under lowercase JSON keys.
 */
using Newtonsoft.Json;

namespace Warehouse.Sync.Common.Fina.Models
{
	public class FinaStaff
	{
		public FinaStaff()
		{
		}
		
		[JsonProperty("id")]
		public int Id { get; set; }
		
		[JsonProperty("name")]
		public string Name { get; set; }
	}
}
