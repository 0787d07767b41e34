using System;
using Gtk;
using Warehouse.Business;
using Warehouse.Data;
using Warehouse.Presentation.Dialogs;

namespace Warehouse.Presentation
{
	/// <summary>
	/// Joins a text box and its "..." button to the dialog that picks a value of a data field: the
	/// date and time fields are picked from a calendar.
	/// </summary>
	public static class ChooseFieldHelper
	{
		public static bool CanChooseDataField (DbField field)
		{
			string name = field.ToString ();
			return name.EndsWith ("Date") || name.EndsWith ("Time");
		}

		/// <summary>The button opens the calendar on the entry's date, and the picked day is written back.</summary>
		public static void AttachHandlers (Entry entry, Button button, DbField field)
		{
			if (!CanChooseDataField (field))
				return;

			button.Clicked += (sender, e) => {
				object value = entry.Text;
				if (FormHelper.ChooseDataFieldValue (field, ref value) == ResponseType.Ok)
					entry.Text = (string) value;
			};
		}

		/// <summary>
		/// The form that also takes handlers of picked records; only the fields above have a dialog
		/// to pick from, so a field of records is typed in the entry.
		/// </summary>
		public static void AttachHandlers (Entry entry, Button button, DbField field, Action<object, string> entitySelected, Action<System.Collections.IEnumerable, string> entitiesSelected = null)
		{
			AttachHandlers (entry, button, field);
		}
	}
}
