/*
 * Registers a fixed keyboard shortcut that opens ClientSyncInitiatorWindow for server data
 * synchronization. Every value is a constant returned by a property.
 */
using Gdk;
using Mono.Addins;
using Warehouse.Component;

[Extension("/Warehouse/Component/KeyShortcuts")]
internal sealed class KeyShortcutProvider : ICustomKeyShortcut
{
    #region Constructors

    public KeyShortcutProvider()
    {
    }

    #endregion

    #region Properties

    public string Parent
    {
        get { return string.Empty; }
    }

    public string Path
    {
        get { return "server_data_synchronization"; }
    }

    public string Type
    {
        get { return "ClientSyncInitiatorWindow"; }
    }

    public string Label
    {
        get { return "Server data synchronization"; }
    }

    public Key DefaultKey
    {
        get { return Key.I; }
    }

    public ModifierType DefaultModifier
    {
        // The control modifier is taken from KeyShortcuts and combined with Shift, giving that
        // modifier plus Shift plus I.
        get { return KeyShortcuts.ControlModifier | ModifierType.ShiftMask; }
    }

    public int Ordinal { get { return -1; } }

    #endregion
}
