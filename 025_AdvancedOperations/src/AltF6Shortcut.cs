/*
 * Add-in key shortcut that binds the main window's CustomizeToolbar action to Alt+F6 by default,
 * with a translated label, no parent and ordinal 1.
 */
using Gdk;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Component;

[Extension("/Warehouse/Component/KeyShortcuts")]
sealed class AltF6Shortcut : ICustomKeyShortcut
{
    public string Parent => string.Empty;

    public string Path => "MainWindow/CustomizeToolbar";

    public string Type => "Action";

    public string Label => Translator.GetString("CustomizeToolbar");

    public Gdk.Key DefaultKey => Gdk.Key.F6;

    public ModifierType DefaultModifier => KeyShortcuts.AltModifier;

    public int Ordinal => 1;
}
