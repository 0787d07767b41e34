/*
 * Turns partner searches into results that each open a new return document for the matched
 * partner. Search loads every partner, narrows the list with the term as a filter and builds one
 * result per match. The action and the description are lambdas. The return and its page are
 * therefore built only when a result's action is invoked.
 */
using System;
using System.Linq;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Search;

sealed class PartnerSearchProvider3 : SearchProviderBase
{
	public override SearchResult[] Search(string term, int maxResultCount)
	{
		// A term the base class rejects yields an empty array, and no partners are loaded.
		if (!CanDoSearchForTerm(term))
		{
			return Array.Empty<SearchResult>();
		}

		var partnersManageableListModel = Partner.GetAll(null, null, false);
		partnersManageableListModel.SetFilter(term);

		return partnersManageableListModel
			.Select(GetReturnOperationSearchResult)
			.ToArray();
	}

	private SearchResult GetReturnOperationSearchResult(Partner partner)
	{
		return new SearchResult($"{Warehouse.Business.Translator.GetString(StringResolver.ResolveString(-1290956418))}{StringResolver.ResolveString(-1290944155)}{partner.Name}")
			.SetAction(Warehouse.Business.Translator.GetString(StringResolver.ResolveString(-1290997403)), () =>
			   {
				   // Both user fields take the logged-in user at the moment the action runs, not
				   // at the moment the search ran.
				   var returnOperation = new Return
				   {
					   PartnerId = partner.Id,
					   UserId = BusinessDomain.LoggedInUser.Id,
					   LoggedUserId = BusinessDomain.LoggedInUser.Id,
				   };
				   returnOperation.AddNewDetail();

				   var wbpOperationBase = new ReturnPage();

				   // The page loads the result of GetOperationWithDefaultsForPartner rather than
				   // the bare return built above.
				   wbpOperationBase.LoadOperation(GetOperationWithDefaultsForPartner(returnOperation, partner));

				   // The new return page is added to the main form, passing true along with it.
				   PresentationDomain.MainForm.AddNewPage(wbpOperationBase, true);
			   })
			.SetDescription(() => new[]
			{
				Warehouse.Business.Translator.GetString(StringResolver.ResolveString(-1290938434)),
				partner.Code,
				Warehouse.Business.Translator.GetString(StringResolver.ResolveString(-1290938453)),
				partner.Name,
				BusinessDomain.WorkflowManager.CompanyIdName,
				partner.Bulstat,
				BusinessDomain.WorkflowManager.CompanyTaxIdName,
				partner.TaxNumber,
			});
	}
}
