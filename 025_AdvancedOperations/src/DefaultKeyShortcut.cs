/*
 * Gives the entry reservation command a default shortcut of Shift+F6. With an empty Parent and
 * Ordinal 0, the shortcut is registered at the top level.
 */
using Gdk;
using Warehouse.Business;
using Warehouse.Component;

[Mono.Addins.Extension(Path = "/Warehouse/Component/KeyShortcuts")]
internal sealed class AdvancedOperationsDefaultKeyShortcut : ICustomKeyShortcut
{

	public AdvancedOperationsDefaultKeyShortcut()
	{ }

	public string Parent => string.Empty;

	public string Path => "Warehouse.AdvancedOperations.Gui/Commands/CommandEntryReservation";

	public string Type => "CommandEntryReservation";

	public string Label => Translator.GetString("Entry _reservations");

	public Key DefaultKey => Key.F6;

	public ModifierType DefaultModifier => ModifierType.ShiftMask;

	public int Ordinal => 0;

}
