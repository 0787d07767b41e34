using System;

namespace Warehouse.Widgets.CustomDraw
{
	/// <summary>
	/// The identification confirmed in a layout dialog; the handler says whether it is accepted and,
	/// when it is not, why.
	/// </summary>
	public class DialogPositiveEventArgs : EventArgs
	{
		public string Identification { get; set; }
		public bool Success { get; set; }
		public string ErrorMessage { get; set; }
	}
}
