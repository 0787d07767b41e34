using System;
using Gtk;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Data;

namespace Warehouse.Presentation.Dialogs
{
	/// <summary>
	/// Asks for a discount: a percent, or with valueMode an amount. OK answers Ok only for a number
	/// (or an arithmetic expression of numbers), and PercentDiscount or ValueDiscount then holds it.
	/// </summary>
	public class AddDiscount : DialogBase
	{
		protected Dialog dlgAddDiscount;
		protected Label lblValue;
		protected Entry txtValue;
		protected Button btnOK;
		protected Button btnCancel;
		readonly bool valueMode;
		readonly double amount;

		public override Dialog DialogControl
		{
			get { return dlgAddDiscount; }
		}

		public double? PercentDiscount { get; private set; }

		public double? ValueDiscount { get; private set; }

		/// <param name="valueMode">The discount is an amount, not a percent.</param>
		/// <param name="amount">The value the entry shows first.</param>
		public AddDiscount (bool valueMode, double amount)
		{
			this.valueMode = valueMode;
			this.amount = amount;
			Initialize ();
		}

		protected override void InitializeForm ()
		{
			dlgAddDiscount = new Dialog { Name = "dlgAddDiscount", BorderWidth = 6, Resizable = false };
			lblValue = new Label { Name = "lblValue", Xalign = 0 };
			txtValue = new Entry { Name = "txtValue", Text = Number.ToEditString (amount), ActivatesDefault = true };
			var hboValue = new HBox (false, 6) { BorderWidth = 6 };
			hboValue.PackStart (lblValue, false, false, 0);
			hboValue.PackStart (txtValue, true, true, 0);
			dlgAddDiscount.VBox.PackStart (hboValue, true, true, 0);
			dlgAddDiscount.VBox.ShowAll ();
			btnCancel = new Button { Name = "btnCancel" };
			btnCancel.Clicked += (o, args) => dlgAddDiscount.Respond (ResponseType.Cancel);
			btnOK = new Button { Name = "btnOK", CanDefault = true };
			btnOK.Clicked += btnOK_Clicked;
			dlgAddDiscount.ActionArea.PackStart (btnCancel);
			dlgAddDiscount.ActionArea.PackStart (btnOK);
			dlgAddDiscount.ActionArea.ShowAll ();
			dlgAddDiscount.Default = btnOK;
			base.InitializeForm ();
			InitializeFormStrings ();
		}

		protected override void InitializeFormStrings ()
		{
			base.InitializeFormStrings ();
			dlgAddDiscount.Title = Translator.GetString ("Discount");
			lblValue.SetText (valueMode ? Translator.GetString ("Value:") : Translator.GetString ("Percent:"));
			btnOK.Label = Translator.GetString ("OK");
			btnCancel.Label = Translator.GetString ("Cancel");
		}

		void btnOK_Clicked (object o, EventArgs args)
		{
			if (!Number.IsValidExpression (txtValue.Text)) {
				txtValue.SelectRegion (0, txtValue.Text.Length);
				txtValue.GrabFocus ();
				return;
			}

			double value = Number.ParseExpression (txtValue.Text);
			if (valueMode)
				ValueDiscount = value;
			else
				PercentDiscount = value;
			dlgAddDiscount.Respond (ResponseType.Ok);
		}
	}
}
