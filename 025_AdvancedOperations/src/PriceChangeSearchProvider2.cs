/*
 * Searches price change operations for a phrase and turns each match into a search result. Search
 * rejects phrases that fail CanDoSearchForIdTerm. It then builds a data query with no filters and
 * with maxResults as RowsLimit, matches PriceChange records on one resolved property and sorts
 * ascending by it. CreateResult maps each record to a result with a title, an edit action and a
 * description that is built only when requested.
 */
using System;
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Search;

internal sealed class PriceChangeSearchProvider2 : SearchProviderBase
{
    public override SearchResult[] Search(string phrase, int maxResults)
    {
        if (!CanDoSearchForIdTerm(phrase))
        {
            return Array.Empty<SearchResult>();
        }

        // The filter array is empty, so the only narrowing comes from the phrase filter set below.
        var dataQuery = ReportProvider.CreateDataQuery(new DataFilter[] { });
        dataQuery.RowsLimit = maxResults;
        var query = PriceChange.GetAll(dataQuery);
        // The same resolved name is both the filter property and the sort key, so matches are
        // ordered by the field the phrase is tested against.
        query.FilterProperties.Add(StringResolver.ResolveString(-1290937529));
        query.SetFilter(phrase);
        query.Sort(StringResolver.ResolveString(-1290937529), SortDirection.Along);

        return query.Select(CreateResult).ToArray();
    }

    private static SearchResult CreateResult(PriceChange priceChange)
    {
        string separator = StringResolver.ResolveString(-1290944155);
        return new SearchResult(Translator.GetString(StringResolver.ResolveString(-1290997410)) +
                separator + priceChange.FormattedOperationNumber +
                separator + BusinessDomain.GetFormattedDate(priceChange.Date))
            .SetAction(Translator.GetString(StringResolver.ResolveString(-1290944164)),
                () => EntityEditor.EditOperation(OperationType.PriceChange, priceChange.Id))
            .SetDescription(() =>
            {
                // This runs inside the description delegate, so details are loaded only when a
                // description is asked for, not for every hit.
                priceChange.LoadDetails(false, null);
                return new[]
                {
                    Translator.GetString(StringResolver.ResolveString(-1290997479)),
                    priceChange.FormattedOperationNumber,
                    Translator.GetString(StringResolver.ResolveString(-1290933161)),
                    BusinessDomain.GetFormattedDate(priceChange.Date),
                    Translator.GetString(StringResolver.ResolveString(-1290994007)),
                    Currency.GetPriceGroupName(priceChange.PriceGroup),
                    Translator.GetString(StringResolver.ResolveString(-1290992398)),
                    User.Cache.GetById(priceChange.UserId)?.Name
                };
            });
    }
}
