/*
 * Offers partners as search results, and each result has an action that opens a new debit note for
 * that partner. Search returns nothing for terms that CanDoSearchForTerm rejects. Otherwise it
 * loads all partners, filters them by the term and turns every match into a result.
 */
using System;
using System.Linq;
using Warehouse.AdvancedOperations.Business.Documents;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Search;

sealed class PartnerSearchProvider4 : SearchProviderBase
{
	public override SearchResult[] Search(string term, int maxResults)
	{
		if (!CanDoSearchForTerm(term))
		{
			return Array.Empty<SearchResult>();
		}

		IManageableListModel<Partner> entities = Partner.GetAll(null, null, true);
		entities.SetFilter(term);

		return entities.Select(GetSearchResult).ToArray();
	}

	#region SearchableDocuments

	private SearchResult GetSearchResult(Partner partner)
	{
		return new SearchResult(Translator.GetString("COLUMN_TITLE_PARTNER") + " " + partner.Name)
			.SetAction(Translator.GetString("Create"), delegate
			           {
				           // Both the document user and the logged user are set to the current
				           // login, and one empty detail row is added before the page opens.
				           DebitNote debitNote = new
					                                 DebitNote { PartnerId = partner.Id, UserId=BusinessDomain.LoggedInUser.Id, LoggedUserId=BusinessDomain.LoggedInUser.Id };
				           debitNote.AddNewDetail();

				           DebitNotePage page = new DebitNotePage();
				           // Partner defaults are applied before the page loads the operation, and
				           // the page is then opened on the main form.
				           page.LoadOperation(GetOperationWithDefaultsForPartner(debitNote, partner));
				           PresentationDomain.MainForm.AddNewPage(page, true);
			           })
			.SetDescription(() => new[]
			                      {
				                      Translator.GetString("Code"), partner.Code,
				                      Translator.GetString("Name"), partner.Name,
				                      BusinessDomain.WorkflowManager.CompanyIdName, partner.Bulstat,
				                      BusinessDomain.WorkflowManager.CompanyTaxIdName, partner.TaxNumber
			                      });
	}

	#endregion
}
