/*
 * Lists CRM activities for choosing and adds a search-source selector in front of the text filter,
 * but only when custom fields or phone fields give more than the two fixed choices. InitializeForm
 * builds the choices, then creates the combo and moves the existing filter entry and clear button
 * into one row beside it. Each change of the combo is saved on the logged-in user and reloads the
 * list. GetEntities turns the chosen key into a search source, plus field ids for a custom field
 * label, loads activities with it and sets which properties the text filter matches. The base
 * location and total columns are dropped, and a type column is added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using Warehouse.AdvancedOperations.Business.CRM;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

internal sealed class CrmActivityChooser : ChooseOperation<CrmActivity>
{
  /// <summary>
  /// Stays null when there are only two choices; GetEntities takes that null as the signal to use
  /// the default search.
  /// </summary>
  private ComboBox typeCombo;
  /// <summary>
  /// Each key is what GetEntities switches on and what is saved on the user; each value is the
  /// shown text. A custom field entry uses its label for both.
  /// </summary>
  private List<KeyValuePair<string, string>> filterItems;

  public CrmActivityChooser(DocumentChoiceType type) : base(type, OperationType.CrmActivity) {
  }

  /// <summary>
  /// Gets the help file.
  /// </summary>
  /// <returns>The help file.</returns>
  public override string HelpFile {
    get {
      return "document_selector.html#documentselector_crmactivities";
    }
  }

  /// <summary>
  /// The permission key of this dialog's element
  /// </summary>
  public override string EditPermissionKey {
    get {
      return "CrmActivities.Edit";
    }
  }

  /// <summary>
  /// Initializes the form strings (title, buttons, etc).
  /// </summary>
  protected override void InitializeFormStrings() {
    base.InitializeFormStrings();
    dlgChoose.Title = Translator.GetString("CRM Activities");
  }

  protected override void InitializeForm() {
    base.InitializeForm();
    filterItems = BuildFilterItems();
    // Two items means only All and Partner and Description exist, so no combo is created and the
    // plain filter layout stays as it is.
    if (filterItems.Count <= 2)
      return;
    typeCombo = new ComboBox();
    // Preselects LastSelectedFilter, which reads filterItems, so the list must be built before
    // this call.
    typeCombo.Load(filterItems, "Value", "Key", LastSelectedFilter);
    typeCombo.Changed += OnTypeComboChanged;

    // Both widgets leave the table first, because a GTK widget can have only one parent before it
    // is packed into the new box.
    tableFilter.Remove(txtFilter);
    tableFilter.Remove(btnClear);

    HBox box = new HBox(false, 4);
    box.PackStart(typeCombo, false, false, 0);
    box.PackStart(txtFilter, true, true, 0);
    box.PackStart(btnClear, false, false, 0);

    // The box fills columns 1 to 3 of row 0, the space the entry and button took before.
    tableFilter.Attach(box, 1, 3, 0, 1, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Shrink, 0, 0);
    tableFilter.ShowAll();
  }

  /// <summary>
  /// Starts with the two fixed keys. Then it adds the distinct non-blank labels of text, text-area
  /// and drop-down fields from all activity types, sorted, so two types that each have a "Notes"
  /// field give one "Notes" entry. Phone, Email and Web entries come last.
  /// </summary>
  private List<KeyValuePair<string, string>> BuildFilterItems() {
    var result = new List<KeyValuePair<string, string>> {
      new KeyValuePair<string, string>("All", Translator.GetString("All")),
      new KeyValuePair<string, string>("RelatedOperationText", Translator.GetString("Partner and Description")),
    };

    foreach (string option in CrmActivityTypeManager.GetAll()
      .SelectMany(o => o.Fields)
      .Where(o => o.FieldType == CrmFieldType.Text ||
                  o.FieldType == CrmFieldType.TextArea ||
                  o.FieldType == CrmFieldType.DropDownList)
      .Select(o => o.Label).Where(o => !string.IsNullOrWhiteSpace(o)).Distinct().OrderBy(o => o)) {
      result.Add(new KeyValuePair<string, string>(option, option));
    }

    // Only phone number fields are kept here; if there are none, Phone, Email and Web are all left
    // out.
    var availableFieldTypes = CrmActivityTypeManager.GetAll()
      .SelectMany(o => o.Fields)
      .Where(o => o.FieldType == CrmFieldType.PhoneNumber)
      .ToList();
    if (availableFieldTypes.Count > 0)
      result.Add(new KeyValuePair<string, string>(
        "Phone", Translator.GetString("Phone")));
    // Email and Web each need at least one phone field with bit 1 or bit 8 set in
    // ItemDetailFields.
    if (availableFieldTypes.Any(o => ((int)o.ItemDetailFields & 1) != 0))
      result.Add(new KeyValuePair<string, string>("Email",
        Translator.GetString("Email")));
    if (availableFieldTypes.Any(o => ((int)o.ItemDetailFields & 8) != 0))
      result.Add(new KeyValuePair<string, string>("PartnerWeb",
        Translator.GetString("Web")));
    return result;
  }

  /// <summary>
  /// Matches by label across every activity type, so a label shared by several types returns the
  /// ids of all those fields.
  /// </summary>
  private string[] BuildSelectedCustomFields(string selectedKey) {
    return CrmActivityTypeManager.GetAll()
      .SelectMany(t => t.Fields)
      .Where(f => f.Label == selectedKey && (f.FieldType == CrmFieldType.Text ||
                  f.FieldType == CrmFieldType.TextArea ||
                  f.FieldType == CrmFieldType.DropDownList))
      .Select(f => f.Id.ToString())
      .ToArray();
  }

  /// <summary>
  /// Falls back to "All" when nothing is saved or when the saved key is no longer among the
  /// choices, for example after a custom field label has been renamed.
  /// </summary>
  private string LastSelectedFilter {
    get {
      var value = BusinessDomain.LoggedInUser.LastCrmActivityFilterType;
      if (string.IsNullOrEmpty(value))
        return "All";
      if (!filterItems.Any(o => o.Key == value))
        return "All";
      return value;
    }
  }

  private void OnTypeComboChanged(object sender, EventArgs e) {
    // The choice is saved before the reload, so the dialog opens with it preselected next time.
    BusinessDomain.LoggedInUser.LastCrmActivityFilterType = (string) typeCombo.GetSelectedValue();
    RefreshEntities();
  }

  /// <summary>
  /// Gets the entities.
  /// </summary>
  protected override void GetEntities() {
    // Without the combo, activities are searched on the default fields and the text filter matches
    // RelatedOperationText only.
    if (typeCombo == null) {
      entities = CrmActivity.GetAll(GetFilter(), CrmActivitySearchSources.DefaultFields, null);
      base.GetEntities();
      entities.FilterProperties.Add("RelatedOperationText");
      return;
    }

    var selection = (string) typeCombo.GetSelectedValue();
    CrmActivitySearchSources source = CrmActivitySearchSources.DefaultFields;
    string[] customFieldNames = null;

    switch (selection) {
      case "All":
        source = CrmActivitySearchSources.All;
        break;
      // This choice keeps the DefaultFields source and differs from the no-combo case only in
      // name.
      case "RelatedOperationText":
        break;
      case "Phone":
        source = CrmActivitySearchSources.Phone;
        break;
      case "Email":
        source = CrmActivitySearchSources.Email;
        break;
      case "PartnerWeb":
        source = CrmActivitySearchSources.PartnerWeb;
        break;
      // Any key not listed above comes from a custom field label, so the matching field ids are
      // searched.
      default:
        source = CrmActivitySearchSources.CustomFields;
        customFieldNames = BuildSelectedCustomFields(selection);
        break;
    }

    entities = CrmActivity.GetAll(GetFilter(), source, customFieldNames);
    base.GetEntities();

    // The text filter matches RelatedOperationText for its own choice, both properties for All,
    // and PartnerCompositeDescription for every other choice.
    if (selection == "RelatedOperationText")
      entities.FilterProperties.Add("RelatedOperationText");
    else if (selection == "All")
      entities.FilterProperties.Add("RelatedOperationText", "PartnerCompositeDescription");
    else
      entities.FilterProperties.Add("PartnerCompositeDescription");
  }

  /// <summary>
  /// Replaces the partner column with two columns. The type column shows type names by looking up
  /// TypeId in a map from definition id strings, built once when the columns are created.
  /// </summary>
  protected override void AddPartnerColumn(ColumnController columns) {
    var lookup = new Dictionary<string, string>();
    foreach (CrmActivityTypeDefinition definition in CrmActivityTypeManager.GetAll())
      lookup[definition.Id.ToString()] = definition.Name;
    var typeCell = new CellTextLookup<string>("TypeId") { Lookup = lookup };
    columns.Add(new Column(Translator.GetString("Type"), typeCell, 0.2, "TypeId") { MinWidth = 80 });
    columns.Add(new Column(Translator.GetString("Partner and Description"), "RelatedOperationText", 0.2, "RelatedOperationText") { MinWidth = 70 });
  }

  protected override void AddLocationColumn(ColumnController columns) {
    // Intentionally left empty.
  }

  protected override void AddTotalColumn(ColumnController columns) {
    // Intentionally left empty.
  }

  protected override Image GetSmallIcon() {
    return FormHelper.LoadImage("CrmActivityList");
  }

  protected override Image GetIcon() {
    return FormHelper.LoadImage("CrmActivityLarge");
  }

  protected override void btnOK_Clicked(object sender, EventArgs e) {
    // With no selected row the base OK handling is skipped entirely.
    if (SelectedItem == null)
      return;
    base.btnOK_Clicked(sender, e);
  }

  protected override string GetAnnulTitle() {
    return Translator.GetString("Delete CRM activities");
  }

  protected override string GetAnnulQuestion() {
    return Translator.GetString("Are you sure you want to delete the selected CRM activities?");
  }

  protected override string GetAnnulMultipleTitle() {
    return Translator.GetString("Delete multiple CRM activities");
  }

  protected override string GetAnnulMultipleQuestion(int count) {
    return string.Format(Translator.GetString("Are you sure you want to delete the {0} selected CRM activities?"), count);
  }

  protected override Warehouse.Presentation.Preview.PreviewOperation GetPreviewWidget() {
    return new CrmActivityPreview();
  }

  /// <summary>
  /// Preview visibility is read from and written to the add-in configuration, not kept in the
  /// dialog.
  /// </summary>
  protected override bool GetPreviewVisible() {
    return Warehouse.AdvancedOperations.Business.Configuration.Addin.ShowCrmActivityPreview;
  }

  protected override void SetPreviewVisible(bool value) {
    Warehouse.AdvancedOperations.Business.Configuration.Addin.ShowCrmActivityPreview = value;
  }
}
