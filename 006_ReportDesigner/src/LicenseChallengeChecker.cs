using System.Collections.Generic;
using Warehouse.Component;

/// <summary>
/// The custom reports' licence notices: each notice is shown once a run of the program, on the
/// UI thread, in the licence manager's message.
/// </summary>
internal static class LicenseChallengeChecker
{
	private static readonly HashSet<string> shown = new HashSet<string> ();

	public static void Inform (string notice)
	{
		lock (shown)
			if (!shown.Add (notice))
				return;
		ComponentHelper.Invoke (() => LicenseManager.ShowErrorDialog (notice), false, false);
	}
}
