/*
 * Provides proforma invoice results for the application's search. A term the base class accepts
 * filters all proforma invoices by formatted number and partner. At most the limit is returned,
 * each with an Open action for that invoice and a description built on demand.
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

internal sealed class ProformaInvoiceSearchProvider : SearchProviderBase
{
	public override SearchResult[] Search(string term, int limit)
	{
		// Terms the base class rejects return an empty array without running any query.
		if (!CanDoSearchForTerm(term))
		{
			return Array.Empty<SearchResult>();
		}

		var query = ReportProvider.CreateDataQuery();
		var all = ProformaInvoice.GetAll(query);
		all.FilterProperties.Add(nameof(Operation.FormattedOperationNumber));
		all.FilterProperties.Add(nameof(Partner));
		all.SetFilter(term);
		// Sorting by formatted number descending puts the highest numbers first before the limit
		// is applied.
		all.Sort(nameof(Operation.FormattedOperationNumber), SortDirection.Descending);

		var results = all.Take(limit).Select(o => new SearchResult($"{Translator.GetString("Proforma Invoice")} / {o.FormattedOperationNumber} / {BusinessDomain.GetFormattedDate(o.Date)}")
			.SetAction(Translator.GetString("Open"), () => EntityEditor.EditOperation(OperationType.ProformaInvoice, o.Id))
			.SetDescription(() =>
			{
				// Details are loaded only when the description is requested. The description
				// alternates labels and values, and partner or user names are null when the cache
				// has no entry for them.
				o.LoadDetails();

				return new[]
				{
					Translator.GetString("Total"), Currency.ToString(o.TotalPlusVATInBaseCurrency, o.TotalsPriceType),
					Translator.GetString("Number"), o.FormattedOperationNumber,
					Translator.GetString("Date"), BusinessDomain.GetFormattedDate(o.Date),
					Translator.GetString("Partner"), Partner.Cache.GetById(o.PartnerId)?.Name,
					Translator.GetString("User"), User.Cache.GetById(o.UserId)?.Name
				};
			}));

		return results.ToArray();
	}
}
