/*
 * Edits the expiration (due-date) item property, registered as a Mono.Addins extension and hidden
 * from user selection. The editor is a horizontal box with an operator combo, a number entry and a
 * date entry. It is built lazily by boot() the first time EditorWidget or Load asks for it. Load,
 * Validate and Save each branch on the selected DateUnit. The six relative units use the number,
 * ExactTime uses the date, and the end-of-period units use neither. Save clears whichever value
 * does not apply, so a stored property never carries a stale number or date.
 */
using System;
using System.Collections.Generic;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Widgets;

/// <summary>
/// Registers this editor at the ItemPropertyEditor extension path.
/// </summary>
[Mono.Addins.Extension("/Warehouse/Presentation/ItemPropertyEditor")]
sealed class ItemPropertyValueEditor : ItemPropertyEditor
{
    HBox pnlEditor;
    ComboBox cboOperator;
    Entry txtValue, txtDate;

    /// <summary>
    /// Each key is a DateUnit cast to long. That key is what Save stores in IntValue, so the
    /// combo's order only affects display.
    /// </summary>
    readonly KeyValuePair<long, string>[] dataExpressions = {
        new KeyValuePair<long, string>((long)DueDateItemProperty.DateUnit.Minutes, Translator.GetString("Equal to")),
        new KeyValuePair<long, string>((long)DueDateItemProperty.DateUnit.Hours, Translator.GetString("Greater than")),
        new KeyValuePair<long, string>((long)DueDateItemProperty.DateUnit.Days, Translator.GetString("Not greater than")),
        new KeyValuePair<long, string>((long)DueDateItemProperty.DateUnit.Weeks, Translator.GetString("Lower than")),
        new KeyValuePair<long, string>((long)DueDateItemProperty.DateUnit.Months, Translator.GetString("Not lower than")),
        new KeyValuePair<long, string>((long)DueDateItemProperty.DateUnit.Years, Translator.GetString("Not equal to")),
        new KeyValuePair<long, string>((long)DueDateItemProperty.DateUnit.EndOfWeek, Translator.GetString("<No operation>")),
        new KeyValuePair<long, string>((long)DueDateItemProperty.DateUnit.EndOfMonth, Translator.GetString(StringResolver.ResolveString(-1290993022))),
        new KeyValuePair<long, string>((long)DueDateItemProperty.DateUnit.EndOfYear, Translator.GetString(StringResolver.ResolveString(-1290992918))),
        new KeyValuePair<long, string>((long)DueDateItemProperty.DateUnit.ExactTime, Translator.GetString("Date"))
    };

    public ItemPropertyValueEditor()
    {
    }

    public override Guid TypeId {
        // Binds this editor to properties whose type id is DueDateItemProperty's guid.
        get { return DueDateItemProperty.ItemPropertyGuid; }
    }

    public override bool UserSelectable {
        get { return false; }
    }

    public override string Name {
        get { return Translator.GetString("Expiration"); }
    }

    public override Widget NameWidget {
        get {
            // Each access builds a new, already shown label.
            Label widget = new Label(Translator.GetString("Selected"));
            widget.Xalign = 0f;
            widget.Show();
            return widget;
        }
    }

    // Build a controller at the first use
    public override Widget EditorWidget {
        get {
            // boot() runs only on the first access. Later calls return the same box.
            boot();
            return pnlEditor;
        }
    }

    // Build all items
    void boot()
    {
        // Makes boot() idempotent, since both EditorWidget and Load call it.
        if (pnlEditor != null)
            return;
        
        pnlEditor = new HBox() { Spacing = 2 };

        // Criteria
        cboOperator = new ComboBox();
        cboOperator.Load(dataExpressions);
        cboOperator.Changed += updateControls;
        pnlEditor.PackStart(cboOperator, false, true, 0);
        
        // Days input
        txtValue = new Entry() { WidthChars = 5, Xalign = 1f };
        pnlEditor.PackStart(txtValue, false, true, 0);

        // Date input
        txtDate = new Entry() { WidthChars = 12 };
        pnlEditor.PackStart(txtDate, false, true, 0);

        // ShowAll makes both entries visible at first. updateControls hides the ones that do not
        // apply.
        pnlEditor.ShowAll();
    }

    // Update text controls
    void updateControls(object o, EventArgs e)
    {
        // Both entries are hidden first, so EndOfWeek, EndOfMonth and EndOfYear end up showing no
        // entry at all.
        txtValue.Visible = false;
        txtDate.Visible = false;

        // The boxed key is unboxed as long first, matching dataExpressions' key type, and then
        // converted to DateUnit.
        switch ((DueDateItemProperty.DateUnit)(long)cboOperator.GetSelectedValue()) {
            case DueDateItemProperty.DateUnit.Minutes:
            case DueDateItemProperty.DateUnit.Hours:
            case DueDateItemProperty.DateUnit.Days:
            case DueDateItemProperty.DateUnit.Weeks:
            case DueDateItemProperty.DateUnit.Months:
            case DueDateItemProperty.DateUnit.Years:
                txtValue.Visible = true;
                txtValue.GrabFocus();
                break;
            case DueDateItemProperty.DateUnit.ExactTime:
                txtDate.Visible = true;
                txtDate.GrabFocus();
                break;
        }
    }

    // Load a property into the widget controls
    public override void Load(ItemProperty property)
    {
        boot();

        // Selected value
        if (property.IntValue.HasValue)
            cboOperator.SetSelection(property.IntValue.Value);
        else
            updateControls(null, null);

        // Entry value
        if (property.NumberValue.HasValue)
            txtValue.Text = property.NumberValue.Value.ToString();

        // Entry date
        if (property.DateValue.HasValue)
            txtDate.Text = BusinessDomain.GetFormattedDate(property.DateValue.Value);
    }

    // Validate controls contents
    public override bool Validate(ItemProperty property)
    {
        // A value is required with numeric comparisons
        double expirationValue;
        switch ((DueDateItemProperty.DateUnit)(long)cboOperator.GetSelectedValue()) {
            case DueDateItemProperty.DateUnit.Minutes:
            case DueDateItemProperty.DateUnit.Hours:
            case DueDateItemProperty.DateUnit.Days:
            case DueDateItemProperty.DateUnit.Weeks:
            case DueDateItemProperty.DateUnit.Months:
            case DueDateItemProperty.DateUnit.Years:

                // Relative units need a parsable value of at least 1. "3" passes, while "0.5" and
                // text that does not parse are rejected.
                if (!Number.TryParseExpression(txtValue.Text, out expirationValue) || expirationValue < 1d) {
                    MessageError.ShowDialog(Translator.GetString("Please enter a valid number of days."));
                    return false;
                }
                break;
                
            case DueDateItemProperty.DateUnit.ExactTime:
                
                // The value must be later than current day
                if (BusinessDomain.GetDateValue(txtDate.Text) < DateTime.Today.AddDays(1)) {
                    MessageError.ShowDialog(Translator.GetString("Please enter a future date to compare product expirations."));
                    return false;
                }
                break;
        }
        // End-of-period operators need no input and always pass.
        return true;
    }

    // Save the property controls
    public override void Save(ItemProperty property)
    {
        DueDateItemProperty.DateUnit operatorValue = (DueDateItemProperty.DateUnit)(long)cboOperator.GetSelectedValue();
        // The operator is stored whatever branch follows.
        property.IntValue = (long)operatorValue;
        
        switch (operatorValue) {
            case DueDateItemProperty.DateUnit.Minutes:
            case DueDateItemProperty.DateUnit.Hours:
            case DueDateItemProperty.DateUnit.Days:
            case DueDateItemProperty.DateUnit.Weeks:
            case DueDateItemProperty.DateUnit.Months:
            case DueDateItemProperty.DateUnit.Years:
                property.NumberValue = Number.ParseExpression(txtValue.Text);
                property.DateValue = null;
                break;
                
            case DueDateItemProperty.DateUnit.ExactTime:
                property.NumberValue = null;
                property.DateValue = BusinessDomain.GetDateValue(txtDate.Text);
                break;
                
            // Reached for EndOfWeek, EndOfMonth and EndOfYear, which store only the operator.
            default:
                property.NumberValue = null;
                property.DateValue = null;
                break;
        }
    }
}
