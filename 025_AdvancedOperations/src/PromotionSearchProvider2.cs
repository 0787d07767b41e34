/*
 * Feeds promotions to the search. It lists promotions, filters them by the search terms on their
 * formatted operation number and sorts the matches highest first. Each match becomes a result with
 * an Open action and a description built on demand.
 */
using System;
using System.Linq;
using Warehouse.AdvancedOperations;
using Warehouse.AdvancedOperations.Business;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Search;

sealed class PromotionSearchProvider2 : SearchProviderBase
{
	public override SearchResult[] Search(string terms, int maxCount)
	{
	    // Terms that the base class rejects for an id search return an empty array before any
	    // query is made.
	    if (!CanDoSearchForIdTerm(terms))
            return Array.Empty<SearchResult>();

	    int? users = maxCount;
        IManageableListModel<Promotion> promotions = Promotion.GetAll(null, null, users);
        // FormattedOperationNumber is added to the filtered properties before SetFilter, so the
        // terms are matched against it.
        promotions.FilterProperties.Add("FormattedOperationNumber");
        promotions.SetFilter(terms);
        promotions.Sort("FormattedOperationNumber", SortDirection.Descending);
        return promotions.Select(o =>
        {
            SearchResult searchResult =
                new SearchResult(
                    $"{Translator.GetString("Promotion")} {o.FormattedOperationNumber} {BusinessDomain.GetFormattedDate(o.Date)}");
            searchResult.SetAction(
                Translator.GetString("Open"),
                new Action(delegate
                {
                    // The action captures this promotion's Id and opens it in the promotion editor
                    // when chosen.
                    EntityEditor.EditOperation(OperationType.Promotion, o.Id);
                }));

            // The description runs only when requested and loads the promotion's details first.
            // Missing start or end dates show N/A, and the creator's name is null when the user is
            // not in the cache.
            searchResult.SetDescription(() =>
            {
                o.LoadDetails(true);

                return
                [
                    Translator.GetString("Code:"),
                    o.FormattedOperationNumber,
                    Translator.GetString("Start date:"),
                    o.Start != null ? BusinessDomain.GetFormattedDate(o.Start.Value) : "N/A",
                    Translator.GetString("End date:"),
                    o.End != null ? BusinessDomain.GetFormattedDate(o.End.Value) : "N/A",
                    Translator.GetString("Price group:"),
                    Currency.GetPriceGroupName(o.PriceGroup),
                    Translator.GetString("Created in:"),
                    User.Cache.GetById(o.UserId)?.Name
                ];
            });

            return searchResult;
        }).ToArray();
	}
}
