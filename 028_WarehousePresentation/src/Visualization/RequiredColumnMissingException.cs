using System;

namespace Warehouse.Presentation.Visualization
{
	/// <summary>
	/// Thrown when a visualizer's settings name a column that the query result no longer has.
	/// </summary>
	public class RequiredColumnMissingException : Exception
	{
	}
}
