/*
 * Registers an add-in keyboard shortcut that shows the search bar, filed under the "Advanced"
 * group with the label "Search" and bound to F9 by default.
 */
using Gdk;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Data;

[Extension("/Warehouse/Component/KeyShortcuts")]
internal sealed class CustomKeyShortcutProvider : ICustomKeyShortcut
{
    public string Parent => "Advanced";
    public string Path => "Advanced/ShowSearchBar";
    public string Type => Parent;
    public string Label => Translator.GetString("Search");
    public Key DefaultKey => Key.F9;
    /// <summary>
    /// On macOS the default also needs the Mod5 modifier; on every other platform F9 alone triggers
    /// it.
    /// </summary>
    public ModifierType DefaultModifier => PlatformHelper.Platform == PlatformTypes.MacOSX ? ModifierType.Mod5Mask : ModifierType.None;
    public int Ordinal => 1;
}
