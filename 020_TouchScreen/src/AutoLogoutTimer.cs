using System;

/// <summary>
/// The program-wide inactivity timer that every touch on the order page and the kiosk restarts.
/// No setting gives it a time-out, so a restart only notes when the last
/// activity was.
/// </summary>
internal static class AutoLogoutTimer
{
	public static DateTime LastActivity { get; private set; } = DateTime.Now;

	public static void Restart()
	{
		LastActivity = DateTime.Now;
	}
}
