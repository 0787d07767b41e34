/*
 * Event data holding one boolean flag, set to true unless the constructor is given false.
 */
using System;

internal sealed class FlagEventArgs : EventArgs
{
	private bool enabled;

	public FlagEventArgs(bool enabled = true)
	{
		SetEnabled(enabled);
	}

	public bool GetEnabled()
	{
		return enabled;
	}

	public void SetEnabled(bool value)
	{
		enabled = value;
	}
}
