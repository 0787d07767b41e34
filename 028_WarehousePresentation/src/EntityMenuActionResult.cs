namespace Warehouse.Presentation
{
	/// <summary>What an entity menu action did; the actions name the same outcome in several words.</summary>
	public enum EntityMenuActionResult
	{
		/// <summary>Nothing: the action did not apply or the user cancelled it.</summary>
		None,
		Nothing = None,
		NotPerformed = None,
		Unchanged = None,
		Cancelled = None,
		ActionCanceled = None,
		/// <summary>The action was done.</summary>
		Success,
		Succeeded = Success,
		OperationCompleted = Success,
		Returned = Success,
		Failed,
		/// <summary>The document the action worked on is gone or closed: a list showing it closes.</summary>
		DocumentRemoved,
		Closed = DocumentRemoved,
		/// <summary>The action opened a page for the entity.</summary>
		NavigateTo,
		Browsing = NavigateTo
	}
}
