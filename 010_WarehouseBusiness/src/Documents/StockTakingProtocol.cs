using System.Linq;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;

namespace Warehouse.Business.Documents
{
	/// <summary>
	/// The protocol of a stock taking: its lines, the differences the count made, at the prices
	/// stock taking is valued at (the configuration's StockTakingPrice), its total their sum.
	/// </summary>
	public class StockTakingProtocol : Protocol
	{
		public StockTakingProtocol ()
		{
		}

		public StockTakingProtocol (StockTakingOperation stockTaking)
		{
			FillGeneralProperties (stockTaking);
			FillCompany ();
			Location = Entities.Location.Cache.GetById (stockTaking.LocationId)?.Name;
			bool usePriceIn = TotalsPriceType == PriceType.PurchaseTotal;
			LoadProtocolDetails (stockTaking.Details.Select (d => new ProtocolDetail (d, usePriceIn, 1, null, stockTaking.LocationId)), ProtocolDetails);
			Total = TotalPlusVat = ProtocolDetails.Sum (d => d.Total);
		}

		public override string Name => Translator.GetString ("Stock-taking Protocol");

		public override string FormName => "StockTakingProtocol";

		public override PriceType TotalsPriceType => BusinessDomain.AppConfiguration.StockTakingPrice == PriceType.PurchasePrice ? PriceType.PurchaseTotal : PriceType.SaleTotal;
	}
}
