/*
 * Registers a Mono.Addins key shortcut labelled "Collect money" at path /Alt+C/C, bound by default
 * to the control modifier plus Shift+T.
 */
using Gdk;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Component;

[Extension ("/Warehouse/Component/KeyShortcuts")]
sealed class ControlTKeyShortcut : ICustomKeyShortcut
{
	public string Parent => string.Empty;
	public string Path => "/Alt+C/C";
	public string Type => nameof (ControlTKeyShortcut);
	public string Label => Translator.GetString ("Collect money");
	public Key DefaultKey => Key.T;
	public ModifierType DefaultModifier => KeyShortcuts.ControlModifier | ModifierType.ShiftMask;
	public int Ordinal => -1;
}
