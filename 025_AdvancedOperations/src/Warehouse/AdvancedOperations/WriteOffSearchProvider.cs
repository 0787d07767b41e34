/*
 * Offers write-offs as global search results when the search term passes CanDoSearchForIdTerm.
 * Matching write-offs are filtered on their number, sorted by number from highest to lowest and
 * capped at the requested count. Each result carries a three-line title, an Open action that
 * starts the operation editor, and a description. The description loads details only when it is
 * requested.
 */
using System;
using System.Linq;

using static Warehouse.AdvancedOperations.Business.Configuration;
using Warehouse.AdvancedOperations.Business.Documents;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Preview;
using Warehouse.Presentation.Reporting;
using Warehouse.Presentation.Search;

using Operation = Warehouse.AdvancedOperations.Business.Operations.WriteOff;

namespace Warehouse.AdvancedOperations
{
	sealed class WriteOffSearchProvider : SearchProviderBase
	{
        public override SearchResult[] Search(string o, int @as)
        {
            if (!CanDoSearchForIdTerm(o))
            {
                return Array.Empty<SearchResult>();
            }

            DataQuery @do = ReportProvider.CreateDataQuery();
            // The second parameter caps how many write-offs are fetched.
            @do.RowsLimit = @as;

            IManageableListModel<Operation> by = Operation.GetAll(@do);
            by.FilterProperties.Add("Number");
            by.SetFilter(o);
            by.Sort("Number", SortDirection.Descending);

            return by.Select(A =>
            {
                // The title is three lines: the label, the formatted number and the date.
                return new SearchResult(Translator.GetString("Write off") + '\n' + A.FormattedOperationNumber + '\n' +
                    BusinessDomain.GetFormattedDate(A.Date)).SetAction(Translator.GetString("Open"),
                    () =>EntityEditor.EditOperation(OperationType.WriteOff, A.Id)).SetDescription(() =>
                {
                    // Details are loaded only when a description is asked for, so listing results
                    // stays cheap.
                    A.LoadDetails();

                    // Returns five label/value pairs. Location or officer is null when its id is
                    // not found in the cache.
                    return new string[] {Translator.GetString("Amount"),
                        Currency.ToString(A.TotalPlusVATInBaseCurrency, A.TotalsPriceType), Translator.GetString("Doc. number"), A.FormattedOperationNumber,
                        Translator.GetString("Date"), BusinessDomain.GetFormattedDate(A.Date),
                        Translator.GetString("Location"), Location.Cache.GetById(A.LocationId)?.Name,
                        Translator.GetString("Officer"), User.Cache.GetById(A.UserId)?.Name};
                });
            }).ToArray();
        }
    }
}
