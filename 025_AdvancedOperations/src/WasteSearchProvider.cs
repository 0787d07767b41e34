/*
 * Supplies search results for waste operations. A term is matched against the formatted operation
 * number. Each result's label holds the number and date. Its print action prints that one
 * operation. Its description loads totals and names only when it is requested.
 */
using System;
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Presentation;
using Warehouse.Presentation.Search;

internal sealed class WasteSearchProvider : SearchProviderBase
{
	public override SearchResult[] Search(string term, int maxResults)
	{
		// Terms that CanDoSearchForIdTerm rejects return no results.
		if (!CanDoSearchForIdTerm(term))
		{
			return Array.Empty<SearchResult>();
		}

		var query = ReportProvider.CreateDataQuery();
		query.RowsLimit = maxResults;
		var found = Waste.GetAll(query);
		// Restricts matching to the formatted operation number and orders matches by it,
		// descending.
		found.FilterProperties.Add("FormattedOperationNumber");
		found.SetFilter(term);
		found.Sort("FormattedOperationNumber", Warehouse.Data.SortDirection.Descending);
		return found.Select(o => new SearchResult(Translator.GetString("Waste") + ", " + o.FormattedOperationNumber + ", " + BusinessDomain.GetFormattedDate(o.Date))
		.SetAction(Translator.GetString("_Print"), () =>
		{
			EntityPrinter.PrintOperations(Warehouse.Data.OperationType.Waste, new[] { o.Id });
		})
		.SetDescription(() =>
		{
			// Details are loaded only when the description is shown, since the total depends on
			// them.
			o.LoadDetails();

			// Alternating label and value pairs; a location or user missing from the cache gives a
			// null value.
			return new string[]
			{
				Translator.GetString("Total:"),
				Currency.ToString(o.TotalPlusVATInBaseCurrency, o.TotalsPriceType),
				Translator.GetString("№:"),
				o.FormattedOperationNumber,
				Translator.GetString("Date:"),
				BusinessDomain.GetFormattedDate(o.Date),
				Translator.GetString("Location:"),
				Location.Cache.GetById(o.LocationId)?.Name,
				Translator.GetString("User:"),
				User.Cache.GetById(o.UserId)?.Name
			};
		})).ToArray();
	}
}
