using System;
using Gtk;

namespace Warehouse.Component.Printing
{
	/// <summary>
	/// Answers the previews a print document asks for while the controller lives: the document
	/// is written as it is (to a printer or a file), so each preview is ended at once instead of
	/// opening a preview window.
	/// </summary>
	public sealed class PrintPreviewController : IDisposable
	{
		readonly PrintOperation print;

		public PrintPreviewController (PrintOperation print)
		{
			this.print = print;
			print.Preview += OnPreview;
		}

		static void OnPreview (object o, PreviewArgs args)
		{
			args.Preview.EndPreview ();
			args.RetVal = true;
		}

		public void Dispose ()
		{
			print.Preview -= OnPreview;
		}
	}
}
