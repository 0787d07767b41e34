/*
 * Operation property editor for one string property, keyed by a resolved string, edited through a
 * text entry with autocomplete suggestions. It applies to every operation type except assembly and
 * stays out of the details grid. Initialize finds the operation's property with that key, or
 * creates and adds one, fills the entry from it and wires autocomplete once. After that, every
 * change to the entry writes straight into the property. The entry is created lazily by both
 * EditorWidget and Initialize, so either may run first.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation.Widgets;
[Mono.Addins.Extension("/Warehouse/Presentation/OperationPropertyEditor")]
internal sealed class StringOperationPropertyEditor : OperationPropertyEditor
{
    public override bool AppliesToDetailsGrid
    {
        get { return false; }
    }

    public override string Key
    {
        get { return StringResolver.ResolveString(-1290967397); }
    }

    public override string Name
    {
        // Name is the translated form of the very string used as Key.
        get { return Translator.GetString(StringResolver.ResolveString(-1290967397)); }
    }

    public override int Order
    {
        get { return 2; }
    }

    public override Gtk.Widget NameWidget
    {
        get
        {
            // A new left-aligned label is created on every read of this property.
            var lblName = new Gtk.Label(Translator.GetString(StringResolver.ResolveString(-1290967309)));
            lblName.Xalign = 0;
            lblName.Show();
            return lblName;
        }
    }

    public override Gtk.Widget EditorWidget
    {
        get
        {
            InitOwnControls();
            return entValue;
        }
    }

    public override bool CheckAvailableFor(OperationType operationType)
    {
        return operationType != OperationType.AssemblyOperation;
    }

    Warehouse.Business.Entities.OperationProperty operationProperty;
    Gtk.Entry entValue;
    Warehouse.Component.EntryAutoComplete<string> entPresentationAutoComplete;
    public override void Initialize(Warehouse.Presentation.WbpOperationBase wOperation, List<Gtk.Button> list)
    {
        InitOwnControls();

        // A found property with a null StringValue leaves whatever text the entry already holds.
        operationProperty = wOperation.Operation.Properties.FirstOrDefault(p => p.Key == StringResolver.ResolveString(-1290967397));
        if (operationProperty != null)
        {
            if (operationProperty.StringValue != null)
                entValue.Text = operationProperty.StringValue;
        }
        else
        {
            // The new property starts with only its Key set and is added at once. The operation
            // therefore carries it even if the user never types.
            operationProperty = new Warehouse.Business.Entities.OperationProperty
            {
                Key = StringResolver.ResolveString(-1290967397)
            };
            wOperation.Operation.Properties.Add(operationProperty);
        }

		// Autocomplete is built only on the first Initialize, so its suggestions come from the
		// first operation's type even if the editor is initialized again.
		if(entPresentationAutoComplete == null)
        {
            entPresentationAutoComplete = new EntryAutoComplete<string>(string.Empty){
                Entry = entValue,
                SourceModel = Warehouse.Business.Entities.OperationProperty.GetStringSuggestions(wOperation.Operation.OperationType, StringResolver.ResolveString(-1290967397))
            };
            // Setting the entry text fires Changed, which stores the chosen suggestion in the
            // property.
            entPresentationAutoComplete.Selected += (o, args) => { this.entValue.Text = args.SelectedEntity; };
        }  
    }

    void InitOwnControls()
    {
        // This guard keeps a single entry, so the Changed handler is attached only once.
        if (entValue != null)
            return;

        entValue = new Gtk.Entry();
        entValue.Changed += entValue_Changed;
        entValue.Show();
    }

    /// <summary>
    /// ConnectBefore runs this ahead of default handlers. operationProperty is assigned in
    /// Initialize, so Initialize must run before the entry's text can change.
    /// </summary>
    [GLib.ConnectBefore]
    void entValue_Changed(object sender, EventArgs e)
    {
        operationProperty.StringValue = entValue.Text;
    }
}
