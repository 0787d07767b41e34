/*
 * End-of-day report action, registered through a Mono.Addins extension path, that reconnects each
 * payment terminal processor in turn. It is offered on the manager report only, and only while at
 * least one registered processor is a PaymentTerminalProcessor.
 */
using System;
using System.Collections.Generic;
using Warehouse.Component.Domain.DailySales;
using Gtk;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Presentation;

#pragma warning disable 1591

[Extension("/Warehouse/EndOfDayReport/Custom")]
internal sealed class ProcessorCloseOutAction : Warehouse.Presentation.ICustomEndOfDayAction
{
	public int Order
	{
		get
		{
			return 1;
		}
	}
	public int Type
	{
		get
		{
			return 1004;
		}
	}
	public bool Available
	{
		get
		{
			return System.Linq.Enumerable.Any(Warehouse.Business.BusinessDomain.PaymentProcessors, processor => processor is PaymentTerminalProcessor);
		}
	}
	public bool AvailableForOperatorReport
	{
		get
		{
			return false;
		}
	}
	public bool AvailableForManagerReport
	{
		get
		{
			return true;
		}
	}
	public string ActionLabel
	{
		get
		{
			return Warehouse.Business.Translator.GetString("FinTransaction", null) + "...";
		}
	}
	public string ProgressMessage
	{
		get
		{
			return Warehouse.Business.Translator.GetString("Executing report", null);
		}
	}
	public void Run(long id, Action<double> progress)
	{
		// Copying to a list first fixes the count that the progress fraction is divided by.
		List<PaymentTerminalProcessor> processors = System.Linq.Enumerable.ToList(System.Linq.Enumerable.OfType<PaymentTerminalProcessor>(Warehouse.Business.BusinessDomain.PaymentProcessors));
		for (int i = 0; i < processors.Count; i++)
		{
			// Progress is reported before each reconnect, so four processors give 0, 0.25, 0.5 and
			// 0.75.
			progress((double) i / (double) processors.Count);
			processors[i].ReconnectTerminal();
		}
	}
}
