using System;
using Glade;
using Gtk;
using Warehouse.Business;
using Warehouse.Component;

namespace Warehouse.Presentation.Dialogs
{
	/// <summary>Asks for a whole number: OK answers Ok only when the text is one, and GetInteger then gives it.</summary>
	public class ChooseNumber : DialogBase
	{
		[Widget] protected Dialog dlgChooseNumber;
		[Widget] protected Label lblNumber;
		[Widget] protected Entry txtNumber;
		[Widget] protected Button btnOK;
		[Widget] protected Button btnCancel;
		int number;
		double value;
		readonly bool allowNegative = true;
		readonly bool allowDecimal;

		public override Dialog DialogControl
		{
			get { return dlgChooseNumber; }
		}

		public ChooseNumber ()
		{
			Initialize ();
		}

		/// <summary>A whole number (GetInteger), negative only where allowed, starting from <paramref name="initialValue"/>.</summary>
		public ChooseNumber (double? initialValue, bool allowNegative)
			: this (initialValue, allowNegative, false, null, null)
		{
		}

		/// <summary>
		/// The touch screen's form: a number, negative and with a fraction only where allowed,
		/// starting from <paramref name="initialValue"/> or <paramref name="text"/>, its texts in the
		/// language given.
		/// </summary>
		public ChooseNumber (double? initialValue, bool allowNegative, bool allowDecimal, string language, string text)
		{
			this.allowNegative = allowNegative;
			this.allowDecimal = allowDecimal;
			using (new TranslationContext (language))
				Initialize ();
			txtNumber.Text = initialValue?.ToString (System.Globalization.CultureInfo.CurrentCulture) ?? text ?? string.Empty;
		}

		protected override void InitializeForm ()
		{
			FormHelper.LoadGladeXML ("Dialogs.ChooseNumber.glade", "dlgChooseNumber").Autoconnect (this);
			btnOK.SetChildImage (FormHelper.LoadImage ("Icons.Ok24.png"));
			btnCancel.SetChildImage (FormHelper.LoadImage ("Icons.Cancel24.png"));
			dlgChooseNumber.Default = btnOK;
			base.InitializeForm ();
			InitializeFormStrings ();
		}

		protected override void InitializeFormStrings ()
		{
			base.InitializeFormStrings ();
			dlgChooseNumber.Title = Translator.GetString ("Number");
			lblNumber.SetText (Translator.GetString ("Number:"));
			btnOK.SetChildLabelText (Translator.GetString ("OK"));
			btnCancel.SetChildLabelText (Translator.GetString ("Cancel"));
		}

		public int GetInteger ()
		{
			return number;
		}

		public double GetNumber ()
		{
			return value;
		}

		void btnOK_Clicked (object o, EventArgs args)
		{
			bool valid = allowDecimal ? double.TryParse (txtNumber.Text.Trim (), out value) : int.TryParse (txtNumber.Text.Trim (), out number);
			if (!allowDecimal)
				value = number;
			if (!valid || value < 0 && !allowNegative) {
				txtNumber.SelectRegion (0, txtNumber.Text.Length);
				txtNumber.GrabFocus ();
				return;
			}
			dlgChooseNumber.Respond (ResponseType.Ok);
		}

		void btnCancel_Clicked (object o, EventArgs args)
		{
			dlgChooseNumber.Respond (ResponseType.Cancel);
		}
	}
}
