/*
 * Builds search results for partners. A term that passes the base check filters the full partner
 * list, and each partner becomes a result titled with its name. The result's action starts a new
 * purchase return for that partner in a new main-form page. Its description lists the code, name,
 * company id and tax id, each with a label.
 */
using System;
using System.Linq;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Search;
using Warehouse.AdvancedOperations.Presentation.Operations;

#nullable disable

internal sealed class PartnerSearchProvider2 : SearchProviderBase
{
  public PartnerSearchProvider2()
  {
  }

  public override SearchResult[] Search(string term, int limit)
  {
    // Rejected terms return an empty array without loading partners.
    if (!SearchProviderBase.CanDoSearchForTerm(term))
      return Array.Empty<SearchResult>();
    IManageableListModel<Partner> all = Partner.GetAll(new long?(), (string) null, true);
    all.SetFilter(term);
    // Every partner left by the filter becomes a result.
    return all.Select<Partner, SearchResult>(new Func<Partner, SearchResult>(this.CreateResult)).ToArray<SearchResult>();
  }

  private SearchResult CreateResult(Partner partner)
  {
    // The title is a translated prefix, a separator and the name. Both lambdas capture the partner
    // and run only when invoked.
    return new SearchResult(Translator.GetString(StringResolver.ResolveString(-1290956418), (string) null) + StringResolver.ResolveString(-1290944155) + partner.Name).SetAction(Translator.GetString(StringResolver.ResolveString(-1290997403), (string) null), () => this.CreatePurchaseReturn(partner)).SetDescription(() => PartnerSearchProvider2.GetPartnerDescription(partner));
  }

  private void CreatePurchaseReturn(Partner partner)
  {
    // The return is tied to the partner, and both user fields are set to the logged-in user.
    PurchaseReturn purchaseReturn = new PurchaseReturn()
    {
      PartnerId = partner.Id,
      UserId = BusinessDomain.LoggedInUser.Id,
      LoggedUserId = BusinessDomain.LoggedInUser.Id
    };
    // One new detail is added before the operation is loaded into the page.
    purchaseReturn.AddNewDetail();
    PurchaseReturnPage purchaseReturnPage = new PurchaseReturnPage();
    // Partner defaults are applied first, then the loaded page is added to the main form.
    purchaseReturnPage.LoadOperation(GetOperationWithDefaultsForPartner(purchaseReturn, partner));
    PresentationDomain.MainForm.AddNewPage((WbpBase) purchaseReturnPage, true);
  }

  private static string[] GetPartnerDescription(Partner partner)
  {
    // The array holds four label and value pairs. The company id and tax id labels come from the
    // workflow manager and are not translated.
    return new string[8]
    {
      Translator.GetString(StringResolver.ResolveString(-1290938434)),
      partner.Code,
      Translator.GetString(StringResolver.ResolveString(-1290938453)),
      partner.Name,
      BusinessDomain.WorkflowManager.CompanyIdName,
      partner.Bulstat,
      BusinessDomain.WorkflowManager.CompanyTaxIdName,
      partner.TaxNumber
    };
  }
}
