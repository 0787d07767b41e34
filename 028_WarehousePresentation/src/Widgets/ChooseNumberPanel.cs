using System;
using System.Globalization;
using Gtk;

namespace Warehouse.Presentation.Widgets
{
	/// <summary>
	/// A touch keypad for a number (or, where text is allowed, a code) typed into the entry it
	/// serves: its keys build the value, ValueChanged tells of each change and Enter is handed on.
	/// </summary>
	public class ChooseNumberPanel : Table
	{
		private readonly bool allowText;
		private readonly bool allowDecimal;
		private string value = string.Empty;
		private Entry valueWidget;

		public event EventHandler ValueChanged;
		public event EventHandler EnterClicked;

		/// <param name="owner">Not used by the panel; the callers hand none.</param>
		/// <param name="valueWidget">The entry the keypad types into (focused again after each key).</param>
		/// <param name="allowText">Whether the value is kept as typed (a code) rather than as a number.</param>
		/// <param name="showClear">Whether the keypad has a key that clears the value.</param>
		/// <param name="allowDecimal">Whether the keypad has a decimal point.</param>
		/// <param name="showEnter">Whether the keypad has an Enter key.</param>
		public ChooseNumberPanel (object owner, Entry valueWidget, bool allowText, bool showClear, bool allowDecimal, bool showEnter)
			: base (4, 4, true)
		{
			this.valueWidget = valueWidget;
			this.allowText = allowText;
			this.allowDecimal = allowDecimal;
			for (int digit = 1; digit <= 9; digit++)
				AddKey (digit.ToString (), (uint) ((digit - 1) % 3), (uint) ((9 - digit) / 3));
			AddKey ("0", 1, 3);
			if (allowDecimal)
				AddKey (CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, 0, 3);
			AddKey ("←", 3, 0);
			if (showClear)
				AddKey ("C", 3, 1);
			if (showEnter)
				AddKey ("↵", 3, 2);
		}

		private void AddKey (string label, uint column, uint row)
		{
			var key = new Button (label) { CanFocus = false };
			key.Clicked += (sender, args) => OnKey (label);
			Attach (key, column, column + 1, row, row + 1);
			key.Show ();
		}

		private void OnKey (string key)
		{
			switch (key) {
			case "↵":
				ClickEnter ();
				return;
			case "←":
				SetText (value.Length > 0 ? value.Substring (0, value.Length - 1) : value);
				break;
			case "C":
				SetText (string.Empty);
				break;
			default:
				if (!allowText && allowDecimal && !char.IsDigit (key [0]) && value.Contains (key))
					return;
				SetText (value + key);
				break;
			}
			valueWidget?.GrabFocus ();
		}

		private void SetText (string text)
		{
			value = text;
			ValueChanged?.Invoke (this, EventArgs.Empty);
		}

		public string GetString ()
		{
			return value;
		}

		/// <summary>Sets the value (null clears it).</summary>
		public void SetValue (double? number)
		{
			SetText (number?.ToString (CultureInfo.CurrentCulture) ?? string.Empty);
		}

		public void SetValueWidget (Entry entry)
		{
			valueWidget = entry;
		}

		public void VisibilityChanged (bool visible)
		{
			Visible = visible;
		}

		public void ClickEnter ()
		{
			EnterClicked?.Invoke (this, EventArgs.Empty);
		}
	}
}
