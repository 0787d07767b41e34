/*
 * Finds purchase orders whose formatted number or note matches the search text and turns the
 * highest-numbered ones into search results. Each result offers a Print action for its order and a
 * description built only on request. Building it loads the order's details and lists the total,
 * number, date, partner and user as label-value pairs.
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

internal sealed class PurchaseOrderSearchProvider2 : SearchProviderBase
{
    public override SearchResult[] Search(string filter, int limitTo)
    {
        // Terms the base class rejects give no results and run no query.
        if (!CanDoSearchForTerm(filter)) return Array.Empty<SearchResult>();

        DataQuery query = ReportProvider.CreateDataQuery();
        var model = PurchaseOrder.GetAll(query);

        model.FilterProperties.Add("FormattedOperationNumber", "Note");
        model.SetFilter(filter);

        // Sorting descending by formatted number means Take keeps the highest numbers, up to
        // limitTo results.
        model.Sort("FormattedOperationNumber", SortDirection.Descending);

        return model.Take(limitTo).Select(o =>
        {
            return new SearchResult($"{Translator.GetString("Purchase order")} {o.FormattedOperationNumber} {BusinessDomain.GetFormattedDate(o.Date)}")
                .SetAction(Translator.GetString("Print"), () =>
                {
                    EntityPrinter.PrintOperations(OperationType.PurchaseOrder, new long[] { o.Id });
                })
                .SetDescription(() =>
                {
                    // Details load inside the description callback, so only orders whose
                    // description is requested pay for them.
                    o.LoadDetails();

                    return new[]
                    {
                        Translator.GetString("Total amount"), Currency.ToString(o.TotalPlusVATInBaseCurrency, o.TotalsPriceType),
                        Translator.GetString("Order number"), o.FormattedOperationNumber,
                        Translator.GetString("Order date"), BusinessDomain.GetFormattedDate(o.Date),
                        Translator.GetString("Client"), Partner.Cache.GetById(o.PartnerId)?.Name,
                        Translator.GetString("Employee"), User.Cache.GetById(o.UserId)?.Name
                    };
                });
        }).ToArray();
    }
}
