/*
 * Add-in key shortcut that binds the main window's InvoiceACash action to Alt+F7 by default, with
 * a translated label, no parent and ordinal -1.
 */
using Gdk;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Component;

[Extension("/Warehouse/Component/KeyShortcuts")]
sealed class AltF7Shortcut : ICustomKeyShortcut
{
    public string Parent => string.Empty;

    public string Path => "MainWindow/InvoiceACash";

    public string Type => "Action";

    public string Label => Translator.GetString("InvoiceCash");

    public Gdk.Key DefaultKey => Gdk.Key.F7;

    public ModifierType DefaultModifier => KeyShortcuts.AltModifier;

    public int Ordinal => -1;
}
