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
		/// The button opens the list of the field's records (the item tags, the locations) filtered
		/// by the entry's text; the one picked is written in the entry and handed to
		/// <paramref name="objectSelected"/> with its name. No field here is picked several at once,
		/// so <paramref name="objectsSelected"/> is not called; the other fields are typed in the entry.
		/// </summary>
		public static void AttachHandlers (Entry entry, Button button, DbField field, Action<object, string> objectSelected, Action<System.Collections.IEnumerable, string> objectsSelected = null)
		{
			button.Clicked += (sender, e) => {
				string name = null;
				object picked = field.StrongField == DataField.ItemsTagName
					? Pick (new ChooseEditItemsTag (true, entry.Text), out name)
					: field.StrongField == DataField.LocationName ? Pick (new ChooseEditPOS (true, entry.Text), out name) : null;
				if (picked == null)
					return;

				entry.Text = name;
				objectSelected (picked, name);
			};
		}

		private static object Pick<T> (ChooseEntityPick<T> dialog, out string name) where T : class
		{
			name = null;
			using (dialog) {
				if (dialog.Run () != ResponseType.Ok || dialog.SelectedItems.Length == 0)
					return null;

				name = dialog.SelectedEntitiesText [0];
				return dialog.SelectedItems [0];
			}
		}
	}
}
