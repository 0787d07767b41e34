using System;
using Warehouse.Business.Operations;

namespace Warehouse.Presentation
{
	/// <summary>
	/// A work book page that edits an operation in a grid of its details: the add-ins that add
	/// columns or buttons to the page reach the operation and the grid through it, and learn when
	/// the operation is saved.
	/// </summary>
	public abstract class WbpOperationBase : WbpBase
	{
		public abstract Operation Operation { get; }

		/// <summary>Raised after the page has saved its operation.</summary>
		public event EventHandler<OperationSavedEventArgs> OperationSaved;

		/// <summary>Starts editing the cell of the details grid at this row and column.</summary>
		public abstract void EditGridCell (int row, int column);

		/// <summary>Takes the value being edited in the current cell of the grid into the operation.</summary>
		public abstract void CurrentColumnEvaluate ();

		protected void OnOperationSaved (Operation saved)
		{
			OperationSaved?.Invoke (this, new OperationSavedEventArgs (saved));
		}
	}
}
