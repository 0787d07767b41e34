/*
 * Feeds the global search with promotions matched by formatted operation number. Search returns
 * nothing when the text fails the base class's id-term check. Otherwise it loads up to resultCount
 * promotions, filters them on the formatted number and sorts them by it in descending order. Each
 * result gets a title, a Print action and a description built on demand.
 */
using System;
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Search;

internal sealed class PromotionSearchProvider : SearchProviderBase
{
    public override SearchResult[] Search(string searchText, int resultCount)
    {
        if (!CanDoSearchForIdTerm(searchText))
            return Array.Empty<SearchResult>();

        var operations = Promotion.GetAll(null, null, resultCount);
        operations.FilterProperties.Add("formattedoperationnumber");
        operations.SetFilter(searchText);
        operations.Sort("formattedoperationnumber", SortDirection.Descending);

        // The title joins the translated word, a separator, the number, the same separator and the
        // operation date.
        return operations.Select(o => new SearchResult(Translator.GetString("Promotion") + StringResolver.ResolveString(-1290944155) +
                                                       o.FormattedOperationNumber + StringResolver.ResolveString(-1290944155) +
                                                       BusinessDomain.GetFormattedDate(o.Date))
                                      .SetAction(Translator.GetString("Print"),
                                                 () => { EntityPrinter.PrintOperations(OperationType.Promotion, o.Id); })
                                      .SetDescription(delegate()
                                                      {
                                                          o.LoadDetails(false);

                                                          return new[]
                                                                 {
                                                                     Translator.GetString("Number"),
                                                                     o.FormattedOperationNumber,
                                                                     Translator.GetString("Date"),
                                                                     o.Start.HasValue ? BusinessDomain.GetFormattedDate(o.Start.Value) : "-",
                                                                     Translator.GetString("End"),
                                                                     o.End.HasValue ? BusinessDomain.GetFormattedDate(o.End.Value) : "-",
                                                                     Translator.GetString("Price group"),
                                                                     Currency.GetPriceGroupName(o.PriceGroup),
                                                                     Translator.GetString("User"),
                                                                     User.Cache.GetById(o.UserId)?.Name
                                                                 };
                                                      })).ToArray();
    }
}
