/*
 * Flags for where text goes; All sets both Top and Bottom.
 */
using System;

namespace Warehouse.Component
{
	[Flags]
	public enum TextPosition
	{
		None = 0,
		Top = 1,
		Bottom = 2,
		All = 3
	}
}
