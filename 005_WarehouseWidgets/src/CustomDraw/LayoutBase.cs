using System;
using System.Linq;
using System.Text;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Component;
using Warehouse.Presentation;

namespace Warehouse.Widgets.CustomDraw
{
	/// <summary>
	/// Defines a general layout with base functionalities enchanted by the CustomDraw library.
	/// </summary>
	public abstract class LayoutBase : CustomEventWindowWidget, IKeyboardHandlingWidget
	{
		/// <summary>
		/// Backs the value indicating whether the layout is an input receiver.
		/// </summary>
		private readonly bool inputReceiver;
		/// <summary>
		/// Backs the <see cref="StringBuilder"/> object to append input characters.
		/// </summary>
		private readonly StringBuilder stringBuilder = new StringBuilder();
		/// <summary>
		/// Backs the calculator of the debounce delay between different key strokes.
		/// </summary>
		private DebounceHelper debounceHelper;
		/// <summary>
		/// Backs the current layout dialog, if any.
		/// </summary>
		private LayoutDialogBase currentDialog;

		/// <summary>
		/// Initializes a new instance of <see cref="LayoutBase"/> class.
		/// </summary>
		/// <param name="enableCardScanning">Whether the card scanning should be enabled.</param>
		protected LayoutBase(bool enableCardScanning)
		{
			// The debounce helper exists only for input receivers. OnKeyPressEvent returns early
			// for the others, so it is never used while null.
			inputReceiver = enableCardScanning;
			if (enableCardScanning)
				debounceHelper = new DebounceHelper(OnDebounceHelperExecute, 300);
		}

		/// <summary>
		/// Gets the current layout dialog.
		/// </summary>
		protected LayoutDialogBase CurrentDialog => currentDialog;

		/// <summary>
		/// Gets whether a layout dialog is visible.
		/// </summary>
		public bool DialogVisible => currentDialog != null;

		/// <summary>
		/// The event that occurs when the Layout is hidden.
		/// </summary>
		public static event EventHandler LayoutHidden;

		/// <summary>
		/// Handles the layout appearance.
		/// </summary>
		public virtual void OnLayoutShown()
		{
			if (!inputReceiver)
				return;
			// Both devices feed the same handler. The same delegate is removed in OnLayoutHidden,
			// so both sides must stay in step.
			PresentationDomain.EnableCardReader(HandleIdentificationRead);
			PresentationDomain.EnableBarcodeScanner(HandleIdentificationRead);
		}

		/// <summary>
		/// Handles the layout disappearance.
		/// </summary>
		public virtual void OnLayoutHidden()
		{
			// The static LayoutHidden event fires for every layout, including those that do not
			// receive input.
			LayoutHidden?.Invoke(this, EventArgs.Empty);
			if (!inputReceiver)
				return;
			PresentationDomain.DisableBarcodeScanner(HandleIdentificationRead);
			PresentationDomain.DisableCardReader(HandleIdentificationRead);
		}

		/// <summary>
		/// Handles the appearance of a layout dialog.
		/// </summary>
		/// <param name="dialog">The new current dialog.</param>
		public virtual void OnDialogShown(LayoutDialogBase dialog)
		{
			// Only one dialog is current at a time. Hiding the previous one runs OnDialogHidden,
			// which clears the field before the new dialog is stored.
			if (currentDialog != null)
				currentDialog.Visible = false;
			currentDialog = dialog;
		}

		/// <summary>
		/// Handles the disappearance of a layout dialog.
		/// </summary>
		public virtual void OnDialogHidden()
		{
			currentDialog = null;
		}

		/// <summary>
		/// Called when a key is pressed.
		/// </summary>
		public virtual void OnKeyPressEvent(object o, Gtk.KeyPressEventArgs args)
		{
			// Events already handled elsewhere are neither forwarded nor buffered.
			if (args.RetVal != null || !inputReceiver)
				return;
			currentDialog?.OnKeyPressEvent(o, args);
			// Identification dialogs take typed input themselves, so it is not collected here.
			if (currentDialog is LayoutIdentificationDialogBase)
				return;
			// Each key restarts the 300 ms delay. The buffer is flushed after a pause in typing.
			debounceHelper.Signal();
			var key = args.Event.Key;
			if (key == Gdk.Key.Return || key == Gdk.Key.KP_Enter)
			{
				// Enter with more than 2 buffered characters flushes at once. Shorter input leaves
				// Enter unhandled for other widgets.
				if (stringBuilder.Length > 2)
				{
					debounceHelper.ExecuteIfDebouncing();
					args.RetVal = true;
					return;
				}
			}
			else
			{
				// Keys with no Unicode value map to '\0' and are skipped.
				var c = (char) Gdk.Keyval.ToUnicode((uint) key);
				if (c != '\0')
				{
					_ = stringBuilder.Append(c);
					args.RetVal = true;
				}
			}
		}

		/// <summary>
		/// Called whenever a new user identification comes.
		/// </summary>
		private void HandleIdentificationRead(object sender, IdentificationReadArgs e)
		{
			// A visible identification dialog takes the identification first. Otherwise the layout
			// itself receives it.
			if (currentDialog is LayoutIdentificationDialogBase dialog && dialog.Visible)
				dialog.OnIdentificationRecognized(sender, e);
			else OnIdentificationRecognized(sender, e);
		}

		/// <summary>
		/// Called whenever a new user identification comes.
		/// </summary>
		public virtual void OnIdentificationRecognized(object sender, IdentificationReadArgs e)
		{
		}

		/// <summary>
		/// Destroys the object.
		/// </summary>
		public override void Dispose()
		{
			// The field is set to null so a repeated Dispose does nothing.
			debounceHelper?.Dispose();
			debounceHelper = null;
			base.Dispose();
		}

		/// <summary>
		/// Executes the debounced operation.
		/// </summary>
		private void OnDebounceHelperExecute()
		{
			// Input of 3 characters or fewer is discarded, and the buffer is cleared in every
			// case.
			if (stringBuilder.Length > 2)
				HandleIdentificationRead(null, new IdentificationReadArgs(stringBuilder.ToString()));
			_ = stringBuilder.Clear();
		}
	}
}
