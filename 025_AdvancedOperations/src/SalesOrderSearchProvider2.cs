/*
 * Finds sales orders for the global search. Terms rejected by CanDoSearchForTerm yield an empty
 * array. Otherwise it loads orders, filters them by formatted number and partner name, sorts by
 * number descending and maps each to a SearchResult with a print action and a description built on
 * demand.
 */
using System;
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Presentation;
using Warehouse.Presentation.Search;

internal sealed class SalesOrderSearchProvider2 : SearchProviderBase
{
	public override SearchResult[] Search(string text, int maximumNumberOfResults)
	{
		if (!CanDoSearchForTerm(text))
			return Array.Empty<SearchResult>();

		DataQuery query = ReportProvider.CreateDataQuery();
		// The row limit is set on the query passed to GetAll, before SetFilter narrows the list by
		// the search text.
		query.RowsLimit = maximumNumberOfResults;
		IManageableListModel<SalesOrder> salesOrders = SalesOrder.GetAll(query);
		salesOrders.FilterProperties.Add(new[] { "FormattedOperationNumber", "PartnerName" });
		salesOrders.SetFilter(text);
		salesOrders.Sort("FormattedOperationNumber", SortDirection.Descending);

		return salesOrders.Select(delegate (SalesOrder so)
		{
			return new SearchResult(
				Translator.GetString("Sales Order") + " - " + so.FormattedOperationNumber + " - " + BusinessDomain.GetFormattedDate(so.Date))
				.SetAction(Translator.GetString("Print the Sales Order"), delegate { EntityPrinter.PrintOperations(OperationType.SalesOrder, [so.Id]); })
				.SetDescription(delegate
				{
					// The description runs only when the delegate is called, so order details are
					// loaded just for the results actually described. A partner or user missing
					// from its cache yields a null name.
					so.LoadDetails(false);
					return [Translator.GetString("Total:"), Currency.ToString(so.TotalPlusVATInBaseCurrency, so.TotalsPriceType), Translator.GetString("Number:"), so.FormattedOperationNumber, Translator.GetString("Date:"), BusinessDomain.GetFormattedDate(so.Date), Translator.GetString("Partner:"), Partner.Cache.GetById(so.PartnerId)?.Name, Translator.GetString("User:"), User.Cache.GetById(so.UserId)?.Name];
				});
		}).ToArray();
	}
}
