using Gtk;
using Warehouse.Business;
using Warehouse.Business.Operations;
using Warehouse.Component.ListView;
using Warehouse.Business.Entities;
using Warehouse.Data;

namespace Warehouse.Presentation
{
	/// <summary>
	/// The production page: the materials used in the grid, and above it the products they make,
	/// which take the materials' cost when the production is saved.
	/// </summary>
	public class WbpProduction : WbpSale<ComplexProduction, ComplexProductionDetail>
	{
		readonly ListView grdProducts = new ListView { Name = "grdProducts", HeightRequest = 100 };

		public WbpProduction () : base (null)
		{
		}

		public override string PageTitle => GetOperationTitle (Translator.GetString ("Production"));

		protected override void InitializeForm (long? operationId)
		{
			grdProducts.ColumnController = new ColumnController {
				new Column (Translator.GetString ("Product"), "ItemName", 0.6, "ItemName"),
				new Column (Translator.GetString ("Qtty"), new CellTextNumber ("Quantity"), 0.2, "Quantity"),
				new Column (Translator.GetString ("Purchase price"), new CellTextCurrency ("PriceIn", PriceType.Purchase), 0.2, "PriceIn")
			};
			grdProducts.Show ();
			algTopAddonPanel.Add (grdProducts);
			algTopAddonPanel.Show ();
			PartnerVisible = false;
			ReInitializeForm (operationId);
		}

		protected override void ReInitializeForm (long? operationId)
		{
			base.ReInitializeForm (operationId);
			grdProducts.Model = operation.DetailsProd;
		}

		protected override ComplexProduction GetById (long operationId) => ComplexProduction.GetById (operationId);

		/// <summary>The products of another operation (its additional lines) are the products made.</summary>
		protected override void LoadOperationDetails (Operation source)
		{
			base.LoadOperationDetails (source);
			operation.DetailsProd.Clear ();
			foreach (OperationDetail detail in source.AdditionalDetailsBase) {
				var product = new ComplexProductionDetail ();
				product.PopulateFrom (detail, true);
				operation.DetailsProd.Add (product);
			}
		}

		protected override void PrepareOperationForSaving ()
		{
			base.PrepareOperationForSaving ();
			operation.RecalculatePrices ();
		}
	}
}
