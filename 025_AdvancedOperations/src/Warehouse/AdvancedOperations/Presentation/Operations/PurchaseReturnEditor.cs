/*
 * Connects purchase-return editing and a purchase-order search to the host application through
 * Mono.Addins extension points and a search provider base class. The editor provider answers for
 * the PurchaseReturn operation type. It checks the ProcessPurchaseReturns right both when asked
 * whether an operation can be edited and when building the page. It builds a PurchaseReturnPage
 * for an id and yields null if access is denied or no such return exists. The search provider
 * filters all purchase orders by the term, sorts them and wraps up to limit of them as results
 * with an open action and a lazily built description.
 */
using Mono.Addins;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Presentation;
using Warehouse.Data;
using Warehouse.Presentation.Search;
using System;
using System.Linq;

namespace Warehouse.AdvancedOperations.Presentation.Operations
{
    [Extension ("/Warehouse/Presentation/OperationEditor")]
    sealed class PurchaseReturnEditorProvider : IOperationEditor
    {
        public PurchaseReturnEditorProvider ()
        {
        }

        public OperationType SupportedType => OperationType.PurchaseReturn;

        /// <summary>
        /// The id is not consulted; the answer depends only on the current user's right to process
        /// purchase returns.
        /// </summary>
        public bool CanEditOperation (long id)
        {
            return BusinessDomain.RestrictionTree.HasAccess (TaskIds.ProcessPurchaseReturns);
        }

        public WbpOperationBase GetEditorPage (object o)
        {
            if (!BusinessDomain.RestrictionTree.HasAccess (TaskIds.ProcessPurchaseReturns))
            {
                return null;
            }

            try
            {
                // The argument is unboxed as a long; an id with no matching return makes the page
                // constructor throw OperationNotFoundException, which is turned into a null page
                // below.
                return new PurchaseReturnPage((long) o);
            }
            catch (OperationNotFoundException)
            {
                return null;
            }
        }
    }

    sealed class PurchaseOrderSearchProvider : SearchProviderBase
    {
        public override SearchResult[] Search (string term, int limit)
        {
            if (! CanDoSearchForTerm (term))
            {
                return Array.Empty<SearchResult>();
            }

            DataQuery dq = ReportProvider.CreateDataQuery ();

            var operations = PurchaseOrder.GetAll(dq);

            // Limits the text matching done by SetFilter to the numbering and partner name.
            operations.FilterProperties.Add("OperationNumeration", "PartnerName");

            operations.SetFilter (term);
            // Sorting descending by numbering puts the highest-numbered orders first, so
            // Take(limit) keeps those.
            operations.Sort ("OperationNumeration", SortDirection.Desc);

            return operations.Take(limit).Select(o => new SearchResult(
                Translator.GetString("Purchase order") + " " + o.FormattedOperationNumber + " " + BusinessDomain.GetFormattedDate(o.Date))
                .SetAction(Translator.GetString("Open"), () =>
                {
                    EntityEditor.EditOperation(OperationType.PurchaseOrder, o.Id);
                })
                .SetDescription(() =>
                {
                    // The description is produced by a callback, so details are loaded only when
                    // it is requested rather than for every hit.
                    o.LoadDetails();

                    return new[]
                        {
                        Translator.GetString ("Total:"),
                            Currency.ToString (o.TotalPlusVATInBaseCurrency, o.TotalsPriceType),
                            Translator.GetString("No:"),
                            o.FormattedOperationNumber,
                            Translator.GetString("Date:"),
                            BusinessDomain.GetFormattedDate(o.Date),
                            Translator.GetString("Partner:"),
                            Partner.Cache.GetById (o.PartnerId)?.Name,
                            Translator.GetString ("Assigned to:"),
                            User.Cache.GetById (o.UserId)?.Name
                        };
                }))
                .ToArray();

        }
    }
}
