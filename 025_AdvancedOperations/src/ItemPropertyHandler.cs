using System;
using System.Linq;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Component.ListView;
using Gtk;
using Warehouse.Presentation;
using Warehouse.Presentation.Widgets;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business.Devices;
using Warehouse.Business.Documents;

/// <summary>
/// Keeps one per-unit property entry on a detail for each unit of quantity.
/// </summary>
sealed class ItemPropertyHandler : ItemProperty
{
    public ItemPropertyHandler ()
    {
    }
    
    public static Guid PropertyGuid = new Guid (StringResolver.ResolveString (-1290944319));

    public override void AfterItemEvaluate (OperationDetail detail)
    {
        // Adds one per-unit entry when the detail has none, so the property is never missing after
        // evaluation.
        if(detail.Properties.All(p=>p.Key!=StringResolver.ResolveString(-1290943940)))
            detail.Properties.Add (new OperationProperty(){Key=StringResolver.ResolveString(-1290943940), SourceProperty=this});
    }

    public override bool AfterOperationCommit (OperationProperty property, Warehouse.Business.Operations.Operation operation, OperationDetail detail)
    {
        // For operation types above 2000, all per-unit entries are dropped and the commit is
        // reported as not applied.
        if(operation!=null&&(int)operation.OperationType>2000)
		{
			detail.Properties.RemoveAll((p) => p.Key==StringResolver.ResolveString(-1290943940));
            return false;
        }
        var dateProperty = detail.Properties.FirstOrDefault(op=>op.Key==StringResolver.ResolveString(-1290944261));
        if (dateProperty == null)
            return false;
        bool changed = false;
        int count = detail.Properties.Count(op => op.Key == StringResolver.ResolveString(-1290943940));
        // Works from the end so RemoveAt does not shift the entries still to be visited. Only
        // entries with a negative Id are removed, and only a removed entry lowers the count. For
        // example, quantity 2 with four unsaved entries gets trimmed to two; saved entries above
        // the quantity stay.
        for (int i = detail.Properties.Count - 1; i >= 0 && count > detail.Quantity; i--)
        {
            OperationProperty current = detail.Properties[i];
            if (current.Key == StringResolver.ResolveString(-1290943940) && current.Id<0)
            {
                detail.Properties.RemoveAt(i);
                count--;
                changed = true;
            }
        }
        // Adds entries until the count matches quantity; with quantity 3 and one entry, two are
        // added.
        for(;count<detail.Quantity;)
        {
            detail.Properties.Add(new OperationProperty() { Key = StringResolver.ResolveString(-1290943940), SourceProperty=this });
            count++;
            changed = true;
        }
        // After any change the date is not copied and false is returned.
        if (changed)
            return false;
        property.DateValue = dateProperty.DateValue;
        return true;
    }
}
