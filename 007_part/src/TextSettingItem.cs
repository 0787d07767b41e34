/*
 * Single-line text editor for a setting; it validates the entry against the row's value type and
 * converts the entry text to that type.
 */
using System;
using Gtk;
using Warehouse.Business;

internal sealed class TextSettingItem : ParameterEditor
{
	private Entry entry;

	public TextSettingItem(Type type, string text)
		: base(type, text)
	{
		Initialize();
	}

	private void Initialize()
	{
		entry = new Entry();
		container.PackStart(entry, true, true, 1);
		// The label is built here because LabelledRow leaves it null until BuildLabel is called.
		BuildLabel();
	}

	public override bool Validate(bool selectInvalid, bool showMessage)
	{
		if (!IsValueProvided(valueType, entry.Text, showMessage))
		{
			if (selectInvalid)
			{
				// Selects all the entry's text so the user can retype the invalid input.
				entry.SelectRegion(0, entry.Text.Length);
			}
			return false;
		}
		return true;
	}

	public override void Reset()
	{
		entry.Text = string.Empty;
	}

	public override object GetValue()
	{
		// The conversion uses valueType, so an int row yields an int argument rather than text.
		return BusinessDomain.GetObjectValue(valueType, entry.Text);
	}
}
