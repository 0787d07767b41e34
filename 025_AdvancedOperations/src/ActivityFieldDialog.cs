using System;
using System.Collections.Generic;
using System.Linq;
using Glade;
using Gtk;
using Mono.Addins;
using Warehouse.AdvancedOperations.Business.CRM;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Preview;
using Warehouse.Presentation.Widgets;

// ------------------------------------------------------------
// ActivityFieldDialog
// Diálogo local (glade embebido) para crear/editar un campo de actividad CRM.
// ------------------------------------------------------------
internal sealed class ActivityFieldDialog : DialogBase
{
    [Widget] private Dialog   dlgEditNewCrmActivityField;
    [Widget] private Label    lblLabel;
    [Widget] private Entry    txtLabel;
    [Widget] private Label    lblFieldType;
    [Widget] private ComboBox cboFieldType;
    [Widget] private CheckButton chkIsRequired;
    [Widget] private Label    lblDefaultValue;
    [Widget] private Entry    txtDefaultValue;
    [Widget] private Label    lblDropdownValues;
    [Widget] private Button   btnDropdownValues;
    [Widget] private Label    lblGroupLabel;
    [Widget] private Entry    txtGroupLabel;
    [Widget] private Label    lblTargetEntity;
    [Widget] private ComboBox cboTargetEntity;
    [Widget] private Label    lblTargetPropertyKey;
    [Widget] private Entry    txtTargetPropertyKey;
    [Widget] private Button   btnSave;
    [Widget] private Button   btnCancel;

    private CrmActivityFieldDefinition fieldDefinition;
    private string[] phDropdownValues;

    // Sección dinámica de campos de detalle
    private Label      phDetailFieldsSectionLabel;
    private HBox       phDetailFieldsRowBox;
    private VBox       phDetailFieldsVBox;
    private CheckButton chkDetailProduct;
    private CheckButton chkDetailQty;
    private CheckButton chkDetailPrice;
    private CheckButton chkDetailDiscount;
    private CheckButton chkDetailNote;

    public ActivityFieldDialog(CrmActivityFieldDefinition fieldDefinition)
    {
        // A null argument means a new field; the dialog then edits and returns a fresh definition.
        this.fieldDefinition = fieldDefinition ?? new CrmActivityFieldDefinition();
        Initialize();
    }

    public override Dialog DialogControl => dlgEditNewCrmActivityField;

    protected override bool SaveDialogSettings => false;

    // ----------------------------------------------------------
    protected override void InitializeForm()
    {
        ComponentHelper.LoadLocalGlade(this, "EditNewCrmActivityField.glade", "Warehouse.AdvancedOperations");
        dlgEditNewCrmActivityField.Icon = FormHelper.LoadImage("GenericIcon.png").Pixbuf;

        btnSave.SetChildImage(FormHelper.LoadImage("Apply.20.png"), null);
        btnCancel.SetChildImage(FormHelper.LoadImage("generic_cancel.20.png"), null);

        base.InitializeForm();
        InitializeFormStrings();
        InitializeFieldTypeCombo();
        InitializeTargetEntityCombo();
        LoadExistingValues();
        // The detail section restores its checkboxes from the definition, so it must be built
        // after the definition is known and before visibility is computed.
        BuildPhDetailFieldsSection();

        // Handlers are attached after the existing values are loaded, so setting the initial combo
        // selection does not trigger the change logic; UpdateSectionVisibility is then called once
        // explicitly.
        cboFieldType.Changed  += CboFieldType_Changed;
        btnDropdownValues.Clicked += OnDropdownValuesClicked;
        btnSave.Clicked       += OnSaveClicked;
        btnCancel.Clicked     += (o, a) => dlgEditNewCrmActivityField.Respond(ResponseType.Cancel);

        UpdateSectionVisibility();
    }

    protected override void InitializeFormStrings()
    {
        base.InitializeFormStrings();
        dlgEditNewCrmActivityField.Title = Translator.GetString("Edit / New CRM activity field");
        lblLabel.SetText(Translator.GetString("Label:"));
        lblFieldType.SetText(Translator.GetString("Field type:"));
        chkIsRequired.Label = Translator.GetString("Is required");
        lblDefaultValue.SetText(Translator.GetString("Default value:"));
        lblDropdownValues.SetText(Translator.GetString("Dropdown values:"));
        lblGroupLabel.SetText(Translator.GetString("Group label:"));
        lblTargetEntity.SetText("Entidad destino:");
        lblTargetPropertyKey.SetText("Clave de propiedad destino:");
        btnSave.SetChildLabelText(Translator.GetString("_Save"), false);
        btnCancel.SetChildLabelText(Translator.GetString("_Cancel"), false);
    }

    // ----------------------------------------------------------
    private void InitializeFieldTypeCombo()
    {
        var store = new ListStore(typeof(string), typeof(int));
        foreach (CrmFieldType type in Enum.GetValues(typeof(CrmFieldType)))
        {
            store.AppendValues(type.ToString(), (int)type);
        }
        cboFieldType.Model = store;

        var renderer = new CellRendererText();
        cboFieldType.PackStart(renderer, true);
        cboFieldType.AddAttribute(renderer, "text", 0);
    }

    private void InitializeTargetEntityCombo()
    {
        var store = new ListStore(typeof(string), typeof(int));
        foreach (CrmTargetEntity entity in Enum.GetValues(typeof(CrmTargetEntity)))
        {
            store.AppendValues(entity.ToString(), (int)entity);
        }
        cboTargetEntity.Model = store;

        var renderer = new CellRendererText();
        cboTargetEntity.PackStart(renderer, true);
        cboTargetEntity.AddAttribute(renderer, "text", 0);
    }

    private void LoadExistingValues()
    {
        txtLabel.Text              = fieldDefinition.Label              ?? string.Empty;
        chkIsRequired.Active       = fieldDefinition.IsRequired;
        txtDefaultValue.Text       = fieldDefinition.DefaultValue       ?? string.Empty;
        // The array is shared with the definition, but the save path assigns a new or null array,
        // so the dialog editor never mutates it in place.
        phDropdownValues           = fieldDefinition.DropdownValues;
        UpdateDropdownButtonLabel();
        txtGroupLabel.Text         = fieldDefinition.GroupLabel         ?? string.Empty;
        txtTargetPropertyKey.Text  = fieldDefinition.TargetPropertyKey  ?? string.Empty;

        // Select current field type in combo
        cboFieldType.Active = (int)fieldDefinition.FieldType;
        // Select current target entity in combo
        cboTargetEntity.Active = (int)fieldDefinition.TargetEntity;
    }

    // ----------------------------------------------------------
    // Build the detail fields section
    private void BuildPhDetailFieldsSection()
    {
        phDetailFieldsSectionLabel = new Label();
        phDetailFieldsSectionLabel.SetText(Translator.GetString("Campos de detalle a mostrar:"));
        phDetailFieldsSectionLabel.Xalign = 0f;

        phDetailFieldsVBox = new VBox(false, 2);

        chkDetailProduct = new CheckButton(Translator.GetString("Producto"));
        phDetailFieldsVBox.PackStart(chkDetailProduct, false, false, 0);
        chkDetailProduct.Show();

        chkDetailQty = new CheckButton(Translator.GetString("Cantidad"));
        phDetailFieldsVBox.PackStart(chkDetailQty, false, false, 0);
        chkDetailQty.Show();

        chkDetailPrice = new CheckButton(Translator.GetString("Precio unitario"));
        phDetailFieldsVBox.PackStart(chkDetailPrice, false, false, 0);
        chkDetailPrice.Show();

        chkDetailDiscount = new CheckButton(Translator.GetString("Importe de descuento"));
        phDetailFieldsVBox.PackStart(chkDetailDiscount, false, false, 0);
        chkDetailDiscount.Show();

        chkDetailNote = new CheckButton(Translator.GetString("Nota de línea"));
        phDetailFieldsVBox.PackStart(chkDetailNote, false, false, 0);
        chkDetailNote.Show();

        var dialogBox = dlgEditNewCrmActivityField.VBox;
        phDetailFieldsRowBox = new HBox(false, 8);
        var labelAlignment = new Alignment(0f, 0f, 0f, 0f);
        labelAlignment.LeftPadding = 4u;
        labelAlignment.Add(phDetailFieldsSectionLabel);
        phDetailFieldsSectionLabel.Show();
        phDetailFieldsRowBox.PackStart(labelAlignment, false, false, 0);
        labelAlignment.Show();
        phDetailFieldsRowBox.PackStart(phDetailFieldsVBox, false, false, 0);
        phDetailFieldsVBox.Show();
        dialogBox.PackStart(phDetailFieldsRowBox, false, false, 2);
        // The section is inserted as the third child of the dialog's content box so it sits among
        // the glade-defined rows instead of after the action area.
        dialogBox.ReorderChild(phDetailFieldsRowBox, 2);
        phDetailFieldsRowBox.Show();

        // Restaurar estado guardado
        CrmItemDetailFields detailFields = fieldDefinition.ItemDetailFields;
        chkDetailProduct.Active  = (detailFields & CrmItemDetailFields.Product)        != 0;
        chkDetailQty.Active      = (detailFields & CrmItemDetailFields.Quantity)       != 0;
        chkDetailPrice.Active    = (detailFields & CrmItemDetailFields.UnitPrice)      != 0;
        chkDetailDiscount.Active = (detailFields & CrmItemDetailFields.DiscountAmount) != 0;
        chkDetailNote.Active     = (detailFields & CrmItemDetailFields.Note)           != 0;
    }

    // Show/hide sections based on selected field type
    private void CboFieldType_Changed(object sender, EventArgs e)
    {
        UpdateSectionVisibility();
    }

    private void UpdateSectionVisibility()
    {
        TreeIter iter;
        // With no active row the dialog behaves as single-line text, so the dropdown and detail
        // sections stay hidden.
        CrmFieldType fieldType = CrmFieldType.SingleLineText;
        if (cboFieldType.GetActiveIter(out iter))
        {
            // Column 1 of the model holds the enum value as int; column 0 is only the display
            // text.
            fieldType = (CrmFieldType)(int)cboFieldType.Model.GetValue(iter, 1);
        }

        bool phDropdownVisible = fieldType == CrmFieldType.Dropdown;
        bool phDetailVisible   = fieldType == CrmFieldType.ItemDetail;

        lblDropdownValues.Visible = phDropdownVisible;
        btnDropdownValues.Visible = phDropdownVisible;

        // Mostrar la sección dinamica de pprops del item solo en campos de tipo itemdetail
        if (phDetailFieldsRowBox != null)
        {
            phDetailFieldsRowBox.Visible = phDetailVisible;
        }

        // Clear dropdown values when switching away from Dropdown type
        if (!phDropdownVisible && phDropdownValues != null)
        {
            phDropdownValues = null;
            UpdateDropdownButtonLabel();
        }
    }

    // Opens the values editor with one value per line, pre-filled if already set
    private void OnDropdownValuesClicked(object sender, EventArgs e)
    {
        string currentText = ((phDropdownValues != null && phDropdownValues.Length != 0)
            ? string.Join("\n", phDropdownValues)
            : string.Empty);

        using (var dialog = new ChooseMessage(currentText))
        {
            dialog.DialogControl.Title = Translator.GetString("Valores de lista (un valor por línea)");
            if (dialog.Run() != ResponseType.Ok)
            {
                return;
            }
            // Trimming first means input made only of blank lines becomes empty and clears the
            // list.
            string message = dialog.Message.Trim();
            if (string.IsNullOrEmpty(message))
            {
                phDropdownValues = null;
            }
            else
            {
                // Lines may end in a carriage return; the per-item Trim below removes it, and
                // entries that were only spaces are then dropped.
                phDropdownValues = message.Split(new char[1] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < phDropdownValues.Length; i++)
                {
                    phDropdownValues[i] = phDropdownValues[i].Trim();
                }
                phDropdownValues = Array.FindAll(phDropdownValues, (string o) => o.Length > 0);
                // An all-blank list is stored as null, never as an empty array, so "no values" has
                // one representation.
                if (phDropdownValues.Length == 0)
                {
                    phDropdownValues = null;
                }
            }
            UpdateDropdownButtonLabel();
        }
    }

    private void UpdateDropdownButtonLabel()
    {
        if (phDropdownValues == null || phDropdownValues.Length == 0)
        {
            btnDropdownValues.Label = Translator.GetString("Sin valores definidos...", Environment.NewLine);
            return;
        }
        var labels = new string[phDropdownValues.Length];
        for (int i = 0; i < phDropdownValues.Length; i++)
        {
            (string, string) tuple = CrmActivityFieldDefinition.ParseDropdownEntry(phDropdownValues[i]);
            string label = tuple.Item2;
            labels[i] = label;
        }
        string text = string.Join(" | ", labels);
        // Long summaries are cut to 47 characters plus "...", 50 in total; a 60-character join
        // shows its first 47.
        if (text.Length > 50)
        {
            text = text.Substring(0, 47) + "...";
        }
        btnDropdownValues.Label = text;
    }

    private void OnSaveClicked(object sender, EventArgs e)
    {
        // On failed validation the dialog stays open and the definition is left untouched.
        if (!ValidateInput())
        {
            return;
        }
        // Values are written into the definition only on a successful save; Cancel leaves it
        // unchanged.
        SaveChanges();
        dlgEditNewCrmActivityField.Respond(ResponseType.Ok);
    }

    private bool ValidateInput()
    {
        if (string.IsNullOrWhiteSpace(txtLabel.Text))
        {
            MessageError.ShowDialog(Translator.GetString("Debe indicar una etiqueta para el campo."), ErrorSeverity.Error, null, MessageButtons.Ok);
            txtLabel.GrabFocus();
            return false;
        }
        return true;
    }

    private void SaveChanges()
    {
        fieldDefinition.Label                = txtLabel.Text.Trim();
        fieldDefinition.IsRequired           = chkIsRequired.Active;
        fieldDefinition.DefaultValue         = txtDefaultValue.Text.Trim();
        fieldDefinition.GroupLabel           = txtGroupLabel.Text.Trim();
        fieldDefinition.TargetPropertyKey    = txtTargetPropertyKey.Text.Trim();
        fieldDefinition.DropdownValues       = phDropdownValues;

        TreeIter phIter;
        if (cboFieldType.GetActiveIter(out phIter))
        {
            fieldDefinition.FieldType = (CrmFieldType)(int)(object)cboFieldType.Model.GetValue(phIter, 1);
        }

        if (cboTargetEntity.GetActiveIter(out phIter))
        {
            fieldDefinition.TargetEntity = (CrmTargetEntity)(int)(object)cboTargetEntity.Model.GetValue(phIter, 1);
        }

        // Line-item columns are kept only for ItemDetail fields; any other type clears them to
        // None so stale flags never persist.
        if (fieldDefinition.FieldType == CrmFieldType.ItemDetail)
        {
            CrmItemDetailFields detailFields = CrmItemDetailFields.None;
            if (chkDetailProduct.Active)  detailFields |= CrmItemDetailFields.Product;
            if (chkDetailQty.Active)      detailFields |= CrmItemDetailFields.Quantity;
            if (chkDetailPrice.Active)    detailFields |= CrmItemDetailFields.UnitPrice;
            if (chkDetailDiscount.Active) detailFields |= CrmItemDetailFields.DiscountAmount;
            if (chkDetailNote.Active)     detailFields |= CrmItemDetailFields.Note;
            fieldDefinition.ItemDetailFields = detailFields;
        }
        else
        {
            fieldDefinition.ItemDetailFields = CrmItemDetailFields.None;
        }
    }

    /// <summary>Returns the edited field definition after the dialog is accepted.</summary>
    public CrmActivityFieldDefinition GetFieldDefinition() => fieldDefinition;
}
