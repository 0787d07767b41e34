/*
 * Add-in key shortcut that binds the main window's OpenDrawer action to Shift+F11 by default, with
 * a translated label, no parent and ordinal -1.
 */
using Gdk;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Component;

[Extension("/Warehouse/Component/KeyShortcuts")]
sealed class ShiftF11Shortcut : ICustomKeyShortcut
{
    public string Parent => string.Empty;

    public string Path => "MainWindow/OpenDrawer";

    public string Type => "Action";

    public string Label => Translator.GetString("OpenCashDrawer");

    public Key DefaultKey => Key.F11;

    public ModifierType DefaultModifier => ModifierType.ShiftMask;

    public int Ordinal => -1;
}
