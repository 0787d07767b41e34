/*
 * Registers a keyboard shortcut through the add-in extension point for key shortcuts, bound to
 * Alt+Ctrl+F8 by default. The host reads these properties to file the entry under its path, label
 * it and apply it in global and child windows.
 */
using Gdk;
using static Warehouse.AdvancedOperations.Business.Configuration;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Presentation.Dialogs;
using static Warehouse.Component.KeyShortcuts;

[Mono.Addins.Extension("/Warehouse/Component/KeyShortcuts")]
internal sealed class AltControlF8Shortcut : ICustomKeyShortcut
{

    #region ICustomKeyShortcut Members

    public string Parent
    {
        get { return string.Empty; }
    }

    public string Path
    {
        get { return "AdvancedOperations/Global/SelectCashDraw"; }
    }

    public string Type
    {
        get { return "GlobalAndChildWindows"; }
    }

    public string Label
    {
        get { return Translator.GetString("Open cash drawer"); }
    }

    public Key DefaultKey { get; } = Key.F8;

    public ModifierType DefaultModifier
    {
        // The two flags are OR-ed together, so the default binding needs both Alt and Control
        // held.
        get { return AltModifier | ControlModifier; }
    }

    public int Ordinal { get; } = 20;

    #endregion
}
