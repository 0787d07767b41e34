/*
 * Operation-panel editor for an operation's status, kept as the integer value of a keyed operation
 * property. Initialize finds or creates that property and selects the matching status in the
 * combo. The combo is created lazily, only once, and its Changed handler writes the selected value
 * back into the property. The editor is available for every operation type and is excluded from
 * the details grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Widgets;
using Gtk;
using Warehouse.Component;

[Extension ("/Warehouse/Presentation/OperationPropertyEditor")]
sealed class StatusOperationPropertyEditor : OperationPropertyEditor
{
    /// <summary>
    /// Set by Initialize; OnStatusChanged writes into it.
    /// </summary>
    private OperationProperty property;
    private Gtk.ComboBox statusCombo;
    public StatusOperationPropertyEditor() : base()
	{
	}
    public override bool AppliesToDetailsGrid { get { return false; } }
    public static string GetEditorKey ()
    {
        return StringResolver.ResolveString(-1290950468);
    }
    public override string Key
    {
        get { return GetEditorKey (); }
    }

    public override string Name
    {
        get { return Translator.GetString(StringResolver.ResolveString(-1290950468)); }
    }

    public override int Order
    {
    	get { return 1; }
   	}

    public override Widget NameWidget
   	{
   		get {
				// Each read builds and shows a new label.
				var label = new Label(Translator.GetString(StringResolver.ResolveString(-1290941011)));
				label.Xalign = 0;
				label.Show ();
            return label;
        }
  	}

    public override Widget EditorWidget
	{
		get {
            EnsureComboBox();
            return statusCombo;
		}
	}

    public override bool CheckAvailableFor(OperationType operationType)
    {
        return true;
    }

    public override void Initialize(WbpOperationBase operation, List<Gtk.Button> buttons)
    {
        EnsureComboBox();
        // A missing property is created and attached without a value, so the combo keeps its
        // loaded default selection.
        property = operation.Operation.Properties.FirstOrDefault(a=>a.Key==StringResolver.ResolveString(-1290950468));
        if (property == null)
        {
            property = new OperationProperty() { Key = StringResolver.ResolveString(-1290950468) };
            operation.Operation.Properties.Add(property);
            return;
        }
        if(property.IntValue.HasValue)
        {
            // A stored status missing from the list gives index -1, which falls back to the first
            // entry.
            var index = Translator.GetAllOperationStatuses().IndexOf(kv => kv.Key == property.IntValue);
            statusCombo.SetSelection(index >= 0 ? index : 0);
        }
    }
    private void EnsureComboBox()
    {
        // The guard keeps one combo and one Changed subscription, however often the editor widget
        // or Initialize is requested.
        if (statusCombo != null)
            return;
        statusCombo = new Gtk.ComboBox();
        statusCombo.Load(Translator.GetAllOperationStatuses(), StringResolver.ResolveString(-1290942980), StringResolver.ResolveString(-1290942986));
        statusCombo.Changed += OnStatusChanged;
        statusCombo.Show();
    }

    [GLib.ConnectBefore]
    private void OnStatusChanged(object sender, EventArgs e)
    {
        // The selection is written to the property immediately, cast to a nullable int.
        property.IntValue=(int?)statusCombo.GetSelectedValue();
    }
}
