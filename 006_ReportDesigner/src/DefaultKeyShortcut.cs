using System;
using Gdk;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.ReportDesigner;

/// <summary>
/// Atajos de teclado personalizado.
/// </summary>
[Mono.Addins.Extension("/Warehouse/Component/KeyShortcuts")]
internal sealed class DefaultKeyShortcut : ICustomKeyShortcut
{
    /// <summary>
    /// Padre.
    /// </summary>
    public string Parent
    {
        get { return ReportDesignerHelper.AppName; }
    }

    /// <summary>
    /// Ruta.
    /// </summary>
    public string Path
    {
        get { return ReportDesignerHelper.FullAppName; }
    }

    /// <summary>
    /// Tipo
    /// </summary>
    public string Type
    {
        // The shortcut type is the same value as Parent, the report designer's app name.
        get { return Parent; }
    }

    /// <summary>
    /// Indetificador de etiqueta traducible.
    /// </summary>
    public string Label
    {
        // FullAppName is the translation key and AppName is passed as the second argument.
        get { return Translator.GetString(ReportDesignerHelper.FullAppName, ReportDesignerHelper.AppName); }
    }

    /// <summary>
    /// Tecla registradas por defecto.
    /// </summary>
    public Key DefaultKey
    {
        // F2 with no modifier is only the default binding, and this registration lets it be
        // reassigned.
        get { return Key.F2; }
    }

    /// <summary>
    /// Modificador registrado por defecto.
    /// </summary>
    public ModifierType DefaultModifier
    {
        get { return ModifierType.None; }
    }

    /// <summary>
    /// Orden (desde 1 hasta n).
    /// </summary>
    public int Ordinal
    {
        // The ordinal counts up from 1, so this entry is the first in its group.
        get { return 1; }
    }
}
