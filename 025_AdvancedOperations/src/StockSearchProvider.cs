/*
 * Searches partners by the term and builds one result per match. Activating a result creates a
 * CreditNote for that partner, with one empty detail. Partner defaults are applied, and the note
 * opens in a new CreditNotePage. The description lists the partner's code, name, company id and
 * tax number.
 */
using System.Linq;

using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Presentation;
using Warehouse.Presentation.Search;

internal sealed class StockSearchProvider : SearchProviderBase
{
	public StockSearchProvider()
	{
	}

	public override SearchResult[] Search(string term, int maxResults)
	{
		// An empty array, not null, when the term is not searchable.
		if (!CanDoSearchForTerm(term))
			return new SearchResult[0];

		var provider = Partner.GetAll(null, null, false);
		provider.SetFilter(term);

		return provider
			.Select(it => new SearchResult(Translator.GetString("Proforma Invoice") + " - " + it.Name)
				.SetAction(
					Translator.GetString("Create"),
					() =>
					{
						// Built only when the user picks "Create", not during the search. Each
						// click gives a new operation.
						CreditNote operation = new CreditNote()
						{
							PartnerId = it.Id,
							UserId = BusinessDomain.LoggedInUser.Id,
							LoggedUserId = BusinessDomain.LoggedInUser.Id
						};
						operation.AddNewDetail();

						CreditNotePage operationPage = new CreditNotePage();
						operationPage.LoadOperation(GetOperationWithDefaultsForPartner(operation, it));

						PresentationDomain.MainForm.AddNewPage(operationPage, true);
					}
				)
				.SetDescription(
					() =>
						new string[] {
							Translator.GetString("Code"), it.Code,
							Translator.GetString("Name"), it.Name,
							BusinessDomain.WorkflowManager.CompanyIdName, it.Bulstat,
							BusinessDomain.WorkflowManager.CompanyTaxIdName, it.TaxNumber
						}
				)
			)
			.ToArray();
	}
}
