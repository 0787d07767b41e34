/*
 * Edits the template name of a CRM activity document config in a dialog loaded from a local Glade
 * layout. InitializeForm sets icons, translated strings and the entry text from the config. Save
 * validates that the name is not blank, writes the trimmed text back into the same config object
 * and closes with Ok. Cancel closes without touching the config. GetConfig hands the object back
 * to the caller.
 */
using System;
using Gtk;
using Warehouse.AdvancedOperations.Business.CRM;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

sealed class CrmActivityDocumentDialog : DialogBase
{
    [Glade.Widget] Dialog dlgEditNewCrmActivityDocument;
    [Glade.Widget] Label lblTemplateName;
    [Glade.Widget] Entry txtTemplateName;
    [Glade.Widget] Button btnSave;
    [Glade.Widget] Button btnCancel;

    private CrmActivityDocumentConfig config;

    public CrmActivityDocumentDialog(CrmActivityDocumentConfig docConfig)
    {
        // A null argument is replaced by a fresh config, so InitializeFormData and SaveData never
        // dereference null.
        this.config = docConfig ?? new CrmActivityDocumentConfig();
        Initialize();
    }

    public override Dialog DialogControl
    {
        get { return dlgEditNewCrmActivityDocument; }
    }

    protected override void InitializeForm()
    {
        // The layout must load first, because it binds the widget fields that every later step
        // uses.
        ComponentHelper.LoadLocalGlade(this, StringResolver.ResolveString(-1290974761), StringResolver.ResolveString(-1290974869));

        dlgEditNewCrmActivityDocument.Icon = FormHelper.LoadImage(StringResolver.ResolveString(-1290935490)).Pixbuf;
        btnSave.SetChildImage(FormHelper.LoadImage(StringResolver.ResolveString(-1290942948)));
        btnCancel.SetChildImage(FormHelper.LoadImage(StringResolver.ResolveString(-1290942871)));
 
        base.InitializeForm();

        InitializeFormStrings();
        
        InitializeFormData();
    }

    protected override void InitializeFormStrings()
    {
        base.InitializeFormStrings();
        dlgEditNewCrmActivityDocument.Title = Translator.GetString(StringResolver.ResolveString(-1290974905));
        lblTemplateName.SetText(Translator.GetString(StringResolver.ResolveString(-1290971484)));
        btnSave.SetChildLabelText(Translator.GetString(StringResolver.ResolveString(-1290943061)));
        btnCancel.SetChildLabelText(Translator.GetString(StringResolver.ResolveString(-1290943042)));
    }

    private void InitializeFormData()
    {
        // A config with no template name shows an empty entry instead of failing.
        txtTemplateName.Text = config.TemplateName ?? string.Empty;
       
    }
   
    private void btnSave_Click(object sender, EventArgs e)
    {
        // On a failed check the method returns without responding, so the dialog stays open for
        // correction.
        if (!ValidateInput())
            return;
        SaveData();
        dlgEditNewCrmActivityDocument.Respond(ResponseType.Ok);  
    }
    
    private void btnCancel_Click(object sender, EventArgs e)
    {
        dlgEditNewCrmActivityDocument.Respond(ResponseType.Cancel);  
    }
    
    private bool ValidateInput()
    {
        // A whitespace-only name such as "   " counts as empty and is rejected.
        if (string.IsNullOrWhiteSpace(txtTemplateName.Text))
        {
            MessageError.ShowDialog (Translator.GetString(StringResolver.ResolveString(-1290971471)), ErrorSeverity.Information);
            txtTemplateName.GrabFocus();
            return false;
        }
        return true;
    }

    private void SaveData()
    {
        // This mutates the instance passed to the constructor, so the caller's object changes too;
        // " Letter " is stored as "Letter".
        config.TemplateName = txtTemplateName.Text.Trim();
    }

    public CrmActivityDocumentConfig GetConfig()
    {
        return config;
    }
}
