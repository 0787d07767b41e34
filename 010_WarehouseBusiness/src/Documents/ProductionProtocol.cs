using System.Collections.Generic;
using System.Linq;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data.DataBinding;

namespace Warehouse.Business.Documents
{
	/// <summary>
	/// The protocol of a production: the materials it took (the protocol's lines) and the products
	/// it gave, at their purchase prices, its total the cost of the materials.
	/// </summary>
	public class ProductionProtocol : Protocol
	{
		public ProductionProtocol ()
		{
		}

		public ProductionProtocol (ComplexProduction production)
		{
			Fill (production, production.DetailsMat, production.DetailsProd);
		}

		[FormMemberMapping ("protocolProducts")]
		public BindList<ProtocolDetail> ProductDetails { get; } = new BindList<ProtocolDetail> ();

		protected void Fill (Operation operation, IEnumerable<OperationDetail> materials, IEnumerable<OperationDetail> products)
		{
			FillGeneralProperties (operation);
			FillCompany ();
			Location = Entities.Location.Cache.GetById (operation.LocationId)?.Name;
			LoadProtocolDetails (materials.Select (d => new ProtocolDetail (d, true, 1, null, operation.LocationId)), ProtocolDetails);
			LoadProtocolDetails (products.Select (d => new ProtocolDetail (d, true, 1, null, operation.LocationId)), ProductDetails);
			Total = TotalPlusVat = ProtocolDetails.Sum (d => d.Total);
		}

		public override string Name => Translator.GetString ("Production Protocol");

		public override string FormName => "ProductionProtocol";

		public override PriceType TotalsPriceType => PriceType.PurchaseTotal;
	}
}
