using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using Warehouse.Data;
using Warehouse.Business;

namespace Warehouse.Presentation.Dialogs
{
	/// <summary>
	/// Lets the user tick values among all those the dialog offers (each shown by its name), the
	/// values given ticked at first; OK answers Ok with the ticked ones in SelectedValues, unless none
	/// is ticked and the dialog has a message for that.
	/// </summary>
	public abstract class ChooseCheckBoxesBase<T> : DialogBase
	{
		readonly Dialog dlgChooseCheckBoxes;
		readonly List<KeyValuePair<T, CheckButton>> checkBoxes = new List<KeyValuePair<T, CheckButton>> ();
		/// <summary>A value the dialog leaves out of those it offers.</summary>
		protected readonly T excluded;

		public override Dialog DialogControl
		{
			get { return dlgChooseCheckBoxes; }
		}

		/// <summary>The ticked values, once OK was pressed; the values given at first before.</summary>
		public List<T> SelectedValues { get; private set; }

		protected abstract string Title { get; }

		/// <summary>What OK says when nothing is ticked; with none, nothing ticked is a valid answer.</summary>
		protected abstract string NoCheckBoxesSelectedMessage { get; }

		/// <summary>The values offered, each with its name.</summary>
		protected abstract IEnumerable<KeyValuePair<T, string>> GetAllValues ();

		protected ChooseCheckBoxesBase (IEnumerable<T> preSelected, T excluded)
		{
			this.excluded = excluded;
			SelectedValues = (preSelected ?? Enumerable.Empty<T> ()).ToList ();
			dlgChooseCheckBoxes = new Dialog { Name = "dlgChooseCheckBoxes", Title = Title, BorderWidth = 6 };
			var box = new VBox { Spacing = 2, BorderWidth = 6 };
			foreach (KeyValuePair<T, string> value in GetAllValues ()) {
				var check = new CheckButton (value.Value) { Active = SelectedValues.Contains (value.Key) };
				checkBoxes.Add (new KeyValuePair<T, CheckButton> (value.Key, check));
				box.PackStart (check, false, true, 0);
			}
			var scroll = new ScrolledWindow { HscrollbarPolicy = PolicyType.Never, VscrollbarPolicy = PolicyType.Automatic, HeightRequest = 300 };
			scroll.AddWithViewport (box);
			dlgChooseCheckBoxes.VBox.PackStart (scroll, true, true, 0);
			dlgChooseCheckBoxes.VBox.ShowAll ();
			dlgChooseCheckBoxes.AddButton (Translator.GetString ("Cancel"), ResponseType.Cancel).Name = "btnCancel";
			// Not a response button: OK answers only with a valid choice.
			var btnOK = new Button (Translator.GetString ("OK")) { Name = "btnOK" };
			btnOK.Clicked += btnOK_Clicked;
			dlgChooseCheckBoxes.ActionArea.PackStart (btnOK);
			btnOK.Show ();
			Initialize ();
		}

		void btnOK_Clicked (object sender, EventArgs e)
		{
			List<T> selected = checkBoxes.Where (c => c.Value.Active).Select (c => c.Key).ToList ();
			if (selected.Count == 0 && NoCheckBoxesSelectedMessage != null) {
				MessageError.ShowDialog (NoCheckBoxesSelectedMessage, ErrorSeverity.Warning);
				return;
			}
			SelectedValues = selected;
			dlgChooseCheckBoxes.Respond (ResponseType.Ok);
		}
	}

	/// <summary>The chooser of values kept as numbers, such as the flags of an enum.</summary>
	public abstract class ChooseCheckBoxesBase : ChooseCheckBoxesBase<long>
	{
		protected ChooseCheckBoxesBase (IEnumerable<long> preSelected) : base (preSelected, 0)
		{
		}
	}
}
