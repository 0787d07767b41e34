/*
 * Builds global search results for return operations. The query is capped at max rows before
 * loading, and the loaded returns are then filtered by the term and sorted descending. Each result
 * offers printing of that single return and a description that is built on demand.
 */
using System;
using System.Linq;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Search;

sealed class ReturnSearchProvider : SearchProviderBase
{
	#region Поиск
	public override SearchResult[] Search(string item, int max)
	{
		if (!CanDoSearchForTerm(item))
			return Array.Empty<SearchResult>();

		var filters = ReportProvider.CreateDataQuery();
		// The row limit is set on the query before loading, and the term filter is applied
		// afterwards to the returns that were loaded.
		filters.RowsLimit = max;
		var entities = Return.GetAll(filters);
		entities.FilterProperties.Add(StringResolver.ResolveString(-1290937529), StringResolver.ResolveString(-1290956436));
		entities.SetFilter(item);
		entities.Sort(StringResolver.ResolveString(-1290937529), SortDirection.Descending);

		return entities.Select(o => new SearchResult(Translator.GetString("Return") + " " + o.FormattedOperationNumber + " " + BusinessDomain.GetFormattedDate(o.Date)).SetAction(Translator.GetString("Print"), () => EntityPrinter.PrintOperations(OperationType.Return, new[] { o.Id })).SetDescription(() =>
		{
			// Details are loaded inside the description lambda, just before the VAT-inclusive
			// total is read, so only results whose description is requested pay for that load.
			o.LoadDetails();

			return new[]
			{
				Translator.GetString("Amount"), Currency.ToString(o.TotalPlusVATInBaseCurrency, o.TotalsPriceType),
				Translator.GetString("Number"), o.FormattedOperationNumber,
				Translator.GetString("Date"), BusinessDomain.GetFormattedDate(o.Date),
				Translator.GetString("Partner"), Partner.Cache.GetById(o.PartnerId)?.Name,
				Translator.GetString("Executor"), User.Cache.GetById(o.UserId)?.Name
			};
		})).ToArray();
	}
	#endregion
}
