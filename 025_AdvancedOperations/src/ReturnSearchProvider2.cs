/*
 * Supplies search results for return operations. The term is checked first. A data query capped at
 * max rows then loads all returns, which are filtered on the properties named
 * FormattedOperationNumber and Name and sorted by operation number descending. Each hit gets a
 * title with its number and date, an Edit action that opens the return in the editor, and a
 * description delegate.
 */
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Search;
using System;
using System.Linq;

internal sealed class ReturnSearchProvider2 : SearchProviderBase
{
    #region SearchProviderBase Members

    public override SearchResult[] Search(string text, int max)
    {
        // A term the base class rejects yields an empty array before any query is made.
        if (!CanDoSearchForTerm(text)) return [];

        var query = ReportProvider.CreateDataQuery();
        query.RowsLimit = max;

        var results = Warehouse.AdvancedOperations.Business.Operations.Return.GetAll(query);

        results.FilterProperties.Add([nameof (Operation.FormattedOperationNumber), nameof (Partner.Name)]);
        results.SetFilter(text);

        results.Sort(nameof (Operation.FormattedOperationNumber), SortDirection.Descending);

        return results
            //Build the results.
            .Select(o => new SearchResult(
                Translator.GetString("Return") + " > " + o.FormattedOperationNumber + " > " +
                BusinessDomain.GetFormattedDate(o.Date))
                //Set the action.
                .SetAction(Translator.GetString("Edit"), () => EntityEditor.EditOperation(OperationType.Return, o.Id))
                //Set the description.
                .SetDescription(() =>
                {
                    // Details load only when the description delegate runs, so the search itself
                    // does not load them for every hit.
                    o.LoadDetails();

                    // Labels and values alternate in this array, and a partner or user name is
                    // null when it is missing from its cache.
                    return [
                               Translator.GetString("Amount With VAT:"),
                               Currency.ToString(o.TotalPlusVATInBaseCurrency, o.TotalsPriceType),
                               Translator.GetString("Operation Number:"), o.FormattedOperationNumber,
                               Translator.GetString("Date:"), BusinessDomain.GetFormattedDate(o.Date),
                               Translator.GetString("Partner:"), Partner.Cache.GetById(o.PartnerId)?.Name,
                               Translator.GetString("User:"), User.Cache.GetById(o.UserId)?.Name];
                })
        ).ToArray();
    }

    #endregion
}
