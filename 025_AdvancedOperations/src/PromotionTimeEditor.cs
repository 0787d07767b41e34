/*
 * Supplies the hour:minute editor for a Promotion's minimum transaction time property. Initialize
 * must run before either spin button changes, because the change handler writes into the property
 * that Initialize finds or creates on the parent operation. The widgets are built lazily and only
 * once, whether EditorWidget or Initialize is reached first. Each spin change rewrites the
 * property's DateValue on a fixed day, so only the time of day carries meaning.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Gtk;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Widgets;

[Extension("/Warehouse/Presentation/OperationPropertyEditor")]
internal sealed class PromotionTimeEditor : OperationPropertyEditor
{
    private HBox hbox;
    private SpinButton spinHour;
    private SpinButton spinMinute;

    /// <summary>
    /// Initialize points this at the operation's existing property or at a newly added one.
    /// HandleTimeDataChanged writes through this reference, so it stays null until Initialize runs.
    /// </summary>
    private OperationProperty mimimumTransactionTimeProperty;

    public PromotionTimeEditor()
    {
    }

    public override bool AppliesToDetailsGrid { get { return false; } } 
    public override string Key         { get { return OperationPropertyKey.MinimumTransactionTime; } }
    public override string Name        { get { return Translator.GetString(OperationPropertyKey.MinimumTransactionTime); } }
    public override int Order          { get { return 0; } }
    public override Widget NameWidget  { 
        get
        {
            Label nameLabel = new Label(Translator.GetString("Minimum transaction time"));
            nameLabel.Xalign = 0;
            nameLabel.Show();
            return nameLabel;
        }
    }

    public override Widget EditorWidget
    {
        get
        {
            CreateEditorWidgetWhenDoesntExist();
            return hbox;
        }
    }

    public override bool CheckAvailableFor(OperationType o)
    {
        // Returns true only for Promotion; this is the only thing the editor's
        // availability depends on.
        return o == OperationType.Promotion;
    }

    public override void Initialize(WbpOperationBase aParent, List<Button> aFooterButtons)
    {
        CreateEditorWidgetWhenDoesntExist();
        // FirstOrDefault yields null when the operation has no such property, which sends control
        // to the else branch that adds one.
        mimimumTransactionTimeProperty = aParent.Operation.Properties.FirstOrDefault(p => p.Key == OperationPropertyKey.MinimumTransactionTime);
      
        if (null != mimimumTransactionTimeProperty)
        {
            // If the property exists but its DateValue is null, the spin buttons are left as they
            // are.
            if (mimimumTransactionTimeProperty.DateValue != null)
           {
                var date = mimimumTransactionTimeProperty.DateValue.Value;
                spinHour.Value = date.Hour;
                spinMinute.Value = date.Minute;
            }
        }
        else
        {
            mimimumTransactionTimeProperty = new OperationProperty{ Key = OperationPropertyKey.MinimumTransactionTime};
            aParent.Operation.Properties.Add(mimimumTransactionTimeProperty);

            // A new property starts at the current business time. Setting the spin values raises
            // ValueChanged when the value actually changes, and that event is what writes the time
            // into the new property.
            var date = BusinessDomain.Now;
            spinHour.Value = date.Hour;
            spinMinute.Value = date.Minute;
        }
    }
    
    private void CreateEditorWidgetWhenDoesntExist()
    {
        // Both EditorWidget and Initialize call this method, so the guard keeps a second set of
        // widgets from being built.
        if (null != hbox)
        {
            return;
        }
        
        hbox = new HBox { Spacing = 1 };
        
        spinHour = new SpinButton(0, 23, 1 ) { Numeric = true, WidthChars = 2, Alignment = 1 };
        spinHour.ValueChanged += HandleTimeDataChanged;
        hbox.PackStart(spinHour, false, true, 0);
        
        hbox.PackStart(new Label(":"), false, true, 0);
        
        spinMinute = new SpinButton(0, 59, 1 ) { Numeric = true, WidthChars = 2, Alignment = 1};
        spinMinute.ValueChanged += HandleTimeDataChanged;
        hbox.PackStart(spinMinute, false, true, 0);

        hbox.ShowAll();
    }

    private void HandleTimeDataChanged(object sender, EventArgs e)
    {
        // The date part is the same constant on every call, so picking 14 and 30 stores 14:30:00
        // on that fixed day. Seconds are always zero.
        mimimumTransactionTimeProperty.DateValue = new DateTime(2000, 1, 1, spinHour.ValueAsInt, spinMinute.ValueAsInt, 0);
    }
}
