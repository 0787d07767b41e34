/*
 * Add-in operation property editor that is offered only for item-request operations. It appears in
 * neither the details grid nor the operation panel, and its Initialize does nothing. Its
 * contribution is therefore a key, a translated name and an order of 0.
 */
using System.Collections.Generic;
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
sealed class OperationTypeSpecificEditor : OperationPropertyEditor
{
    public OperationTypeSpecificEditor() : base()
	{
	}

    public override string Key {
        get {
            // The key is resolved again on every read rather than cached.
            return StringResolver.ResolveString(-1290990620);
        }
    }

    public override string Name {
        get {
            return Translator.GetString(StringResolver.ResolveString(-1290990608));
        }
    }
    
    public override bool AppliesToDetailsGrid {
        get {
            return false;
        }
    }
    
    public override bool AppliesToOperationPanel {
        get {
            return false;
        }
    }
    
    public override int Order {
    	get {
    		return 0;
        }
   	}

    public override bool CheckAvailableFor(OperationType operationType)
    {
        // Every operation type other than ItemRequest returns false.
        return operationType == OperationType.ItemRequest;
    }

    public override void Initialize(WbpOperationBase operation, List<Gtk.Button> buttons)
    {
    }
}
