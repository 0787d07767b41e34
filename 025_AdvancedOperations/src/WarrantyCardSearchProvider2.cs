/*
 * Search provider that turns a term into warranty card results. It loads all warranty cards,
 * filters them by formatted number and partner name, sorts them by number in descending order and
 * keeps the first limitResultsTo. Each result opens the card in the operation editor. Its
 * description is built lazily, and card details are loaded only when the description is requested.
 */
using System;
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Reporting;
using Warehouse.Presentation.Search;
using Warehouse.AdvancedOperations.Business.Operations;

sealed class WarrantyCardSearchProvider2 : SearchProviderBase
{
	public override SearchResult[] Search(string term, int limitResultsTo)
	{
		// Terms rejected by the base check return an empty array without any query.
		if(!CanDoSearchForTerm(term))
			return Array.Empty<SearchResult>();

		DataQuery query = ReportProvider.CreateDataQuery(Array.Empty<DataFilter>());
		var partnerReceipts = WarrantyCard.GetAll(query);
		partnerReceipts.FilterProperties.Add("FormattedOperationNumber", "PartnerName");
		partnerReceipts.SetFilter(term);
		partnerReceipts.Sort("FormattedOperationNumber", SortDirection.Descending);

		return partnerReceipts.Take(limitResultsTo).Select(o => new SearchResult(
			Translator.GetString("Warranty Card") + " " + o.FormattedOperationNumber + " " + BusinessDomain.GetFormattedDate(o.Date))
			.SetAction(Translator.GetString("Edit"), delegate {
				EntityEditor.EditOperation(OperationType.WarrantyCard, o.Id);
			})
			.SetDescription(delegate {
				// Details are loaded only when the description delegate runs, not for every result
				// of the search.
				o.LoadDetails();
				return new string[] {
					Translator.GetString("Number:"),
					o.FormattedOperationNumber,
					Translator.GetString("Date:"),
					BusinessDomain.GetFormattedDate(o.Date),
					Translator.GetString("Partner:"),
					Partner.Cache.GetById(o.PartnerId)?.Name,
					Translator.GetString("User:"),
					User.Cache.GetById(o.UserId)?.Name
				};
			})
		).ToArray();
	}
}
