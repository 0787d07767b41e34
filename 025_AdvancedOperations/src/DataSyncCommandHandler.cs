/*
 * Sync command that starts a period closing from a parameter dictionary. Execute converts the
 * expected keys, builds a PeriodCloser and forwards only the numeric progress to the caller. A
 * missing key throws KeyNotFoundException, and a callback of the wrong type throws
 * InvalidCastException.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Warehouse.Sync.Common;

internal class DataSyncCommandHandler : ISyncCommandHandler
{
	public DataSyncCommandHandler()
	{
	}

	public string CommandName => "NordaVo.BackgroundSalesOrdersPreview";

	public string Execute(Dictionary<string, object> parameters, Action<double> progress)
	{
		DateTime dateFrom = Convert.ToDateTime(parameters["dateFrom"]);
		bool withItems = Convert.ToBoolean(parameters["withItems"]);
		bool ignoreReservedQty = Convert.ToBoolean(parameters["ignoreReservedQty"]);
		bool withPartner = Convert.ToBoolean(parameters["withPartner"]);
		bool withSuggestedQty = Convert.ToBoolean(parameters["withSuggestedQty"]);
		Action onSuccess = (Action)parameters["onSuccess"];
		Action onFail = (Action)parameters["onFail"];
		// Created unsignaled and handed to RunClosing; Execute itself never waits on it.
		ManualResetEvent manualResetEvent = new ManualResetEvent(false);
		PeriodCloser periodCloser = new PeriodCloser(dateFrom, withSuggestedQty, withItems, ignoreReservedQty, withPartner);

		// Status messages and the fourth callback are discarded; only the progress value reaches
		// the caller, and the outcome is reported through onSuccess or onFail.
		periodCloser.RunClosing(
			manualResetEvent,
			message => { },
			(value, message) => progress(value), 
			() => { }, 
			onSuccess, 
			onFail);

		// Returns "1" as soon as RunClosing returns.
		return 1.ToString();
	}
}
