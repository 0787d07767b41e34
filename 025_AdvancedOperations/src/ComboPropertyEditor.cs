/*
 * Supplies the editor for the custom item property registered under CustomItemProperty's type id:
 * a combo box offering the numbers 1 to 15, built once and then reused. The host reads NameWidget
 * and EditorWidget. Load copies a stored positive IntValue into the selection, and Save writes the
 * selected key back into the property.
 */
using System;
using System.Collections.Generic;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component;

[Extension("/Warehouse/Presentation/ItemPropertyEditor")]
internal sealed class ComboPropertyEditor : Warehouse.Presentation.Widgets.ItemPropertyEditor {
    Gtk.ComboBox _comboBox;

    public ComboPropertyEditor() {
    }

    public override Guid TypeId => CustomItemProperty.PropertyTypeId;

    public override string Name => Translator.GetString(StringResolver.ResolveString(-1290992332));

    public override Gtk.Widget NameWidget {
        get {
            var label = new Gtk.Label(Translator.GetString(StringResolver.ResolveString(-1290992363)));
            label.Xalign = 0;
            label.Show();
            return label;
        }
    }

    public override Gtk.Widget EditorWidget {
        get {
            CreateComboBox();

            return _comboBox;
        }
    }

    /// <summary>
    /// Builds the combo on first use. EditorWidget and Load both call this, so either may run
    /// first. Later calls return early and keep the same widget and its selection.
    /// </summary>
    void CreateComboBox() {
        if (_comboBox != null)
            return;

        // Each key is also its shown text, so key 3 appears as "3".
        var types = new List<KeyValuePair<long, string>>();
        for (var i = 1; i <= 15; i++)
            types.Add(new KeyValuePair<long, string>(i, i.ToString()));

        _comboBox = new Gtk.ComboBox();
        _comboBox.Load(types, StringResolver.ResolveString(-1290942980), StringResolver.ResolveString(-1290942986), true);
        _comboBox.Show();
    }

    public override void Load(ItemProperty property) {
        CreateComboBox();
        // A null, zero or negative value leaves the combo at its initial selection.
        if (property.IntValue != null && property.IntValue > 0)
            _comboBox.SetSelection(property.IntValue.Value);
    }

    public override void Save(ItemProperty property) {
        // Stores the selected key, cast to long, as the property's integer value.
        property.IntValue = (long)_comboBox.GetSelectedValue();
    }
}
