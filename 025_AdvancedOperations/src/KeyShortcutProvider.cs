/*
 * Registers a door-open shortcut, Alt+F8 by default, at the LogOpenApplication path with no
 * parent, under the advanced operations type.
 */
using Gdk;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Component;
using KeyShortcuts = Warehouse.Component.KeyShortcuts;

[Extension("/Warehouse/Component/KeyShortcuts")]
internal sealed class AdvancedOperationsKeyShortcutProvider : ICustomKeyShortcut
{
    public string Parent => string.Empty;
    public string Path => "LogOpenApplication";
    public string Type => "Warehouse.AdvancedOperations";
    public string Label => Translator.GetString("Door control - Open door");
    public Key DefaultKey => Key.F8;
    public ModifierType DefaultModifier => KeyShortcuts.AltModifier;
    public int Ordinal => 20;
}
