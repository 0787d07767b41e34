/*
 * Refreshes licenses now and every four hours after that. Each Elapsed event runs Start again,
 * which restarts the 14,400,000 ms timer and launches a background sync that reinitializes license
 * consumers when the sync returns true.
 */
using System;

internal static class LicenseRefreshScheduler {
	
	private static readonly System.Timers.Timer serviceTimer = new System.Timers.Timer(new TimeSpan(4, 0, 0).TotalMilliseconds);
	
	public static void Start() {
		
		LicenseRefreshScheduler.serviceTimer.Enabled = false;
		// Removing the handler first keeps a single subscription across repeated Start calls.
		LicenseRefreshScheduler.serviceTimer.Elapsed -= LetTheLicenseInform;
		LicenseRefreshScheduler.serviceTimer.Elapsed += LetTheLicenseInform;
		LicenseRefreshScheduler.serviceTimer.Enabled = true;
		
		Warehouse.Data.DataHelper.FireAndForget(() => {
			using (var processor = new LicenseUpdateClient(100)) {
				if (processor.SyncLicenses(null)) {
					Warehouse.Business.BusinessDomain.ReinitLicenseConsumers();
				}
			}
		});
	}
	
	private static void LetTheLicenseInform(object sender, global::System.Timers.ElapsedEventArgs e) => LicenseRefreshScheduler.Start();
}
