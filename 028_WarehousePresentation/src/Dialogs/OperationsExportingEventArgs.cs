using System;
using System.Collections.Generic;

namespace Warehouse.Presentation.Dialogs
{
	/// <summary>The operations a chooser shows and those picked among them, when they are to be exported.</summary>
	public class OperationsExportingEventArgs : EventArgs
	{
		public IList<object> AllVisibleObjects { get; }
		public IList<object> SelectedObjects { get; }

		public OperationsExportingEventArgs (IList<object> allVisibleObjects, IList<object> selectedObjects)
		{
			AllVisibleObjects = allVisibleObjects;
			SelectedObjects = selectedObjects;
		}
	}
}
