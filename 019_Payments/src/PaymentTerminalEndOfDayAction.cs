/*
 * End-of-day report action that runs reverse payments on each configured SybedorPaymentProcessor
 * in turn, reporting progress as it goes.
 */
using System;
using System.Linq;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Presentation;

[Extension("/Warehouse/EndOfDayReport/Custom")]
sealed class PaymentTerminalEndOfDayAction : ICustomEndOfDayAction
{
	public int Order => 6;

	public int Type => 1007;

	/// <summary>
	/// Offered only when a SybedorPaymentProcessor is configured.
	/// </summary>
	public bool Available => BusinessDomain.PaymentProcessors.Any(p => p is SybedorPaymentProcessor);

	public bool AvailableForOperatorReport => true;

	public bool AvailableForManagerReport => true;

	public string ActionLabel => Translator.GetString("ACTION_CHECKHARDWAREPAYMENT") + "...";

	public string ProgressMessage => Translator.GetString("STATUS_HARDWAREPAYMENT");

	public void Run(long storeId, Action<double> progress)
	{
		var items = BusinessDomain.PaymentProcessors.OfType<SybedorPaymentProcessor>().ToList();
		for (int i = 0; i < items.Count; i++)
		{
			// Progress is reported before each processor, so with two it reports 0 and then 0.5;
			// an empty list reports nothing.
			progress(i / (double)items.Count);
			items[i].DoReversePayments();
		}
	}
}
