/*
 * Supplies global-search results for offers. Terms that CanDoSearchForTerm rejects give an empty
 * array. Otherwise it loads up to maxResults offers, filters them by formatted number and partner
 * name, and sorts by number descending. Each result carries an Edit action that opens the offer
 * and a description that is built only when requested.
 */
using System.Linq;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Search;

internal sealed class OfferSearchProvider2 : SearchProviderBase
{
    public override SearchResult[] Search(string searchTerm, int maxResults)
    {
        if (!CanDoSearchForTerm(searchTerm))
        {
            return [];
        }

        DataQuery query = ReportProvider.CreateDataQuery();
        // The row limit is set on the query itself before the offers are fetched.
        query.RowsLimit = maxResults;
        LazyListModel<Offer> list = Offer.GetAll(query);
        list.FilterProperties.Add(
            nameof(Offer.FormattedOperationNumber),
            nameof(Offer.PartnerName));
        list.SetFilter(searchTerm);
        list.Sort(nameof(Offer.FormattedOperationNumber), SortDirection.Descending);

        return list
            .Select(
                o => new SearchResult($"{Translator.GetString("Offer")} - {o.FormattedOperationNumber} - {BusinessDomain.GetFormattedDate(o.Date)}")
                .SetAction(
                    Translator.GetString("Edit"),
                    () => EntityEditor.EditOperation(OperationType.Offer, o.Id))
                        .SetDescription(() =>
                        {
                            // Details are loaded here, only when a description is requested, not
                            // for every result returned.
                            o.LoadDetails(false);

                            // Labels and values alternate in pairs. A partner or user missing from
                            // its cache yields a null value.
                            return [
                                Translator.GetString("Amount"),
                                Currency.ToString(o.TotalPlusVATInBaseCurrency, o.TotalsPriceType),
                                Translator.GetString("Operation #"),
                                o.FormattedOperationNumber,
                                Translator.GetString("Date"),
                                BusinessDomain.GetFormattedDate(o.Date),
                                Translator.GetString("Business Partner"),
                                Partner.Cache.GetById(o.PartnerId)?.Name,
                                Translator.GetString("Handled By"),
                                User.Cache.GetById(o.UserId)?.Name
                            ];
                        }))
            .ToArray();
    }
}
