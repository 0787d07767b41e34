using System;
using Gtk;
using Warehouse.Component;

namespace Warehouse.Presentation.Dialogs
{
	/// <summary>
	/// Base of the program's dialogs: a derived class loads its layout in InitializeForm, and
	/// DialogControl hands the loaded Gtk.Dialog back to this class, which runs and destroys it.
	/// </summary>
	public abstract class DialogBase : IDisposable
	{
		public const int ResponseCode_OK = (int) ResponseType.Ok;
		public const int ResponseCode_Cancel = (int) ResponseType.Cancel;

		public abstract Dialog DialogControl { get; }

		/// <summary>Raised by each dialog once it is on the screen, before it runs.</summary>
		public static event EventHandler DialogShown;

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
		}

		protected virtual void InitializeFormStrings ()
		{
		}

		[GLib.ConnectBefore]
		void Dialog_KeyPressEvent (object o, KeyPressEventArgs args)
		{
			FormHelper.TryHandleKeyPress (o, args, HelpFile);
		}

		public virtual ResponseType Run ()
		{
			Dialog dialog = DialogControl;
			OnBeforeShown ();
			dialog.Show ();
			DialogShown?.Invoke (this, EventArgs.Empty);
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

		public virtual void Dispose ()
		{
			Dialog dialog = DialogControl;
			if (dialog != null)
				dialog.Destroy ();
		}
	}
}
