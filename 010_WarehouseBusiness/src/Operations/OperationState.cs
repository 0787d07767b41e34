namespace Warehouse.Business.Operations
{
	/// <summary>The state an operation is numbered in.</summary>
	public enum OperationState
	{
		/// <summary>A saved operation, numbered in the common sequence.</summary>
		Default,
		/// <summary>An operation that comes in from another program or station.</summary>
		Incoming,
		/// <summary>Waits to be synchronised with the other warehouses before it moves stock.</summary>
		SynchronizeWithOtherWarehouses,
		// The states of a document that can be kept before it is numbered (OperationWithPropertiesBase).
		New,
		NewForEdit,
		Pending,
		PendingEdit,
		Memorized,
		/// <summary>A saved document given again with corrections, saved under a new number.</summary>
		Corrected,
		/// <summary>A document kept as a draft, a sample or one that failed to be saved whole.</summary>
		Draft,
		Sample,
		Error,
		/// <summary>A saved operation that was made with a warning about its data (such as its location).</summary>
		Warning,
		/// <summary>A saved document that was deleted; it is kept to be shown, not changed.</summary>
		Deleted,
		/// <summary>A document that may not be changed any more.</summary>
		Blocked,
		/// <summary>A document whose work was begun and is kept to be continued.</summary>
		InProgress,
		Active = Default,
		// The names the touch screen gives a stored (opened) order.
		Opened = Default,
		Saved = Default,
		Open = Default,
		/// <summary>The names the booking sheet gives a saved booking and one of its moves waiting to be approved.</summary>
		Complete = Default,
		SavedPending = PendingEdit,
		Modified = Default,
		/// <summary>A touch-screen order whose bill is not to be split until it is printed again.</summary>
		NoSave,
		/// <summary>A saved booking's sales being corrected, and a sale annulled with its booking.</summary>
		Correction = InProgress + 1,
		Annulled,
		/// <summary>A saved sale, as the booking page names it, and a booking quote, kept as a draft.</summary>
		Closed = Default,
		Virtual = Draft
	}
}
