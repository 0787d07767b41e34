/*
 * Three-column GTK table that lays out option rows as a label, a 4-pixel spacer and the option's
 * input container. Until the first entry is added, it shows an italic placeholder label. The first
 * AddEntry removes that label, and every entry is also kept in a list for later reading.
 */
using System.Collections.Generic;
using Gtk;
using Warehouse.Business;
using Warehouse.Component;

internal sealed class OptionsTable : Table
{
	private readonly Label emptyLabel;
	private readonly List<ConfigurableOption> entries = new List<ConfigurableOption> ();
	/// <summary>
	/// Cleared by the first AddEntry, so the placeholder is removed only once.
	/// </summary>
	private bool isEmpty = true;

	public OptionsTable () : base (1, 3, false)
	{
		emptyLabel = new Label { Markup = (string) new PangoStyle { Italic = true, Text = Translator.GetString (LocalizedStrings.Get (1678794425), LocalizedStrings.Get (1678794018)) } };
		Attach (emptyLabel, 0, 3, NRows, NRows + 1, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 1);
	}

	/// <summary>
	/// Returns the live list, in the order the entries were added.
	/// </summary>
	public List<ConfigurableOption> GetEntries ()
	{
		return entries;
	}

	public ConfigurableOption AddEntry (ConfigurableOption entry)
	{
		entries.Add (entry);
		if (isEmpty) {
			Remove (emptyLabel);
			Resize (1, 3);
			isEmpty = false;
		}

		VBox spacer = new VBox { WidthRequest = 4 };
		// After Resize (1, 3), NRows is 1, so the first entry attaches at row 1. Each later entry
		// goes one row lower, because Attach grows the table as needed.
		uint row = NRows;
		Attach (entry.GetLabel (), 0, 1, row, row + 1, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 1);
		Attach (spacer, 1, 2, row, row + 1);
		Attach (entry.GetContainer (), 2, 3, row, row + 1, AttachOptions.Fill, AttachOptions.Fill, 0, 1);
		return entry;
	}
}
