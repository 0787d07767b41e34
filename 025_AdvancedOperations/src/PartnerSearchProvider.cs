/*
 * Turns a search term into supplier results, each carrying an action that opens a new purchase
 * order for that partner. Search loads the partner list, narrows it with the term, and maps each
 * remaining partner to one result whose title, action and description all read from that partner.
 */
using System.Linq;

using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Presentation;
using Warehouse.Presentation.Search;

internal sealed class PartnerSearchProvider : SearchProviderBase
{
    public PartnerSearchProvider()
    {
    }

    public override SearchResult[] Search(string searchTerm, int rowsReturned)
    {
        // A term the base class rejects returns an empty array before any partners are loaded.
        if (!CanDoSearchForTerm(searchTerm))
        {
            return [];
        }

        // The partner list is fetched first and narrowed by SetFilter afterwards; the results
        // follow the filtered list's order.
        var partners = Partner.GetAll(null, null, true);
        partners.SetFilter(searchTerm);

        return partners.Select(partner =>
                                   {
                                       // The title is the translated word Supplier, a colon and
                                       // the partner name; the description is a lambda returning
                                       // alternating labels and values for code, name, company ID
                                       // and tax number.
                                       return new SearchResult($"{Translator.GetString("Supplier")} : {partner.Name}")
                                             .SetAction(Translator.GetString("Anulation"), () =>
                                                                                                {
                                                                                                    // Runs only when the user picks the action, so the
                                                                                                    // logged-in user is read at that moment; that same
                                                                                                    // user fills both UserId and LoggedUserId.
                                                                                                    var operation = new PurchaseOrder
                                                                                                                        {
                                                                                                                            PartnerId = partner.Id,
                                                                                                                            UserId = BusinessDomain.LoggedInUser.Id,
                                                                                                                            LoggedUserId = BusinessDomain.LoggedInUser.Id,
                                                                                                                        };
                                                                                                    operation.AddNewDetail();
                                                                                                    var wbpDoc = new PurchaseOrderPage();
                                                                                                    // The partner's defaults are applied to the order
                                                                                                    // before the page loads it, and the page is then
                                                                                                    // added to the main form.
                                                                                                    wbpDoc.LoadOperation(GetOperationWithDefaultsForPartner(operation, partner));

                                                                                                    PresentationDomain.MainForm.AddNewPage(wbpDoc, true);
                                                                                                })
                                             .SetDescription(() => [
                                                                       Translator.GetString("Code"),
                                                                       partner.Code,
                                                                       Translator.GetString("Name"),
                                                                       partner.Name,
                                                                       BusinessDomain.WorkflowManager.CompanyIdName,
                                                                       partner.Bulstat,
                                                                       BusinessDomain.WorkflowManager.CompanyTaxIdName,
                                                                       partner.TaxNumber
                                                                   ]);
                                   }).ToArray();
    }
}
