/*
 * Supplies global search results for purchase returns. A query capped at maxResults rows loads
 * them, a filter on operation number and partner name is applied, and they are sorted by operation
 * number in descending order. Each match becomes a result whose title combines the type, number
 * and date, with an "Open" action that calls EntityPrinter.PrintOperations. Its description is
 * built on demand.
 */
using System;
using System.Linq;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Search;

sealed class PurchaseReturnSearchProvider2 : SearchProviderBase
{
	public PurchaseReturnSearchProvider2()
	{
	}

	public override SearchResult[] Search(string searchTerm, int maxResults)
	{
		// Terms the base class rejects yield an empty array without touching the database.
		if (!CanDoSearchForTerm(searchTerm))
		{
			return Array.Empty<SearchResult>();
		}

		// The row limit is set on the query, so at most maxResults purchase returns are loaded
		// before the text filter runs.
		var dataQuery = ReportProvider.CreateDataQuery();
		dataQuery.RowsLimit = maxResults;
		var foundPurchaseReturns = PurchaseReturn.GetAll(dataQuery);
		foundPurchaseReturns.FilterProperties.Add("FormattedOperationNumber");
		foundPurchaseReturns.FilterProperties.Add("PartnerName");
		foundPurchaseReturns.SetFilter(searchTerm);
		foundPurchaseReturns.Sort("FormattedOperationNumber", SortDirection.Descending);

		var results = foundPurchaseReturns
			.Select(purchaseReturn =>
				new SearchResult($"{Translator.GetString("Purchase return")} {purchaseReturn.FormattedOperationNumber} {BusinessDomain.GetFormattedDate(purchaseReturn.Date)}")
					.SetAction(Translator.GetString("Open"), () => EntityPrinter.PrintOperations(OperationType.PurchaseReturn, purchaseReturn.Id))
					.SetDescription(() =>
					{
						// Details are loaded only when the description is requested, not for every
						// result up front. The array alternates a label and its value; a partner
						// or user missing from the cache gives a null value.
						purchaseReturn.LoadDetails(false);
						return new[]
						{
							Translator.GetString("Totals"),  Currency.ToString(purchaseReturn.TotalPlusVATInBaseCurrency, purchaseReturn.TotalsPriceType),
							Translator.GetString("Number"),  purchaseReturn.FormattedOperationNumber,
							Translator.GetString("Date"),    BusinessDomain.GetFormattedDate(purchaseReturn.Date),
							Translator.GetString("Partner"), Partner.Cache.GetById(purchaseReturn.PartnerId)?.Name,
							Translator.GetString("User"),    User.Cache.GetById(purchaseReturn.UserId)?.Name
						};
					}))
			.ToArray();

		return results;
	}
}
