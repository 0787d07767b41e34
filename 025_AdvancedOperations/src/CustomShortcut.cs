using Warehouse.Component;
using Gdk;
using System;

using Mono.Addins;
using Warehouse.Business;

/// <summary>
/// Defines a configurable key shortcut.
/// </summary>
[Extension("/Warehouse/Component/KeyShortcuts")]
internal sealed class CustomShortcut : ICustomKeyShortcut
{
    #region ICustomKeyShortcut Members

    /// <summary>
    /// An empty parent places the shortcut at the top level of its group.
    /// </summary>
    public string Parent
    {
        get { return String.Empty; }
    }

    /// <summary>
    /// The path of the shortcut:
    /// </summary>
    public string Path
    {
        // This path is the key under which the shortcut's binding is stored; changing it detaches
        // bindings already saved.
        get { return "Source/Business/Source/KeyShortcuts/LockScreen"; }
    }

    /// <summary>
    /// The type of the shortcut.
    /// </summary>
    public string Type
    {
        get { return "Advanced Operations"; }
    }

    /// <summary>
    /// The label of the shortcut.
    /// </summary>
    public string Label
    {
        get { return Translator.GetString("Lock Screen"); }
    }

    /// <summary>
    /// The default key of the shortcut.
    /// </summary>
    public Key DefaultKey
    {
        get { return Key.F6; }
    }

    /// <summary>
    /// The modifier of the shortcut.
    /// </summary>
    public ModifierType DefaultModifier
    {
        // Zero means no modifier, so F6 alone triggers the lock by default.
        get { return 0; }
    }

    /// <summary>
    /// The ordinal of the action in the 
    /// shortcuts list.
    /// </summary>
    public int Ordinal
    {
        get { return 0; }
    }

    #endregion
}
