/*
 * Finds waste operations by document number for the search box. Text rejected by
 * CanDoSearchForIdTerm returns an empty array. Otherwise the wastes from the report query are
 * filtered on FormattedOperationNumber, sorted with the highest number first and cut to the limit.
 * Each result shows the number and date, opens the waste for editing, and builds its description
 * only when asked.
 */
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Search;
using System;
using System.Linq;
using Warehouse.Business.Entities;

internal sealed class WasteSearchProvider2 : SearchProviderBase
{
  /// <summary>
  /// Constructor
  /// </summary>
  public WasteSearchProvider2()
  {
  }

  /// <summary>
  /// Search operation for given text and limit only first rows
  /// </summary>
  /// <param name="text">Text to search</param>
  /// <param name="limit">First rows only</param>
  public override SearchResult[] Search(string text, int limit)
  {
    if (!CanDoSearchForIdTerm(text))
      return Array.Empty<SearchResult>();

    var query = ReportProvider.CreateDataQuery();
    var wastes = Waste.GetAll(query);
    wastes.FilterProperties.Add("FormattedOperationNumber");
    wastes.SetFilter(text);
    wastes.Sort("FormattedOperationNumber", SortDirection.Descending);

    // The description is a flat array of alternating labels and values. Location and user names
    // come from caches and are null when the id is not found there.
    return wastes.Take(limit).Select(o => new SearchResult(Translator.GetString("Waste") + " " + o.FormattedOperationNumber + " " + BusinessDomain.GetFormattedDate(o.Date))
      .SetAction(Translator.GetString("Open"), () => EntityEditor.EditOperation(OperationType.Waste, o.Id))
      .SetDescription(() =>
      {
        // Details load inside the callback, so only results whose description is requested pay for
        // it.
        o.LoadDetails();
        return new[]
        {
          Translator.GetString ("Value: "), Currency.ToString(o.TotalPlusVATInBaseCurrency, o.TotalsPriceType),
          Translator.GetString ("Document: "), o.FormattedOperationNumber,
          Translator.GetString ("Date: "), BusinessDomain.GetFormattedDate(o.Date),
          Translator.GetString ("Location"), Location.Cache.GetById(o.LocationId)?.Name,
          Translator.GetString ("User: "), User.Cache.GetById(o.UserId)?.Name
          };
      })).ToArray();
  }
}
