/*
 * Sends a feedback report as a sync command, then switches on verbose error logging if it is off,
 * and returns whether the report was sent as text.
 */
using Mono.Addins;
using System;
using System.Collections.Generic;
using Warehouse.Business;
using Warehouse.Sync.Common;

[Extension("/Warehouse/Sync/Common")]
internal sealed class SyncCommandHandler : ISyncCommandHandler, ISyncCommandAddin {
	#region Properties
	public string CommandName { get { return ResourceStrings.GetString(-484464669); } }
	#endregion

	#region Constructor
	public SyncCommandHandler() { }
	#endregion

	#region Methods
	public string Execute(Dictionary<string, object> requestedParams, Action<double> showProgress) {
		bool feedbackSent = FeedbackDialogBase.SendFeedbackReport(null, ResourceStrings.GetString(-484464644), null, null);
		var config = BusinessDomain.AppConfiguration;
		// A null configuration makes the comparison null rather than false, so nothing is changed
		// or saved.
		if (config?.VerboseErrorLogging == false) {
			config.VerboseErrorLogging = true;
			config.Save(false, null);
		}
		// bool.ToString yields "True" or "False".
		return feedbackSent.ToString();
	}
	#endregion
}
