/*
 * Finds price change operations whose filtered property matches an id-like search term and turns
 * each into a search result that can print the operation and describe it. The title joins a
 * translated label, the formatted operation number and the date. Details load only when the
 * description is requested.
 */
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Search;

internal sealed class PriceChangeSearchProvider
    : SearchProviderBase
{
    public override SearchResult[] Search(string term, int limit)
    {
        // Terms rejected by CanDoSearchForIdTerm return no results without querying the data.
        if (!CanDoSearchForIdTerm(term))
        {
            return [];
        }

        DataQuery dataQuery = ReportProvider.CreateDataQuery();

        // The list is filtered and sorted on the same single property, in descending order, and
        // then cut to limit items.
        var operations = PriceChange.GetAll(dataQuery);
        operations.FilterProperties.Add(StringResolver.ResolveString(-1290937529));
        operations.SetFilter(term);
        operations.Sort(StringResolver.ResolveString(-1290937529), SortDirection.Descending);

        return operations.Take(limit).Select(
                o => new SearchResult(
                        $"{Translator.GetString(StringResolver.ResolveString(-1290997410))}{StringResolver.ResolveString(-1290944155)}{o.FormattedOperationNumber}{StringResolver.ResolveString(-1290944155)}{BusinessDomain.GetFormattedDate(o.Date)}")
                    .SetAction(
                        Translator.GetString(StringResolver.ResolveString(-1290969582)),
                        () => EntityPrinter.PrintOperations(
                            OperationType.PriceChange,
                            o.Id))
                    .SetDescription(
                        () =>
                        {
                            // Details are loaded inside the description delegate, so the cost
                            // falls only on results whose description is requested; the returned
                            // array alternates labels and values, and the user value is null when
                            // the cache lacks that user.
                            o.LoadDetails(false);

                            return new[]
                            {
                                Translator.GetString(StringResolver.ResolveString(-1290997479)),
                                o.FormattedOperationNumber,
                                Translator.GetString(StringResolver.ResolveString(-1290933161)),
                                BusinessDomain.GetFormattedDate(o.Date),
                                Translator.GetString(StringResolver.ResolveString(-1290994007)),
                                Currency.GetPriceGroupName(o.PriceGroup),
                                Translator.GetString(StringResolver.ResolveString(-1290992398)),
                                User.Cache.GetById(o.UserId)?.Name
                            };
                        }))
            .ToArray();
    }
}
