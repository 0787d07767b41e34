/*
 * Turns a search term into partner results whose action opens a new sales order page for that
 * partner. Terms rejected by CanDoSearchForTerm yield an empty array. Otherwise, all partners
 * except the system partner are loaded and filtered by the term.
 */
using System;
using System.Linq;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Presentation;
using JetBrains.Annotations;
using Warehouse.Presentation.Search;

internal sealed class PartnerSearchProvider5 : SearchProviderBase
{
    #region IFastSearchProvider Members

    public override SearchResult[] Search([NotNull] string term, int limit)
    {
        if (!CanDoSearchForTerm(term))
        {
            return Array.Empty<SearchResult>();
        }

        var partners = Partner.GetAll(null, null, excludeSystemPartner: true);
        partners.SetFilter(term);

        // Every partner that passes the filter becomes a result. The description array is built by
        // a lambda and pairs each label with its value.
        return (from o in partners
            select new SearchResult($"{Translator.GetString("Partner")} ‒ {o.Name}")
                .SetAction(Translator.GetString("CreateSalesOrder"), () =>
                {
                    // The logged-in user is set as both the order user and the logged user, and
                    // one empty detail row is added. The partner's defaults are applied before the
                    // operation is loaded into a new page, which is then added to the main form.
                    var operation = new SalesOrder
                    {
                        PartnerId = o.Id,
                        UserId = BusinessDomain.LoggedInUser.Id,
                        LoggedUserId = BusinessDomain.LoggedInUser.Id
                    };

                    operation.AddNewDetail();

                    var newPage = new SalesOrderPage();

                    newPage.LoadOperation(GetOperationWithDefaultsForPartner(operation, o));
                    PresentationDomain.MainForm.AddNewPage(newPage, true);
                })
                .SetDescription(() => new[]
                {
                    Translator.GetString("PartnerCode"),
                    o.Code,
                    Translator.GetString("PartnerName"),
                    o.Name,
                    BusinessDomain.WorkflowManager.CompanyIdName,
                    o.Bulstat,
                    BusinessDomain.WorkflowManager.CompanyTaxIdName,
                    o.TaxNumber
                })).ToArray();
    }

    #endregion
}
