/*
 * A cash list plus error text; unlike the other responses, the keys are the property names.
 */
namespace Warehouse.Sync.Common.Fina.Models
{
	public class FinaCashesResponse
	{
		public FinaCashesResponse()
		{
		}
		
		public FinaCash[] Cashes { get; set; }
		public string Error { get; set; }
	}
}
