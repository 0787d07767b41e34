/*
 * Turns a search term into one result per matching partner, whose Create action opens a new
 * proforma invoice for that partner in a PageSix page. The invoice starts with one empty detail
 * and the partner's defaults applied. The result description lists the partner's code, name,
 * company id and tax number.
 */
using System;
using System.Linq;

using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Presentation;
using Warehouse.Presentation.Search;

sealed class ProformaSearchProvider: SearchProviderBase {
	public override SearchResult[] Search(string value, int maxResults) {
		if (!CanDoSearchForTerm(value))
			return Array.Empty<SearchResult>();

		// The full partner list is loaded, then narrowed to the term by SetFilter, and only then
		// are results built from it.
		var items = Partner.GetAll(null, null, true);
		
		items.SetFilter(value);

		return items.Select(CreateSearchResult).ToArray();
	}
	
	SearchResult CreateSearchResult(Partner partner) {
		var resultText = Translator.GetString("Purchase offer") + " - " + partner.Name;
		return new SearchResult(resultText)
			.SetAction(Translator.GetString("Create"), () => {
				var operation = new ProformaInvoice {
					PartnerId = partner.Id, 
					UserId = BusinessDomain.LoggedInUser.Id, 
					LoggedUserId = BusinessDomain.LoggedInUser.Id
				};
				// The detail is added before the page loads the operation, so the new invoice
				// opens with one row ready to edit.
				operation.AddNewDetail();
				
				var page = new PageSix();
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
