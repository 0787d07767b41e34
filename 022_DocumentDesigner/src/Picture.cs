/*
 * PictureEditor is a Glade-built property editor for a Picture component. The image comes from one
 * of three sources: a file attached to the owning form, a binary data field, or a named resource.
 * It also sets a size mode. Rebuild fills every combo box before selecting the component's current
 * values, so those values can be matched against the loaded items. Each source combo's change
 * handler writes its value to the component and, when the value is non-blank, resets the other two
 * combos to the empty entry. Browse picks a bitmap, and AttachFile stores it as a form attachment
 * before reloading the file list.
 */
using Gtk;
using Pango;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Licensing;
using Warehouse.Component;
using Warehouse.Component.Documenting;
using Warehouse.DocumentDesigner;
using Warehouse.Data;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.OS;

sealed class PictureEditor : ComponentBinding<Warehouse.Component.Documenting.Picture>
{
    [Glade.Widget]
    Gtk.Table tablePicture;
    [Glade.Widget]
    RadioButton rbnFile;
    [Glade.Widget]
    ComboBox cboFile;
    [Glade.Widget]
    Button btnBrowse;
    [Glade.Widget]
    RadioButton rbnSourceResource;
    [Glade.Widget]
    ComboBox cboSourceResource;
    [Glade.Widget]
    RadioButton rbnResource;
    [Glade.Widget]
    ComboBox cboResource;
    [Glade.Widget]
    Label lblSizeMode;
    [Glade.Widget]
    ComboBox cboSizeMode;

    public PictureEditor()
    {
        ComponentHelper.LoadLocalGlade(this, "", "");
        // Labels the Glade-bound widgets, so it must run after the layout is loaded.
        SetEditorTexts();
    }

    public override Widget GetWidget()
    {
        return tablePicture;
    }

    public override void Rebuild()
    {
        LoadFiles();
        LoadResources();
        LoadSourceResources();

        cboFile.SetSelection(GetComponent().FileName);
        cboSourceResource.SetSelection(GetComponent().SourceResource);
        cboResource.SetSelection(GetComponent().Resource);

        // Picks the radio button by precedence: source resource, then resource, then file; a
        // component with both SourceResource and Resource set shows the source-resource option.
        if (!string.IsNullOrEmpty(GetComponent().SourceResource))
            rbnSourceResource.Active = true;
        else if (!string.IsNullOrWhiteSpace(GetComponent().Resource))
            rbnResource.Active = true;
        else
            rbnFile.Active = true;

        // Lists every SizeMode value under a translated name; GetSizeModeName throws for any value
        // without a case, so a new enum member needs one there.
        cboSizeMode.Load(Enum.GetValues(typeof(SizeMode)).Cast<SizeMode>().Select(e => new KeyValuePair<string, SizeMode>(GetSizeModeName(e), e)));
        cboSizeMode.SetSelection(GetComponent().SizeMode);
    }

    static string GetSizeModeName(SizeMode e)
    {
        switch (e)
        {
            case SizeMode.Fit: return Translator.GetString("Fit");
            case SizeMode.FitBest: return Translator.GetString("Fit Best");
            case SizeMode.Normal: return Translator.GetString("Normal");
            case SizeMode.Stretch: return Translator.GetString("Stretch");
            default: throw new ArgumentOutOfRangeException("e");
        }
    }

    void SetEditorTexts()
    {
        rbnFile.Label = Translator.GetString("File");
        rbnSourceResource.Label = Translator.GetString("Source resource");
        rbnResource.Label = Translator.GetString("Resource");

        btnBrowse.Label = "_Browse";
        lblSizeMode.SetText(Translator.GetString("Size Mode"));
    }

    /// <summary>
    /// Attachments are keyed by bare file name, so two paths ending in the same name share one
    /// entry. The owning form is the top-most component itself or a Section's ParentForm; with
    /// neither, nothing is attached.
    /// </summary>
    void AttachFile(string filePath)
    {
        string fileName = Path.GetFileName(filePath);
        var root = GetComponent().TopMost;
        var form = root as Form;
        if (form == null && root is Section)
            form = ((Section)root).ParentForm;
        if (form == null)
            return;

        // if file already exists, ask the user whether to overwrite it
        if (form.Attachments.Any(e => e.Key == fileName)
            && Message.ShowDialog(Translator.GetString("File already exists"), string.Empty, string.Format(Translator.GetString("File '{0}' already exists.\n'Yes' to overwrite\n'No' to save as a new file(suffixed with timestamp)"), fileName), "Icons.Question32.png", MessageButtons.YesNo) != ResponseType.Yes)
            return;

        FormAttachment attachment;
        try
        {
            // A file that fails to load as a bitmap raises here; the error is shown and the method
            // returns before the attachment list is touched.
            attachment = Picture.GetAttachment(filePath, new PixbufBitmap());
        }
        catch (Exception e)
        {
            MessageError.ShowDialog(string.Format(Translator.GetString("Failed to attach file '{0}'.\nPlease make sure that it is a valid bitmap format."), fileName), Warehouse.Data.ErrorSeverity.Error, e, MessageButtons.Ok);
            return;
        }

        // An existing entry with the same name is replaced in place, keeping its position;
        // otherwise the attachment is appended.
        int attachmentIndex = form.Attachments.FindIndex(e => e.Key == fileName);
        if (attachmentIndex >= 0)
            form.Attachments[attachmentIndex] = attachment;
        else
            form.Attachments.Add(attachment);

        // Reloads so the new name appears in the list before it is selected.
        LoadFiles();
        cboFile.SetSelection(fileName);
    }

    void LoadFiles()
    {
        // The first item has an empty key labelled [Clear]; choosing it sets the bound value to
        // empty.
        var items = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>(string.Empty, Translator.GetString("[Clear]")) };

        var root = GetComponent().TopMost;
        var form = root as Form;
        if (form == null && root is Section)
            form = ((Section)root).ParentForm;

        if (form != null)
            items.AddRange(form.Attachments.Select(e => new KeyValuePair<string, string>(e.Key, e.Key)).OrderBy(e => e.Key));
        cboFile.Load(items);
        cboFile.SetEllipsize(EllipsizeMode.End);
    }

    void LoadResources()
    {
        var items = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>(string.Empty, Translator.GetString("[Clear]")) };
        // Shows the text after the last ';' when the name contains one, e.g. "a;b;c" is shown as
        // "c"; names without ';' are shown whole. Items are sorted by the shown text.
        items.AddRange(Picture.ResourceSources
            .Select(e => new KeyValuePair<string, string>(e, e.Split(';').Length > 1 ? e.Split(';').Last() : e))
            .OrderBy(e => e.Value));
        cboResource.Load(items);
        cboResource.SetEllipsize(EllipsizeMode.End);
    }

    void LoadSourceResources()
    {
        List<KeyValuePair<string, string>> sources, columns;
        // Only binary-data fields are offered; the column list is not used.
        BuildFieldOptions(out sources, out columns, FormMemberType.BinaryData);

        cboSourceResource.Load(sources);
        cboSourceResource.SetEllipsize(EllipsizeMode.End);
    }

    #region EventHandlers

    void cboFile_Changed(object sender, EventArgs e)
    {
        // The value is written even when empty, so [Clear] empties FileName and leaves the other
        // sources alone.
        GetComponent().FileName = (string)cboFile.GetSelectedValue();
        if (string.IsNullOrWhiteSpace(GetComponent().FileName))
            return;

        rbnFile.Active = true;
        cboSourceResource.SetSelection(string.Empty);
        cboResource.SetSelection(string.Empty);
    }

    void cboSourceResource_Changed(object sender, EventArgs e)
    {
        // Same pattern as the file combo: store first, and switch sources only for a non-blank
        // value.
        GetComponent().SourceResource = (string)cboSourceResource.GetSelectedValue();
        if (string.IsNullOrWhiteSpace(GetComponent().SourceResource))
            return;

        rbnSourceResource.Active = true;
        cboFile.SetSelection(string.Empty);
        cboResource.SetSelection(string.Empty);
    }

    void cboResource_Changed(object sender, EventArgs e)
    {
        // Same pattern again, for the named resource.
        GetComponent().Resource = (string)cboResource.GetSelectedValue();
        if (string.IsNullOrWhiteSpace(GetComponent().Resource))
            return;

        rbnResource.Active = true;
        cboFile.SetSelection(string.Empty);
        cboSourceResource.SetSelection(string.Empty);
    }

    void btnBrowse_Clicked(object sender, EventArgs e)
    {
        // Each supported extension becomes a mask by prefixing "*", e.g. ".png" becomes "*.png".
        var filterText = new FileChooserFilter
                             {
                                 Name = Translator.GetString("Bitmaps"),
                                 FileMasks = Warehouse.Presentation.FormHelper.GetAllSupportedPictureExtensions().Select(extension => string.Format("*{0}", extension)).ToArray()
                             };
        string photoPath;
        // Attaches only when the dialog returns true, i.e. the user confirmed a file.
        if (Warehouse.Presentation.PresentationDomain.OSIntegration.ChooseFileForOpen(Translator.GetString("Choose Picture"), string.Empty, out photoPath, filterText))
            AttachFile(photoPath);
    }

    void cboSizeMode_Changed(object sender, EventArgs e)
    {
        // The combo items were loaded with SizeMode values, so the selected value casts back
        // directly.
        GetComponent().SizeMode = (SizeMode)cboSizeMode.GetSelectedValue();
    }

    #endregion
}
