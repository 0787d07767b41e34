using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Mono.Addins;

using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.AdvancedOperations.HotelLink;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Business.Payments;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Preview;
using Warehouse.Presentation.Search;

internal sealed class CreditNoteSearchProvider : SearchProviderBase
{
	public override SearchResult[] Search(string term, int maxLimit)
	{
		if (!CanDoSearchForTerm(term))
		{
			return Array.Empty<SearchResult>();
		}

		// Rows are limited before the term filter is applied, so fewer than maxLimit matches can
		// come back when older credit notes match.
		var query = ReportProvider.CreateDataQuery(Array.Empty<DataFilter>());

		query.RowsLimit = maxLimit;

		var list = CreditNote.GetAll(query);
		list.FilterProperties.Add(Operation.NUMBER_COLUMN_NAME, Operation.RELATED_NUMBER_COLUMN_NAME);
		list.SetFilter(term);
		// Newest numbers come first.
		list.Sort(Operation.NUMBER_COLUMN_NAME, SortDirection.Descending);

		return list.Select(entry =>
		{
			// The entry is copied into a local so each action and description keeps its own credit
			// note.
			var entity = entry;
			return new SearchResult(Translator.GetString(31854) + " - " + entity.NumberString + " - " + BusinessDomain.GetFormattedDate(entity.Date))
				.SetAction(Translator.GetString(2), () =>
				{
					// The document is loaded again by id when chosen, so the dialog shows current
					// data rather than the listed row.
					using var document = new CreditNoteChooser2(Warehouse.AdvancedOperations.Business.Documents.CreditNoteDocument.GetById(entity.Id));
					document.Run();
				})
				.SetDescription(() => new[]
					{
						Translator.GetString(33473), Currency.ToString(entity.TotalPlusVATInBaseCurrency, entity.TotalsPriceType),
						Translator.GetString(31849), entity.NumberString,
						Translator.GetString(22080), BusinessDomain.GetFormattedDate(entity.Date),
						Translator.GetString(34563), Partner.Cache.GetById(entity.PartnerId)?.Name,
						Translator.GetString(18618), entity.Location
					});
		}).ToArray();
	}
}
