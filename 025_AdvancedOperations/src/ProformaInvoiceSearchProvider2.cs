/*
 * Searches proforma invoices for a phrase and maps each match to a search result whose action
 * prints that invoice. A phrase that fails CanDoSearchForTerm yields an empty array. The query
 * matches the phrase against two resolved properties and sorts ascending by the first. Each title
 * joins a translated label, the operation number and the date with a shared separator, and the
 * description is built on demand.
 */
using System;
using System.Linq;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Search;

internal sealed class ProformaInvoiceSearchProvider2 : SearchProviderBase
{
    public override SearchResult[] Search(string phrase, int maxResults)
    {
        if (!CanDoSearchForTerm(phrase))
        {
            return Array.Empty<SearchResult>();
        }

        var dataQuery = ReportProvider.CreateDataQuery(new DataFilter[] { });
        dataQuery.RowsLimit = maxResults;
        var query = ProformaInvoice.GetAll(dataQuery);
        query.FilterProperties.Add(StringResolver.ResolveString(-1290937529));
        // The phrase is matched against this property as well as the first, while sorting stays on
        // the first only.
        query.FilterProperties.Add(StringResolver.ResolveString(-1290956436));
        query.SetFilter(phrase);
        query.Sort(StringResolver.ResolveString(-1290937529), SortDirection.Along);

        return query.Select(CreateResult).ToArray();
    }

    private static SearchResult CreateResult(ProformaInvoice proformaInvoice)
    {
        string separator = StringResolver.ResolveString(-1290944155);
        // The action prints just this invoice by passing a one-element id array to
        // PrintOperations.
        return new SearchResult(Translator.GetString(StringResolver.ResolveString(-1291008194)) +
                separator + proformaInvoice.FormattedOperationNumber +
                separator + BusinessDomain.GetFormattedDate(proformaInvoice.Date))
            .SetAction(Translator.GetString(StringResolver.ResolveString(-1290969582)),
                () => EntityPrinter.PrintOperations(OperationType.ProformaInvoice, new long[] { proformaInvoice.Id }))
            .SetDescription(() =>
            {
                // Details load only when the description delegate runs, before the total and its
                // price type are read.
                proformaInvoice.LoadDetails(false, null);
                // Partner and user names come from caches, and ?. leaves a null entry when no
                // cached record has that id.
                return new[]
                {
                    Translator.GetString(StringResolver.ResolveString(-1290997499)),
                    Currency.ToString(proformaInvoice.TotalPlusVATInBaseCurrency, proformaInvoice.TotalsPriceType, null),
                    Translator.GetString(StringResolver.ResolveString(-1290997479)),
                    proformaInvoice.FormattedOperationNumber,
                    Translator.GetString(StringResolver.ResolveString(-1290933161)),
                    BusinessDomain.GetFormattedDate(proformaInvoice.Date),
                    Translator.GetString(StringResolver.ResolveString(-1290956418)),
                    Partner.Cache.GetById(proformaInvoice.PartnerId)?.Name,
                    Translator.GetString(StringResolver.ResolveString(-1290992398)),
                    User.Cache.GetById(proformaInvoice.UserId)?.Name
                };
            });
    }
}
