/*
 * Global search over sales orders. Terms the base class rejects give no results. Otherwise all
 * sales orders are filtered by formatted number and partner name, sorted with the highest number
 * first, and up to limit of them become results. Each result opens its order in the editor and
 * builds its description only when asked.
 */
using System;
using System.Linq;
using Gtk;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Search;
using Warehouse.Business.Entities;

sealed class SalesOrderSearchProvider : SearchProviderBase
{
    public override SearchResult[] Search(string term, int limit)
    {
        if (!CanDoSearchForTerm(term)) {
            return Array.Empty<SearchResult>();
        }

        DataQuery query = ReportProvider.CreateDataQuery();
        IManageableListModel<SalesOrder> source = SalesOrder.GetAll(query);
        source.FilterProperties.Add(new[] { "FormattedOperationNumber", "PartnerName" });
        source.SetFilter(term);
        source.Sort("FormattedOperationNumber", SortDirection.Descending);

        return source.Take(limit).Select(o =>
        {
            // Title example: the translated "Order", the formatted number and the formatted date,
            // separated by spaces.
            return new SearchResult(Translator.GetString("Order") + " " + o.FormattedOperationNumber + " " +
                BusinessDomain.GetFormattedDate(o.Date))
                .SetAction(Translator.GetString("Open"), delegate
                {
                    EntityEditor.EditOperation(OperationType.SalesOrder, o.Id);
                })
                .SetDescription(delegate ()
                {
                    // Details are loaded only when a description is requested, before the total is
                    // read.
                    o.LoadDetails();
                    // Alternating label and value pairs; a partner or user name is null when the
                    // cache lookup finds nothing.
                    return new[] {
                        Translator.GetString("Total amount"),
                        Currency.ToString(o.TotalPlusVATInBaseCurrency, o.TotalsPriceType),
                        Translator.GetString("Number"),
                        o.FormattedOperationNumber,
                        Translator.GetString("Date"),
                        BusinessDomain.GetFormattedDate(o.Date),
                        Translator.GetString("Partner"),
                        Partner.Cache.GetById(o.PartnerId)?.Name,
                        Translator.GetString("User"),
                        User.Cache.GetById(o.UserId)?.Name
                    };
                });
        }).ToArray();
    }
}
