/*
 * Registers, as an add-in extension under the key-shortcuts path, a window-level shortcut for
 * selecting report model fields, defaulting to Delete with no modifier.
 */
using Mono.Addins;
using Warehouse.Business;
using Gdk;
using Warehouse.Component;

[Extension("/Warehouse/Component/KeyShortcuts")]
internal sealed class ReportShortcutProvider : ICustomKeyShortcut
{
    #region constructors
    public ReportShortcutProvider()
    {
    }
    #endregion

    #region ICustomKeyShortcut implementation

    public string Parent => "Window";

    public string Path => "/Report designer/Report model fields select";

    /// <summary>
    /// Type reuses Parent, so both read "Window".
    /// </summary>
    public string Type => Parent;

    public string Label => Translator.GetString("Report model fields select");

    public Key DefaultKey => Key.Delete;

    public ModifierType DefaultModifier => ModifierType.None;

    public int Ordinal => 3;

    #endregion
}
