using System;
using System.Threading;
using Warehouse.Component;

namespace Warehouse.Widgets.CustomDraw
{
	/// <summary>
	/// Defines a general layout dialog with base functionalities enchanted by the CustomDraw library.
	/// </summary>
	public abstract class LayoutDialogBase : CustomDrawableContainer
	{
		/// <summary>
		/// The event that occurs when the Dialog is shown.
		/// </summary>
		public static event EventHandler DialogShown;

		/// <summary>
		/// Backs the event reset.
		/// </summary>
		private readonly ManualResetEvent eventReset = new ManualResetEvent(false);

		/// <summary>
		/// Initializes a new instance of <see cref="LayoutDialogBase"/> class with a specified parent.
		/// </summary>
		/// <param name="parent">The parent of the object.</param>
		protected LayoutDialogBase(object parent) : base(parent)
		{
		}

		/// <summary>
		/// Gets a value indicating whether the events are allowed for this widget.
		/// </summary>
		protected override bool EventsAllowed => true;

		/// <summary>
		/// Changes the allocation of the layout.
		/// </summary>
		/// <param name="allocation">The new allocation.</param>
		/// <returns>The layout dialog object ('this').</returns>
		public LayoutDialogBase SetAllocation(Gdk.Rectangle allocation)
		{
			Allocation = allocation.GetRectangleD();
			return this;
		}

		/// <summary>
		/// Called when a key is pressed.
		/// </summary>
		public virtual void OnKeyPressEvent(object o, Gtk.KeyPressEventArgs args)
		{
		}

		/// <summary>
		/// Called when the visibility changes.
		/// </summary>
		/// <param name="visible">The new visibility.</param>
		protected override void OnVisibilityChanged(bool visible)
		{
			if (visible)
			{
				// The event is reset before anyone is notified, so WaitForHide blocks for as long
				// as the dialog is shown.
				eventReset.Reset();
				DialogShown?.Invoke(this, EventArgs.Empty);
				parentLayoutBase?.OnDialogShown(this);
			}
			else
			{
				// Setting the event releases any WaitForHide caller.
				eventReset.Set();
				parentLayoutBase?.OnDialogHidden();
			}
			base.OnVisibilityChanged(visible);
		}

		/// <summary>
		/// Waits for the dialog to hide.
		/// </summary>
		public void WaitForHide()
		{
			// Polls every 100 ms and pumps UI events between waits, so waiting on the UI thread
			// does not freeze the main loop.
			while (!eventReset.WaitOne(100))
				ComponentHelper.ProcessUIEvents();
		}
	}
}
