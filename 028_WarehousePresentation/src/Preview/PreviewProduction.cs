using Warehouse.Business.Operations;

namespace Warehouse.Presentation.Preview
{
	/// <summary>The preview of a production: its location, user and the materials it used.</summary>
	public class PreviewProduction : PreviewOperation<ComplexProduction, ComplexProductionDetail>
	{
		public PreviewProduction ()
		{
			PartnerVisible = false;
			Show (null);
		}

		public override void LoadOperation (object shown)
		{
			Show ((ComplexProduction) shown);
		}
	}
}
