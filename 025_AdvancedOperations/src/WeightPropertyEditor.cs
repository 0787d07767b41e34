/*
 * Provides the weight editor for items: a name label and one row holding a weight entry and a
 * whole-percent tolerance entry. The row is built once on first use and reused. Load fills it from
 * an ItemWeightProperty, Validate checks the typed text and Save writes it back. Save parses
 * without its own checks, so it is meant to follow a Validate that returned true.
 */
using System;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Widgets;

[Mono.Addins.Extension("/Warehouse/Presentation/ItemPropertyEditor")]
internal sealed class WeightPropertyEditor : ItemPropertyEditor
{
    private Gtk.HBox editorBox;
    private Gtk.Entry weightEntry;
    private Gtk.Entry toleranceEntry;

    public WeightPropertyEditor()
    {
    }

    public override Guid TypeId => ItemWeightProperty.StaticTypeId;

    public override bool UserSelectable => true;

    public override string Name => Translator.GetString("Weight");

    public override Widget NameWidget
    {
        get
        {
            // A new label is created on every access, unlike the editor row.
            var nameLabel = new Label(Translator.GetString("Weight"));
            nameLabel.Xalign = 0.0F;
            nameLabel.Show();
            return nameLabel;
        }
    }

    public override Widget EditorWidget
    {
        get
        {
            InitializeWidgets();
            return editorBox;
        }
    }

    private void InitializeWidgets()
    {
        // This guard builds the widgets only once, so EditorWidget and Load work on the same
        // entries.
        if (editorBox != null) { return; }
        var editor = this;
        var box = new HBox();
        box.Spacing = 2;
        editor.editorBox = box;
        weightEntry = new Entry { WidthChars = 5, Xalign = 1.0F };
        editorBox.PackStart(weightEntry, false, true, 0U);
        // A 6-pixel empty label acts as a spacer between weight and tolerance.
        editorBox.PackStart(new Label(string.Empty) { WidthRequest = 6 }, false, true, 0U);
        var toleranceBox = editorBox;
        var toleranceLabel = new Label(Translator.GetString("Tolerance") + ":");
        toleranceLabel.Xalign = 0.0F;
        toleranceBox.PackStart(toleranceLabel, false, true, 0U);
        toleranceEntry = new Entry { WidthChars = 3, Xalign = 1.0F };
        editorBox.PackStart(toleranceEntry, false, true, 0U);
        var percentBox = editorBox;
        var percentLabel = new Label("%");
        percentLabel.Xalign = 0.0F;
        percentBox.PackStart(percentLabel, false, true, 0U);
        editorBox.ShowAll();
    }

    public override void Load(ItemProperty itemProperty)
    {
        InitializeWidgets();
        var weightProperty = (ItemWeightProperty)itemProperty;
        weightEntry.Text = weightProperty.Weight.ToString();
        toleranceEntry.Text = weightProperty.Tolerance.ToString();
    }

    /// <summary>
    /// The entries must already exist, from EditorWidget or Load. Weight must evaluate to a
    /// positive number; tolerance must be a whole number from 0 to 100. For example 2.5 and 10
    /// pass, while weight 0 or tolerance 10.5 fail. Only the first problem is shown.
    /// </summary>
    public override bool Validate(ItemProperty itemProperty)
    {
        double value;
        if (!Number.TryParseExpression(weightEntry.Text, out value) || value <= 0)
        {
            MessageError.ShowDialog(Translator.GetString("Invalid weight value"));
            return false;
        }
        else if (!Number.TryParseExpression(toleranceEntry.Text, out value) || value < 0 || value > 100 || !Number.IsWhole(value))
        {
            MessageError.ShowDialog(Translator.GetString("Invalid tolerance value"));
            return false;
        }

        return true;
    }

    public override void Save(ItemProperty itemProperty)
    {
        var weightProperty = (ItemWeightProperty)itemProperty;
        weightProperty.Weight = Number.ParseExpression(weightEntry.Text);
        // The cast would truncate a fraction, but Validate has already required a whole value.
        weightProperty.Tolerance = (int)Number.ParseExpression(toleranceEntry.Text);
    }
}
