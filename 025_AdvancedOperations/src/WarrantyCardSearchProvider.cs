/*
 * Finds warranty cards matching the term and returns them highest Id first, capped at limit
 * results. Each result's action prints the card through EntityPrinter, and its description loads
 * the card's details only when it is built.
 */
using System;
using System.Linq;
using static Warehouse.AdvancedOperations.Business.Configuration;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Presentation;
using JetBrains.Annotations;
using Warehouse.Presentation.Search;

internal sealed class WarrantyCardSearchProvider : SearchProviderBase
{
    #region IFastSearchProvider Members

    public override SearchResult[] Search([NotNull] string term, int limit)
    {
        if (!CanDoSearchForTerm(term))
        {
            return Array.Empty<SearchResult>();
        }

        var query = ReportProvider.CreateDataQuery();
        var warrantyCards = WarrantyCard.GetAll(query);
        // FormattedOperationNumber is registered as a filter property under the Id key before
        // SetFilter runs, so it takes part in this filtering.
        warrantyCards.FilterProperties.Add("Id", nameof(WarrantyCard.FormattedOperationNumber));
        warrantyCards.SetFilter(term);
        // Sorting by Id descending before Take(limit) keeps the highest Ids. For example, with
        // limit 5 and Ids 1 to 20, the results are 20 down to 16.
        warrantyCards.Sort("Id", SortDirection.Descending);

        return (from o in warrantyCards.Take(limit)
            select new SearchResult($"{Translator.GetString("Warranty card")} ‒ {o.FormattedOperationNumber} ‒ {BusinessDomain.GetFormattedDate(o.Date)}")
                .SetAction(Translator.GetString("EditEntity"), () => EntityPrinter.PrintOperations(OperationType.WarrantyCard, o.Id))
                .SetDescription(() =>
                {
                    // Details are loaded here, when the description is built, rather than for
                    // every card in the list. Partner and user names come from caches, and the
                    // null-conditional access yields null when an id is not cached.
                    o.LoadDetails(false);
                    return new[]
                    {
                        Translator.GetString("DocumentNumber"),
                        o.FormattedOperationNumber,
                        Translator.GetString("OperationDate"),
                        BusinessDomain.GetFormattedDate(o.Date),
                        Translator.GetString("Partner"),
                        Partner.Cache.GetById(o.PartnerId)?.Name,
                        Translator.GetString("Seller"),
                        User.Cache.GetById(o.UserId)?.Name
                    };
                })).ToArray();
    }

    #endregion
}
