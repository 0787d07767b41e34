/*
 * Searches visible payment processors by name and returns results whose action opens an edit
 * dialog for the chosen processor.
 */
using System;
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Presentation.Search;

sealed class PaymentProcessorSearchProvider : SearchProviderBase
{
	public override SearchResult[] Search(string term, int maxResults)
	{
		if (!CanDoSearchForTerm(term))
			return Array.Empty<SearchResult>();

		return PaymentProcessor.GetAll()
			.Where(pr => !pr.Hidden)
			.TokenSearch(pr => new[] { pr.Name }, term)
			.Select(
				processor => new SearchResult(processor.Name)
				.SetAction(
					Translator.GetString("ACTION_SETTINGS"), () =>
					{
						using (PaymentProcessorEditDialog dlg = new PaymentProcessorEditDialog(processor))
						{
							// Cancelling returns before reinitialization, so processors are
							// reloaded only after OK.
							if (dlg.Run() != Gtk.ResponseType.Ok)
								return;

							dlg.GetEditedProcessor();
						}

						BusinessDomain.ReinitializePaymentProcessors();
					})
				.SetDescription(() => new[]
					{
						Translator.GetString("RES_NAME"), processor.Name, 
						Translator.GetString("RES_TYPE"), processor.DisplayTypeName,
						Translator.GetString("RES_PAYMENT_TYPES"), string.Join(", ", processor.PaymentTypeIds.Select(id => PaymentType.Cache.GetById(id)?.Name).Where(n => n != null))
					})
			)
			.ToArray();
	}
}
