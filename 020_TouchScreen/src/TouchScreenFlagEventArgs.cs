/*
 * Event arguments carrying a single boolean, accessed through GetFlag and SetFlag.
 */
using System;

sealed class TouchScreenFlagEventArgs : EventArgs
{
	private bool flag;

	public bool GetFlag() { return flag; }
	public void SetFlag(bool value) { flag = value; }
}
