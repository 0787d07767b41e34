using System;

namespace MonoDevelop.Components.Docking
{
	/// <summary>
	/// Bit flags that can be combined with bitwise or; Normal means no flags are set.
	/// </summary>
	[Flags]
	public enum DockItemBehavior
	{
		Normal = 0,
		NeverFloating = 1 << 0,
		NeverVertical = 1 << 1,
		NeverHorizontal = 1 << 2,
		CantClose = 1 << 3,
		CantAutoHide = 1 << 4,
		NoGrip = 1 << 5,
		Sticky = 1 << 6,
		/// <summary>
		/// Has its own bit, distinct from NoGrip.
		/// </summary>
		Locked = 1 << 7,
	}
}
