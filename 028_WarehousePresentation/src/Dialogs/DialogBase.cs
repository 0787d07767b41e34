using System;
using Gtk;
using Warehouse.Component;

namespace Warehouse.Presentation.Dialogs
{
	/// <summary>
	/// Base of the program's dialogs: a derived class loads its layout in InitializeForm, and
	/// DialogControl hands the loaded Gtk.Dialog back to this class, which runs and destroys it.
	/// </summary>
	public class DialogIdRequestEventArgs : EventArgs
	{
		public string DialogId { get; set; }
	}

	public abstract class DialogBase : IDisposable
	{
		public const int ResponseCode_OK = (int) ResponseType.Ok;
		public const int ResponseCode_Cancel = (int) ResponseType.Cancel;

		public abstract Dialog DialogControl { get; }

		/// <summary>Set once the dialog is destroyed, for work that reaches it later (an update queued from another thread).</summary>
		protected bool disposed;

		/// <summary>Raised by each dialog once it is on the screen, before it runs.</summary>
		public static event EventHandler DialogShown;

		/// <summary>Raised by each dialog as it is about to be shown (the sender is the dialog), so that it can be adjusted.</summary>
		public static event EventHandler BeforeShown;

		/// <summary>Raised by a dialog whose widgets were changed after it was shown.</summary>
		public static event EventHandler StructureChanged;

		/// <summary>Asks for the name under which a dialog's settings are kept.</summary>
		public static event EventHandler<DialogIdRequestEventArgs> IdRequested;

		/// <summary>A Gtk dialog of no DialogBase is shown modal over the program.</summary>
		public static void PushModalDialog (Dialog dialog, string name)
		{
			ComponentHelper.PushModal (dialog);
		}

		/// <summary>A Gtk dialog of no DialogBase is no longer modal.</summary>
		public static void PopModalDialog (Dialog dialog, string name, bool saveSettings)
		{
			ComponentHelper.PopModal (dialog);
		}

		/// <summary>A Gtk dialog of no DialogBase is on the screen: the handlers of DialogShown are told.</summary>
		public static void OnShown (Dialog dialog)
		{
			DialogShown?.Invoke (dialog, EventArgs.Empty);
		}

		public virtual string HelpFile
		{
			get { return null; }
		}

		public virtual string KeyForKeyboardBingdings
		{
			get { return null; }
		}

		protected virtual bool SaveDialogSettings
		{
			get { return true; }
		}

		/// <summary>The size the dialog opens at; null leaves it to its contents.</summary>
		protected virtual Warehouse.Business.Geometry.SizeI? DefaultDialogSize
		{
			get { return null; }
		}

		protected void Initialize ()
		{
			InitializeForm ();
		}

		protected virtual void InitializeForm ()
		{
			Dialog dialog = DialogControl;
			if (dialog == null)
				return;

			Window parent = ComponentHelper.TopWindow;
			if (parent != null && parent != dialog)
				dialog.TransientFor = parent;
			dialog.Modal = true;
			dialog.WindowPosition = WindowPosition.CenterOnParent;
			dialog.KeyPressEvent += Dialog_KeyPressEvent;
			dialog.DeleteEvent += OnDeleteEvent;
			Warehouse.Business.Geometry.SizeI? size = DefaultDialogSize;
			if (size != null)
				dialog.SetDefaultSize (size.Value.Width, size.Value.Height);

		}

		protected virtual void InitializeFormStrings ()
		{
		}

		[GLib.ConnectBefore]
		void Dialog_KeyPressEvent (object o, KeyPressEventArgs args)
		{
			FormHelper.TryHandleKeyPress (o, args, HelpFile);
		}

		/// <summary>Puts the dialog on the screen without waiting for an answer (a progress window
		/// shown while its work runs); Run shows it the same way before it waits.</summary>
		public virtual void Show ()
		{
			OnBeforeShown ();
			BeforeShown?.Invoke (this, EventArgs.Empty);
			DialogControl.Show ();
			DialogShown?.Invoke (this, EventArgs.Empty);
		}

		/// <summary>Takes the dialog off the screen without closing it.</summary>
		public virtual void Hide ()
		{
			DialogControl.Hide ();
		}

		public virtual ResponseType Run ()
		{
			Dialog dialog = DialogControl;
			Show ();
			ComponentHelper.PushModal (dialog);
			ResponseType response;
			try {
				response = (ResponseType) dialog.Run ();
			} finally {
				ComponentHelper.PopModal (dialog);
			}
			if (response == ResponseType.DeleteEvent)
				OnClosing ();
			return response;
		}

		/// <summary>Called by Run each time, before the dialog is shown.</summary>
		protected virtual void OnBeforeShown ()
		{
		}

		protected virtual void OnClosing ()
		{
		}

		/// <summary>The window's close button was pressed; a dialog that may not be closed so sets the event's RetVal.</summary>
		protected virtual void OnDeleteEvent (object sender, DeleteEventArgs args)
		{
		}

		public virtual void Dispose ()
		{
			disposed = true;
			Dialog dialog = DialogControl;
			if (dialog != null)
				dialog.Destroy ();
		}
	}
}
