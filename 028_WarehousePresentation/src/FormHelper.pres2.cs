using Gtk;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Documenting;
using Warehouse.Business.Documents;
using Warehouse.Component;
using Warehouse.Component.Printing;
using Warehouse.Data;
using Warehouse.Presentation.Dialogs;

namespace Warehouse.Presentation
{
	public static partial class FormHelper
	{
		/// <summary>
		/// Picks a value of the data field in its dialog, starting from <paramref name="value"/>:
		/// the date and time fields from a calendar, giving the date as text. Ok when a value was
		/// picked; None for a field that has no dialog.
		/// </summary>
		public static ResponseType ChooseDataFieldValue (DbField field, ref object value)
		{
			if (!ChooseFieldHelper.CanChooseDataField (field))
				return ResponseType.None;

			DateTime date = value as DateTime? ?? BusinessDomain.GetDateValue (value as string ?? string.Empty);
			using (var dialog = new ChooseDate (date == DateTime.MinValue ? BusinessDomain.Today : date)) {
				ResponseType response = dialog.Run ();
				if (response == ResponseType.Ok)
					value = BusinessDomain.GetFormattedDate (dialog.Selection);
				return response;
			}
		}

		/// <summary>Tells the user what the device reported and asks whether to try again.</summary>
		public static HardwareErrorResponse HandleHardwareError (HardwareErrorException ex)
		{
			using (var dialog = new MessageError (ex.Message, ErrorSeverity.Error, ex) { Buttons = MessageButtons.Retry | MessageButtons.Cancel })
				return new HardwareErrorResponse { Retry = dialog.Run () == ResponseType.Ok };
		}

		/// <summary>
		/// Shows the print preview of the document on its form, or on the form registered as
		/// <paramref name="formName"/>, under the print job's <paramref name="title"/>.
		/// </summary>
		public static void PrintPreviewObject (DocumentBase document, string formName = null, string title = null)
		{
			CustomFormProvider provider = null;
			System.Xml.Linq.XElement root = formName != null && ComponentHelper.AddonForms.TryGetValue (formName, out provider) ? provider.GetFormRoot () : null;
			using (var print = new GtkFormPrintDocument (ComponentHelper.LoadForm (document, root, provider)) { JobName = title ?? document.Name ?? string.Empty })
				print.Run (PrintOperationAction.Preview);
		}
	}
}
