/*
 * Lays out parameter editors in a three-column grid: label, a 4-pixel spacer and the editor
 * widget. An italic placeholder label spans all three columns until the first row is added. The
 * editors are kept in insertion order for callers and for AllRowsValid. The file also defines a
 * command table with three text settings.
 */
using System.Collections.Generic;
using System.Linq;

using Gtk;

using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Data;

internal sealed class NumericCommand : DeviceCommandTable
{
	/// <summary>
	/// Initializes a new instance of the <see cref="NumericCommand"/> class.
	/// </summary>
	public NumericCommand()
		: base(DeviceCommands.ExceedOrDeficitInCache)
	{
		AddSetting(new TextSettingItem(typeof(double), Translator.GetString("InCash")));
		AddSetting(new TextSettingItem(typeof(string), Translator.GetString("ExcDfPropNo")));
		AddSetting(new TextSettingItem(typeof(string), Translator.GetString("ExcDfDocNo")));
	}
}

internal sealed class ParameterTable : Table
{
	private readonly Label emptyLabel;
	private readonly List<ParameterEditor> rows = new List<ParameterEditor>();
	/// <summary>
	/// True while the placeholder is attached; the first AddRow sets it to false, and nothing sets
	/// it back.
	/// </summary>
	private bool isEmpty = true;

	/// <summary>
	/// Initializes a new instance of the <see cref="ParameterTable"/> class.
	/// </summary>
	public ParameterTable()
		: base(1, 3, false)
	{
		emptyLabel = new Label
		{
			Markup = (string) new PangoStyle
			{
				Italic = true,
				Text = Translator.GetString(LocalizedStrings.od(1678794425), LocalizedStrings.od(1678794370))
			}
		};
		// NRows is 1 here, so the placeholder is attached at row index 1, which grows the table to
		// two rows.
		Attach(emptyLabel, 0, 3, NRows, NRows + 1, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 1);
	}

	public List<ParameterEditor> GetRows()
	{
		// Returns the live list itself, so rows added to it directly skip the layout in AddRow.
		return rows;
	}

	public ParameterEditor AddRow(ParameterEditor row)
	{
		rows.Add(row);
		if (isEmpty)
		{
			Remove(emptyLabel);
			// Shrinks the table back to a single row after the placeholder is removed, so the next
			// attach starts at row index 1.
			Resize(1, 3);
			isEmpty = false;
		}

		VBox spacer = new VBox { WidthRequest = 4 };
		// Each row is attached at the current row count, which grows the table by one row per
		// call.
		uint top = NRows;
		Attach(row.GetLabel(), 0, 1, top, top + 1, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 1);
		Attach(spacer, 1, 2, top, top + 1);
		Attach(row.GetContainer(), 2, 3, top, top + 1, AttachOptions.Fill, AttachOptions.Fill, 0, 1);
		return row;
	}

	public bool AllRowsValid()
	{
		// Each row is validated with markInvalid and ignoreErrors both true, and All stops at the
		// first row that returns false.
		return rows.All(row => row.Validate(true, true));
	}
}
