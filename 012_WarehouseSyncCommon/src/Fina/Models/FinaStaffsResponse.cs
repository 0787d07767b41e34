/*
 * The staff list sits under "staffs", with any error text under "ex".
 */
using Newtonsoft.Json;

namespace Warehouse.Sync.Common.Fina.Models
{
	public class FinaStaffsResponse
	{
		public FinaStaffsResponse()
		{
		}
		
		[JsonProperty("staffs")]
		public FinaStaff[] Staffs { get; set; }
		
		[JsonProperty("ex")]
		public string Error { get; set; }
	}
}
