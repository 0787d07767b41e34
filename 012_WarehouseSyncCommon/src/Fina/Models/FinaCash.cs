/*
 * An id and name pair with no JsonProperty attributes, so Newtonsoft uses the property names as
 * keys.
 */
namespace Warehouse.Sync.Common.Fina.Models
{
	public class FinaCash
	{
		public FinaCash()
		{
		}

		public int Id { get; set; }

		public string Name { get; set; }
	}
}
