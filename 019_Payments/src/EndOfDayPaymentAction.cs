/*
 * Adds an end-of-day report action, registered through a Mono.Addins extension path, that calls
 * RunSyncAndWait on every PaymentTerminalProcessor in turn. It is offered only on the manager
 * report, and only while at least one configured processor is of that type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Presentation;

[Extension("/Warehouse/EndOfDayReport/Custom")]
internal sealed class EndOfDayPaymentAction : ICustomEndOfDayAction
{
	public EndOfDayPaymentAction()
	{
	}

	public int Order => 2;

	public int Type => 1003;

	public bool Available => BusinessDomain.PaymentProcessors.Any(processor => processor is PaymentTerminalProcessor);

	public bool AvailableForOperatorReport => false;

	public bool AvailableForManagerReport => true;

	public string ActionLabel => Translator.GetString(ResourceStrings.GetLocalizedString(1533573639), (string)null) + ResourceStrings.GetLocalizedString(1533592830);

	public string ProgressMessage => Translator.GetString(ResourceStrings.GetLocalizedString(1533574089), (string)null);

	public void Run(long id, Action<double> progressCallback)
	{
		List<PaymentTerminalProcessor> processors = BusinessDomain.PaymentProcessors.OfType<PaymentTerminalProcessor>().ToList();
		for (int i = 0; i < processors.Count; i++)
		{
			// Progress is reported before each processor runs, as index over count. With four
			// processors the callback sees 0, 0.25, 0.5 and 0.75. With none, it is never called.
			progressCallback((double)i / processors.Count);
			processors[i].RunSyncAndWait();
		}
	}
}
