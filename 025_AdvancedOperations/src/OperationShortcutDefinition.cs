/*
 * Declares a custom key shortcut with an empty parent, whose path, type and translated label come
 * from resolved strings. Its default binding is Shift+F8 and its ordinal is 0.
 */
using Gdk;
using Warehouse.Business;
using Warehouse.Component;
[Mono.Addins.Extension("/Warehouse/Component/KeyShortcuts")]
internal sealed class OperationShortcutDefinition : ICustomKeyShortcut
{
    public string Parent
    {
        // An empty string, not null, is returned for the parent.
        get { return string.Empty; }
    }

    public string Path
    {
        get { return StringResolver.ResolveString(-1291007997); }
    }

    public string Type
    {
        get { return StringResolver.ResolveString(-1290995562); }
    }

    public string Label
    {
        get { return Translator.GetString(StringResolver.ResolveString(-1291008194)); }
    }

    public Key DefaultKey
    {
        get { return Key.F8; }
    }

    public ModifierType DefaultModifier
    {
        get { return ModifierType.ShiftMask; }
    }

    public int Ordinal
    {
        get { return 0; }
    }
}
