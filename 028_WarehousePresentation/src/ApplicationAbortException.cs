using System;

namespace Warehouse.Presentation
{
	/// <summary>
	/// Thrown by a start-up launcher that ends the program (an update that is being installed):
	/// the start stops there.
	/// </summary>
	public class ApplicationAbortException : Exception
	{
	}
}
