/*
 * Builds a labelled drop-down editor from a list of key/value choices and supplies static choice
 * lists for yes/no and several enums. The constructor loads the choices into the combo, packs it
 * into the inherited container and builds the label. Reset selects the first choice, and GetValue
 * returns the key of the current selection. Validate always accepts, because the user can only
 * pick an entry from the loaded list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Gtk;

using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Component;
using Warehouse.Data;

internal sealed class ComboParameter : ParameterEditor
{
	private readonly ComboBox combo;

	/// <summary>
	/// Initializes a new instance of the <see cref="ComboParameter"/> class.
	/// </summary>
	public ComboParameter(object choices, Type type, string label)
		: base(type, label)
	{
		combo = new ComboBox();
		// The choices argument is typed as object but cast to IEnumerable here, so passing a
		// non-enumerable throws InvalidCastException during construction.
		GtkExtensions.Load(combo, (System.Collections.IEnumerable) choices, LocalizedStrings.od(1678792732), LocalizedStrings.od(1678790875), true);
		((Box) container).PackStart(combo, true, true, 1);
		BuildLabel();
	}

	public override bool Validate(bool markInvalid, bool ignoreErrors)
	{
		return true;
	}

	public override void Reset()
	{
		// Index 0 is the first loaded choice; with BooleanChoices that is the false/NO pair.
		GtkExtensions.SetSelection(combo, 0);
	}

	public override object GetValue()
	{
		return GtkExtensions.GetSelectedValue(combo);
	}

	public static KeyValuePair<bool, string>[] BooleanChoices()
	{
		// False comes first, so Reset on a yes/no combo selects NO.
		return new KeyValuePair<bool, string>[]
			{
				new KeyValuePair<bool, string>(false, Translator.GetString("NO")),
				new KeyValuePair<bool, string>(true, Translator.GetString("YES"))
			};
	}

	public static KeyValuePair<int, string>[] FiscalTaxGroupChoices()
	{
		// Each enum member becomes a pair of its numeric value and its untranslated member name.
		// Unboxing with (int) only works for int-backed enums; any other underlying type throws
		// InvalidCastException.
		return Enum.GetValues(typeof(FiscalPrinterTaxGroup)).Cast<object>()
			.Select(value => new KeyValuePair<int, string>((int) value, value.ToString())).ToArray();
	}

	public static KeyValuePair<int, string>[] PaymentTypeChoices()
	{
		return Enum.GetValues(typeof(BasePaymentType)).Cast<object>()
			.Select(value => new KeyValuePair<int, string>((int) value, value.ToString())).ToArray();
	}

	public static KeyValuePair<int, string>[] BarcodeTypeChoices()
	{
		return Enum.GetValues(typeof(BarcodeType)).Cast<object>()
			.Select(value => new KeyValuePair<int, string>((int) value, value.ToString())).ToArray();
	}

	public static KeyValuePair<int, string>[] TextAlignChoices()
	{
		return Enum.GetValues(typeof(DriverBase.TextAlign)).Cast<object>()
			.Select(value => new KeyValuePair<int, string>((int) value, value.ToString())).ToArray();
	}
}
