/*
 * Turns a search term into results for issued invoices. Search caps the query at max rows, loads
 * issued invoices, filters them on number and cancel reason, and sorts them by number descending.
 * Each invoice becomes a SearchResult whose title shows its number and date, whose action prints
 * it, and whose description is built by a delegate.
 */
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Search;
using System;
using System.Linq;

internal sealed class InvoiceSearchProvider : SearchProviderBase
{
    #region SearchProviderBase Members

    public override SearchResult[] Search(string text, int max)
    {
        // A term the base class rejects yields an empty array before any query is made.
        if (!CanDoSearchForTerm(text)) return [];

        var query = ReportProvider.CreateDataQuery();
        // The caller's max becomes the row limit of the data query.
        query.RowsLimit = max;

        var results = Invoice.GetAllIssued(query);

        // Only the Number and Reason properties are matched against the search text.
        results.FilterProperties.Add([nameof (Invoice.Number), nameof (Invoice.Reason)]);
        results.SetFilter(text);

        results.Sort(nameof (Invoice.Number), SortDirection.Descending);

        return results
            //Build the results.
            .Select(o => new SearchResult(
                Translator.GetString("Invoice") + " > " + o.NumberString + " > " +
                BusinessDomain.GetFormattedDate(o.Date))
                //Set the action.
                .SetAction(Translator.GetString("Print"), () => EntityPrinter.PrintOperations(
                    OperationType.Invoice, [
                                               o.Number
                                           ]))
                //Set the description.
                .SetDescription(
                    () =>
                    {
                        // Operation details are loaded inside the delegate, so this work happens
                        // only when the description is requested and not for every hit.
                        o.GetAllOperations();

                        var operation = o.GetOperation();

                        // Labels and values alternate in this array, and a partner missing from
                        // the cache gives a null name.
                        return [
                                   Translator.GetString("Amount With VAT:"),
                                   Currency.ToString(operation.TotalPlusVATInBaseCurrency, o.TotalsPriceType),
                                   Translator.GetString("Invoice Number:"), o.NumberString,
                                   Translator.GetString("Date:"), BusinessDomain.GetFormattedDate(o.Date),
                                   Translator.GetString("Partner:"), Partner.Cache.GetById(operation.PartnerId)?.Name,
                                   Translator.GetString("Location:"), o.Location,
                                   Translator.GetString("Comment:"), o.Description, Translator.GetString("Cancel Reason:"),
                                   o.Reason
                               ];
                    })
        ).ToArray();
    }

    #endregion
}
