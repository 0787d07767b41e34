/*
 * Supplies global search results for CRM activities. It does so only when the activity feature is
 * enabled and the term passes the base check. It loads activities, filters them by the term on two
 * resolved property names, sorts them descending and turns up to max of them into results that
 * open the activity editor.
 */
using System;
using System.Linq;
using Warehouse.AdvancedOperations.Business.CRM;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Search;

sealed class CrmActivitySearchProvider2 : SearchProviderBase
{
    #region Поиск
    public override SearchResult[] Search(string item, int max)
    {
        // Returns no results while CRM activities are disabled, before any query is built.
        if (!CrmActivityTypeManager.EnableCrmActivities)
            return Array.Empty<SearchResult>();

        if (!CanDoSearchForTerm(item))
            return Array.Empty<SearchResult>();

        // All activities are fetched and filtered by the term, and the newest max matches are
        // given, so a match beyond the first max rows is found too.
        var filters = ReportProvider.CreateDataQuery();
        var entities = CrmActivity.GetAll(filters, CrmActivitySearchSources.None, null);
        // The first resolved name is used both as a filter field here and as the sort key two
        // lines below.
        entities.FilterProperties.Add(StringResolver.ResolveString(-1290937529), StringResolver.ResolveString(-1290956436));
        entities.SetFilter(item);
        entities.Sort(StringResolver.ResolveString(-1290937529), SortDirection.Descending);

        // The description is a lambda, so the partner and executor names come from the caches only
        // when a description is requested; an id missing from a cache gives a null name instead of
        // an exception.
        return entities.Take(max).Select(o => new SearchResult(Translator.GetString("Activity") + " " + o.FormattedOperationNumber + " " + BusinessDomain.GetFormattedDate(o.Date)).SetAction(Translator.GetString("Edit"), () => EntityEditor.EditOperation(OperationType.CrmActivity, o.Id)).SetDescription(() => new[]
        {
            Translator.GetString("Number"), o.FormattedOperationNumber,
            Translator.GetString("Date"), BusinessDomain.GetFormattedDate(o.Date),
            Translator.GetString("Partner"), Partner.Cache.GetById(o.PartnerId)?.Name,
            Translator.GetString("Executor"), User.Cache.GetById(o.UserId)?.Name
        })).ToArray();
    }
    #endregion
}
