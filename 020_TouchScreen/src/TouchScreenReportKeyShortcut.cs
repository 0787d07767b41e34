/*
 * Registers, as a Mono.Addins key shortcut extension, the payments by card report entry with a
 * default of Shift plus the button control modifier and P.
 */
using System;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Component;

[Extension("/Warehouse/Component/KeyShortcuts")]
sealed class TouchScreenReportKeyShortcut : ICustomKeyShortcut
{
    public TouchScreenReportKeyShortcut()
    {
    }

    public string Parent
    {
        get { return StringDecoder.Decode(-56751326); }
    }

    public string Path
    {
        get {
            // The path is the parent path with "/paymentsByCard" appended.
            return string.Format("{0}/paymentsByCard", Parent);
        }
    }

    public string Type
    {
        get { return StringDecoder.Decode(-56739615); }
    }

    public string Label
    {
        // Read through Translator on each access rather than cached.
        get { return Translator.GetString("paymentsByCard"); }
    }

    public Gdk.Key DefaultKey
    {
        get { return Gdk.Key.P; }
    }

    public Gdk.ModifierType DefaultModifier
    {
        get { return KeyShortcuts.ButtonControlModifier | Gdk.ModifierType.ShiftMask; }
    }

    public int Ordinal
    {
        get { return 2; }
    }
}
