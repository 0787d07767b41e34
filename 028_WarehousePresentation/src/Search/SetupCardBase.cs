using System;

namespace Warehouse.Presentation.Search
{
	/// <summary>
	/// A card of the setup cards (add-ins at /Warehouse/Presentation/Search/SetupCards): a job the
	/// user is invited to do while it is available, started by its action, and dismissed once done.
	/// </summary>
	public abstract class SetupCardBase
	{
		public abstract string Id { get; }

		public abstract string Title { get; }

		public abstract string Description { get; }

		public abstract string ActionText { get; }

		public abstract Gdk.Pixbuf Icon { get; }

		/// <summary>The card's place among the cards.</summary>
		public abstract int Order { get; }

		/// <summary>Whether the user may dismiss the card himself.</summary>
		public virtual bool CanDismiss => true;

		/// <summary>Raised when the card's job may have changed which cards are available.</summary>
		public event EventHandler RequestRefresh;

		/// <summary>Whether the card is offered in the current setup.</summary>
		public abstract bool IsAvailable ();

		/// <summary>Whether the card's job is done, so that the card goes without being clicked.</summary>
		public virtual bool ShouldAutoDismiss ()
		{
			return false;
		}

		/// <summary>Does the card's job; true when it succeeded and the card can be dismissed.</summary>
		public abstract bool Execute ();

		protected void RaiseRequestRefresh ()
		{
			RequestRefresh?.Invoke (this, EventArgs.Empty);
		}
	}
}
