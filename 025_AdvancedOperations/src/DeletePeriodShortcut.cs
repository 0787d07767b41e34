using Gdk;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Component;
using Key = Gdk.Key;

[Extension("/Warehouse/Component/KeyShortcuts")]
internal sealed class DeletePeriodShortcut : ICustomKeyShortcut
{
    public DeletePeriodShortcut() { }

    public string Parent { get { return string.Empty; } }
    public string Path { get { return AdvancedOperationsAddin.Name + ":DeletePeriod"; } }
    public string Type { get { return "View"; } }
    public string Label { get { return Translator.GetString("Delete period..."); } }
    public Key DefaultKey { get { return Key.T; } }
    public ModifierType DefaultModifier { get { return KeyShortcuts.ControlModifier; } }
    public int Ordinal { get { return -1; } }
}
