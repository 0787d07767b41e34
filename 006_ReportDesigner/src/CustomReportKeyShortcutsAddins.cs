/*
 * Registers two customizable key shortcuts for the report designer. The first binds R with Shift
 * and the control modifier from KeyShortcuts to the designer action. The second binds F3 to
 * creating a new report and names the first one's Path as its Parent.
 */
using Gdk;

using Mono.Addins;

using Warehouse.Business;
using Warehouse.Component;

[Extension ("/Warehouse/Component/KeyShortcuts")]
internal sealed class ReportKeyShortcut : ICustomKeyShortcut
{
	public string Parent
	{
		get { return string.Empty; }
	}

	public string Path
	{
		get { return "ReportsActions/CustomReportDesigner"; }
	}

	public string Type
	{
		get { return "ReportsActions"; }
	}

	public string Label
	{
		get { return Translator.GetString ("Custom Report Designer..."); }
	}

	public Gdk.Key DefaultKey
	{
		get { return Gdk.Key.R; }
	}

	public Gdk.ModifierType DefaultModifier
	{
		get { return KeyShortcuts.ControlModifier | Gdk.ModifierType.ShiftMask; }
	}

	public int Ordinal
	{
		get { return -1; }
	}
}

[Extension ("/Warehouse/Component/KeyShortcuts")]
internal sealed class F3KeyShortcut : ICustomKeyShortcut
{
	public string Parent
	{
		get { return "ReportsActions/CustomReportDesigner"; }
	}

	public string Path
	{
		get { return "ReportsActions/CustomReportDesigner/NewCustomReport"; }
	}

	public string Type
	{
		// Type equals Parent, which is the designer shortcut's Path.
		get { return Parent; }
	}

	public string Label
	{
		get { return Translator.GetString ("Create New Report..."); }
	}

	public Gdk.Key DefaultKey
	{
		get { return Gdk.Key.F3; }
	}

	public Gdk.ModifierType DefaultModifier
	{
		// Zero is no modifier flags, so F3 alone is the default.
		get { return 0; }
	}

	public int Ordinal
	{
		get { return 2; }
	}
}
