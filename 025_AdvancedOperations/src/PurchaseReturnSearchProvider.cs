/*
 * Offers purchase returns to the global search. Returns are filtered on formatted number and
 * partner name, sorted by number from newest down, and capped at the limit. Each result has a
 * tab-separated title, an Edit action, and a description that is built only when requested.
 */
using System;
using System.Linq;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Search;

internal sealed class PurchaseReturnSearchProvider : SearchProviderBase
{
    public override SearchResult[] Search(string term, int limit)
    {
        // Terms the base provider rejects return no results without querying.
        if (!CanDoSearchForTerm(term))
            return Array.Empty<SearchResult>();

        var query = ReportProvider.CreateDataQuery();
        var list = PurchaseReturn.GetAll(query);
        list.FilterProperties.Add("FormattedOperationNumber", "PartnerName");
        list.SetFilter(term);
        list.Sort("FormattedOperationNumber", SortDirection.Descending);
        return list.Take(limit).Select(o => new SearchResult(Translator.GetString("Purchase return") + "\t" + o.FormattedOperationNumber + "\t" + BusinessDomain.GetFormattedDate(o.Date))
            .SetAction(Translator.GetString("Edit"), () => EntityEditor.EditOperation(OperationType.PurchaseReturn, o.Id))
            .SetDescription(() => {
                // Operation details are loaded only when the description is requested, not during
                // the search itself.
                o.LoadDetails(false);
                // The description alternates label and value; an uncached partner or user gives a
                // null value.
                return new[]
                {
                    Translator.GetString("Total"), Currency.ToString(o.TotalPlusVATInBaseCurrency, o.TotalsPriceType),
                    Translator.GetString("Number"), o.FormattedOperationNumber,
                    Translator.GetString("Date"), BusinessDomain.GetFormattedDate(o.Date),
                    Translator.GetString("Partner"), Partner.Cache.GetById(o.PartnerId)?.Name,
                    Translator.GetString("User"), User.Cache.GetById(o.UserId)?.Name
                };
            })).ToArray();
    }
}
