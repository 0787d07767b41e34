/*
 * Global search provider for offers. For a term it accepts, it queries at most maxCount offers and
 * filters them by two properties matching the term. It then sorts them in descending order on the
 * first property and maps each to a search result. Each result carries a print action and a
 * description that is built only when it is requested.
 */
using System;
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Presentation.Search;
internal sealed class OfferSearchProvider : SearchProviderBase
{
    public override SearchResult[] Search(string term, int maxCount)
    {
        // Terms the base rejects return an empty array without creating a query.
        if (!CanDoSearchForTerm(term))
            return Array.Empty<SearchResult>();
		
        var searchDataQuery = ReportProvider.CreateDataQuery();
        searchDataQuery.RowsLimit = maxCount;
        var entities = Warehouse.AdvancedOperations.Business.Operations.Offer.GetAll(searchDataQuery);
        entities.FilterProperties.Add(StringResolver.ResolveString(-1290937529));
        entities.FilterProperties.Add(StringResolver.ResolveString(-1290956436));
        entities.SetFilter(term);
		// Sorting uses the same property that was added first to the filter list.
		entities.Sort(StringResolver.ResolveString(-1290937529), SortDirection.Descending);
        return entities.Select(o =>
		{
            // The title joins a translated label, the formatted operation number and the formatted
            // date, using the same resolved separator between each pair.
            return new Warehouse.Presentation.Search.SearchResult(Translator.GetString(StringResolver.ResolveString(-1291008251)) + StringResolver.ResolveString(-1290944155) + o.FormattedOperationNumber + StringResolver.ResolveString(-1290944155) + BusinessDomain.GetFormattedDate(o.Date)).SetAction(Translator.GetString(StringResolver.ResolveString(-1290969582)), () =>
				{
					// Printing sends just this offer's id as a one-element array.
					Warehouse.Presentation.EntityPrinter.PrintOperations(OperationType.Offer, new long[] { o.Id });
				}).SetDescription(() =>
					{
						// Details are loaded inside the delegate, so that work happens only when a
						// description is asked for, and again on each request.
						o.LoadDetails();
						// The array alternates translated labels and values. A partner or user id
						// missing from its cache gives a null value, not an exception.
						return new[]
							{
								Translator.GetString(StringResolver.ResolveString(-1290997499)), Currency.ToString(o.TotalPlusVATInBaseCurrency, o.TotalsPriceType),
								Translator.GetString(StringResolver.ResolveString(-1290997479)), o.FormattedOperationNumber,
								Translator.GetString(StringResolver.ResolveString(-1290933161)), BusinessDomain.GetFormattedDate(o.Date),
								Translator.GetString(StringResolver.ResolveString(-1290956418)), Partner.Cache.GetById(o.PartnerId)?.Name,
								Translator.GetString(StringResolver.ResolveString(-1290992398)), User.Cache.GetById(o.UserId)?.Name
							};
					});
		}).ToArray();
    }
}
