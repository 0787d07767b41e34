/*
 * Turns a search term into one result per matching partner. Each result's Create action builds an
 * offer for that partner and adds one empty detail. It then applies the partner's defaults and
 * opens the offer in a new page of the main form. The description shows the partner's code, name,
 * company id and tax number.
 */
using System;
using System.Linq;

using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Presentation;
using Warehouse.Presentation.Search;

sealed class PartnerSearchProvider6: SearchProviderBase {
	public override SearchResult[] Search(string value, int maxResults) {
		// Terms the base class rejects give an empty array before any partner is loaded.
		if (!CanDoSearchForTerm(value))
			return Array.Empty<SearchResult>();

		var items = Partner.GetAll(null, null, true);
		
		items.SetFilter(value);

		return items.Select(CreateSearchResult).ToArray();
	}
	
	SearchResult CreateSearchResult(Partner partner) {
		var resultText = Translator.GetString("Purchase offer") + " - " + partner.Name;
		return new SearchResult(resultText)
			.SetAction(Translator.GetString("Create"), () => {
				// The logged-in user is set as both the operation's user and its logged user.
				var operation = new Offer {
					PartnerId = partner.Id, 
					UserId = BusinessDomain.LoggedInUser.Id, 
					LoggedUserId = BusinessDomain.LoggedInUser.Id
				};
				operation.AddNewDetail();
				
				var page = new OfferOperationPage();
				page.LoadOperation(GetOperationWithDefaultsForPartner(operation, partner));
				
				PresentationDomain.MainForm.AddNewPage(page, true);
			})
			.SetDescription(() => new[] {
				Translator.GetString("Partner"), partner.Code,
				Translator.GetString("Name"), partner.Name,
				BusinessDomain.WorkflowManager.CompanyIdName, partner.Bulstat,
				BusinessDomain.WorkflowManager.CompanyTaxIdName, partner.TaxNumber
			});
	}
}
