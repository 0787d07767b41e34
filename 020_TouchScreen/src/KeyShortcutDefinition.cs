/*
 * Declares a key shortcut that is registered under the Mono.Addins key-shortcut extension path.
 * Its parent is "NewTouchScreenSale", its path is "Sales/DataFromParser" and its label is
 * translated. It defaults to Delete with no modifier and has ordinal 9.
 */
using System;
using System.Data;
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Reporting;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.OS;
using Warehouse.TouchScreen.Dialogs;
using Warehouse.Widgets;

[Mono.Addins.Extension("/Warehouse/Component/KeyShortcuts")]
sealed class KeyShortcutDefinition : ICustomKeyShortcut {

    public string Parent {
        get { return "NewTouchScreenSale"; }
    }

    public string Path {
        get { return "Sales/DataFromParser"; }
    }

    public string Type {
        // Type returns the same string as Parent.
        get { return Parent; }
    }

    public string Label {
        get { return Translator.GetString("Load sales from parser file"); }
    }

    public Gdk.Key DefaultKey {
        get {
            return Gdk.Key.Delete;
        }
    }

    public Gdk.ModifierType DefaultModifier {
        get {
            return Gdk.ModifierType.None;
        }
    }

    public int Ordinal {
        get {
            return 9;
        }
    }
}
