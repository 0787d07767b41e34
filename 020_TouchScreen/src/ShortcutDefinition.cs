/*
 * Registers through the Mono.Addins key-shortcut extension path an entry at Edit.Collect, labelled
 * with the translated "Pay". It defaults to the control modifier plus Shift and K, with no parent,
 * type "Separator" and ordinal -1.
 */
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Component;

[Extension("/Warehouse/Component/KeyShortcuts")]
internal sealed class ShortcutDefinition : ICustomKeyShortcut
{
	public ShortcutDefinition()
	{
	}

	public string Parent => string.Empty;

	public string Path => "Edit.Collect";

	public string Type => "Separator";

	public string Label => Translator.GetString("Pay");

	public Gdk.Key DefaultKey => Gdk.Key.K;

	public Gdk.ModifierType DefaultModifier => KeyShortcuts.ControlModifier | Gdk.ModifierType.ShiftMask;

	public int Ordinal => -1;
}
