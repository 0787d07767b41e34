/*
 * Provides a GTK work page for editing one CRM activity, with the editors for its custom fields
 * generated from the activity type definition. The activity is either new, seeded from the
 * logged-in user, the workstation and today's date, or loaded by operation id. InitializePage
 * loads the Glade layout and builds one editor per field definition into m_customFieldWidgets,
 * keyed by the field Id string. It then fills those editors from the activity and builds the
 * keyboard focus order from them, so building has to come before population and navigation. Saving
 * runs CheckRequiredFields, a license check and SaveFromWindow, which reads every editor back into
 * the activity and commits it; the page then raises OperationSaved, offers to print the type's
 * document templates and closes. LoadOperation can copy the partner and matching field values from
 * another operation into the page before a save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Glade;
using Gtk;
using Warehouse.AdvancedOperations.Business.CRM;
using Warehouse.AdvancedOperations.Business.Documents;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Component.Printing;
using Warehouse.Component.WorkBook;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Widgets;
using Document = Warehouse.Business.Documents.Document;

/// <summary>
/// Work page for entering and editing a CRM activity whose custom fields
/// are built from the activity type definition.
/// </summary>
internal sealed class CrmActivityPage : WbpBase, ITransformTarget
{
    #region UI fields

    /// <summary>
    /// The [Widget] fields are filled from the Glade layout that InitializePage loads first, and
    /// they are null until that load, so no code may use them earlier.
    /// </summary>
    [Widget]
    private HBox hbxCrmActivityRoot = null;

    [Widget]
    private Label lblActivityTypeName = null;

    [Widget]
    private Label lblDate = null;

    [Widget]
    private Gtk.Entry txtDate = null;

    [Widget]
    private Button btnPickDate = null;

    [Widget]
    private Label lblPartner = null;

    [Widget]
    private Gtk.Entry txtPartner = null;

    [Widget]
    private Button btnPickPartner = null;

    [Widget]
    private Label lblUser = null;

    [Widget]
    private Gtk.Entry txtUser = null;

    [Widget]
    private Button btnPickUser = null;

    [Widget]
    private VBox vbxFields = null;

    [Widget]
    private Button btnSave = null;

    [Widget]
    private Button btnClear = null;

    [Widget]
    private Button btnClose = null;

    [Widget]
    private VBox vbxButtons = null;

    #endregion

    #region Private fields

    /// <summary>
    /// Supplies the field list used to build, populate, validate, save and clear the editors. In
    /// edit mode InitializePage replaces it with the loaded activity's own definition.
    /// </summary>
    private CrmActivityTypeDefinition m_activityTypeDefinition;
    /// <summary>
    /// Maps a field Id string to the outer editor widget. That widget may be an Entry, a
    /// ScrolledWindow, an HBox, a ComboBox, a CheckButton or a VBox, so every reader switches on
    /// FieldType before casting it.
    /// </summary>
    private readonly Dictionary<string, Widget> m_customFieldWidgets = new Dictionary<string, Widget>();
    /// <summary>
    /// The activity that the editors are read from and written into. SaveFromWindow commits it, and
    /// in add mode it starts as a fresh instance built in InitializePage.
    /// </summary>
    private CrmActivity m_activity;
    /// <summary>
    /// Source operation handed to LoadOperation, kept only so its partner, field values or first
    /// detail can be copied into m_activity.
    /// </summary>
    private Operation m_operation;
    /// <summary>
    /// True when the page was opened for an existing activity, and set again after a successful
    /// save; it chooses how the header and date, partner and user entries are filled.
    /// </summary>
    private bool m_isEditMode;
    /// <summary>
    /// Backing delegate for OperationSaved, invoked only after SaveFromWindow returns without
    /// throwing.
    /// </summary>
    private EventHandler<OperationSavedEventArgs> m_operationSaved;
    private EntityActionsMenu m_entityActionsMenu;
    private PictureButton m_btnMoreActions;
    /// <summary>
    /// Holds the type name, plus the formatted operation number for saved activities. It is shown
    /// both as PageTitle and in lblActivityTypeName.
    /// </summary>
    private string m_pageLabelText;
    /// <summary>
    /// Focusable widgets in keyboard navigation order. The Tab and Enter handlers move focus by
    /// index within this list, so a widget outside it gets no custom navigation.
    /// </summary>
    private readonly List<Widget> m_orderedEntryWidgets = new List<Widget>();
    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance for a new CRM activity based on the given activity type definition.
    /// </summary>
    /// <param name="activityTypeDefinition">The activity type definition.</param>
    public CrmActivityPage(CrmActivityTypeDefinition activityTypeDefinition)
    {
        // Must be assigned before InitializePage runs, because add mode reads its Id to seed
        // ActivityTypeId and BuildFields reads its Fields.
        m_activityTypeDefinition = activityTypeDefinition;
        InitializePage(null);
    }

    /// <summary>
    /// Initializes a new instance for viewing/editing an existing CRM activity.
    /// </summary>
    /// <param name="operationId">The operation identifier.</param>
    public CrmActivityPage(long operationId)
    {
        // No type definition is passed here; InitializePage takes it from the activity loaded by
        // this id.
        InitializePage(operationId);
    }

    #endregion

    #region Public events and properties

    /// <summary>
    /// Raised when an operation has been successfully saved.
    /// </summary>
    public event EventHandler<OperationSavedEventArgs> OperationSaved
    {
        // Handlers are kept in m_operationSaved, which OnSaveButtonClicked invokes with the
        // committed activity as the event payload.
        add { m_operationSaved += value; }
        remove { m_operationSaved -= value; }
    }

    /// <summary>
    /// Description of this work page.
    /// </summary>
    public override string PageDescription
    {
        get { return "Активност"; }
    }

    /// <summary>
    /// The current work page title.
    /// </summary>
    public override string PageTitle
    {
        // Returns the same text that InitializePage puts into lblActivityTypeName; it is not
        // recomputed after a save.
        get { return m_pageLabelText; }
    }

    #endregion

    #region Initialization methods

    /// <summary>
    /// Initializes all page controls and form fields.
    /// </summary>
    /// <param name="operationId">The optional operation identifier for edit mode.</param>
    private void InitializePage(long? operationId)
    {
        // Loads the root box from the embedded Glade resource and binds the [Widget] fields. This
        // must come first because every following step touches those widgets.
        ComponentHelper.LoadLocalGlade(this, "Warehouse.Operations;Warehouse.Operations.CrmActivityPage.glade", "hbxCrmActivityRoot");
        // Places the loaded root box inside this work page so that it becomes visible.
        Add(this.hbxCrmActivityRoot);

        btnSave.SetChildImage(FormHelper.LoadImage("buttonconfirm.png"));
        btnClear.SetChildImage(FormHelper.LoadImage("buttonclear.png"));
        btnClose.SetChildImage(FormHelper.LoadImage("buttonclose.png"));

        // Localization
        SetLabelTexts();

        // Determine edit vs. add mode
        if (operationId.HasValue)
        {
            // Edit mode loads the stored activity by id. A missing activity throws
            // OperationNotFoundException, so no page is ever built for an id that does not exist.
            m_activity = CrmActivity.GetById(operationId.Value);
            if (m_activity == null)
            {
                throw new OperationNotFoundException();
            }

            // Edit mode uses the definition stored with the activity, so its fields come from that
            // type and not from any caller.
            m_activityTypeDefinition = m_activity.ActivityTypeDefinition;
            m_isEditMode = true;
        }
        else
        {
            // Add mode seeds the user, workstation, today's date and the user's default location.
            // ActivityTypeId is stored as the string form of the definition's Guid.
            m_activity = new CrmActivity
            {
                LoggedUserId = BusinessDomain.LoggedInUser.Id,
                WorkstationId = BusinessDomain.CurrentWorkstation.Id,
                Date = BusinessDomain.Today,
                LocationId = BusinessDomain.LoggedInUser.DefaultLocationId,
                ActivityTypeId = m_activityTypeDefinition.Id.ToString(),
                ActivityTypeDefinition = m_activityTypeDefinition
            };
            m_isEditMode = false;
        }

        // Header text
        string type_name = m_activityTypeDefinition?.Name ?? Translator.GetString("Активност");
        // The operation number is appended only for a saved activity with a positive Id. For
        // example, type name "Visit" with a formatted number N gives "Visit - N" through the "{0}
        // - {1}" format.
        if (m_isEditMode && m_activity != null && m_activity.Id > 0)
        {
            m_pageLabelText = string.Format(Translator.GetString("{0} - {1}"), type_name, m_activity.FormattedOperationNumber);
        }
        else
        {
            m_pageLabelText = type_name;
        }
        // The header label shows exactly the text that PageTitle returns.
        lblActivityTypeName.SetText(m_pageLabelText);

        // Build fields
        BuildFields();
        // Has to follow BuildFields because it finds editors through m_customFieldWidgets. It only
        // writes non-empty stored values, so a new activity keeps the editors' DefaultValue text.
        PopulateCustomFields();

        // Populate values in edit mode
        if (m_isEditMode)
        {
            // The header entries are filled from the stored activity. Partner and user names are
            // set only when the id is positive and found in the cache; otherwise the entry keeps
            // its existing text.
            txtDate.Text = BusinessDomain.GetFormattedDate(m_activity.Date);

            if (m_activity.PartnerId > 0)
            {
                Partner partner = Partner.Cache.GetById(m_activity.PartnerId);
                if (partner != null) txtPartner.Text = partner.Name;
            }

            if (m_activity.LoggedUserId > 0)
            {
                User user = User.Cache.GetById(m_activity.LoggedUserId);
                if (user != null) txtUser.Text = user.Name;
            }
        }
        else
        {
            // A new activity starts with today's formatted date and the logged-in user's name,
            // which matches the defaults put into m_activity above.
            txtDate.Text = BusinessDomain.GetFormattedDate(BusinessDomain.Today);
            txtUser.Text = BusinessDomain.LoggedInUser.Name;
        }

        // Attach choose handlers
        ChooseFieldHelper.AttachHandlers(txtPartner, btnPickPartner, DataField.ProductionItemDescription13, null, null);
        // Each call pairs an entry with its "..." button and passes a DataField that selects the
        // chooser. The same DataField.PaymentDate is passed for this date entry and for every
        // generated date entry.
        ChooseFieldHelper.AttachHandlers(txtUser, btnPickUser, DataField.InventoryDifferenceComment, null, null);
        ChooseFieldHelper.AttachHandlers(txtDate, btnPickDate, DataField.PaymentDate, null, null);

        // The focus list is built only after BuildFields has filled m_customFieldWidgets. The key
        // handlers are wired only after that, because WireEnterFocusNavigation walks the finished
        // list.
        BuildOrderedEntryList();
        WireEnterFocusNavigation();

        // Button handlers
        btnSave.Clicked += OnSaveButtonClicked;
        // Clear and Close act only on the widgets and the page; they do not write to m_activity.
        btnClear.Clicked += OnClearButtonClicked;
        btnClose.Clicked += OnCloseButtonClicked;

        // More Actions + printing
        m_entityActionsMenu = new EntityActionsMenu(EntityActionsMenuContext.WorkbookPageCrmActivity, "wpCrmActivity");
        // The menu raises Changed when its items change, and OnEntityActionsMenuChanged then shows
        // or hides the More Actions button.
        m_entityActionsMenu.Changed += OnEntityActionsMenuChanged;

        m_btnMoreActions = new PictureButton(Translator.GetString("&Побарај"));
        m_btnMoreActions.SetImage(FormHelper.LoadImage(Gtk.Stock.Find));
        m_btnMoreActions.DropDownMenu = m_entityActionsMenu.MainMenu;
        // The button starts hidden and appears only once the menu has at least one visible child.
        m_btnMoreActions.Visible = false;
        vbxButtons.PackStart(m_btnMoreActions, false, true, 0);

        if (m_isEditMode)
        {
            // Only edit mode has a saved id to point the menu at; add mode points it after the
            // first successful save.
            RefreshCreatedEntitiesMenu();
        }

        // Escape key handler
        hbxCrmActivityRoot.KeyPressEvent += OnKeyPressEvent;
        // Escape is caught both on the root box and through the base page's OuterKeyPressed event,
        // and both lead to RequestClose.
        OuterKeyPressed += OnKeyPressEvent;
    }

    /// <summary>
    /// Points the More Actions menu at the saved operation.
    /// </summary>
    private void RefreshCreatedEntitiesMenu()
    {
        // Does nothing before the menu and button exist, or while the activity has no positive Id.
        if (m_entityActionsMenu == null || m_btnMoreActions == null) return;
        if (m_activity == null || m_activity.Id <= 0) return;

        // The selection names the activity by its OperationType and by its Id used as the
        // OperationNumber. No row reader is passed, so only these two values describe it.
        SourceItemId id = new SourceItemId(DbTable.Operations, (RowReader)null)
        {
            { DataField.OperationType, m_activity.OperationType },
            { DataField.OperationNumber, m_activity.Id }
        };
        // A one-element selection, so the menu's actions apply to this single activity.
        m_entityActionsMenu.SetSelection(new[] { id });
    }

    /// <summary>
    /// Loads the partner and field values of the given operation into the page.
    /// </summary>
    /// <param name="operation">The operation to load in the page.</param>
    public void LoadOperation(Warehouse.Business.Operations.Operation operation)
    {
        // The operation is stored before the null check, so passing null still replaces an earlier
        // source but changes no widget.
        m_operation = operation;
        if (m_operation == null) return;

        // The partner is copied only for a positive id; otherwise the current partner and its
        // entry text stay as they were.
        if (m_operation.PartnerId > 0)
        {
            m_activity.PartnerId = m_operation.PartnerId;
            Partner partner = Partner.Cache.GetById(m_activity.PartnerId);
            if (partner != null) txtPartner.Text = partner.Name;
        }

        // A CRM activity is copied field by field through label matching; any other operation
        // contributes only its first detail.
        if (m_operation is CrmActivity crm_activity)
        {
            LoadCrmActivityDetails(crm_activity);
        }
        else
        {
            LoadLegacyActivityData();
        }

        // Refreshes the editors from m_activity. Only non-empty values are written, so editors
        // without a copied value keep their current text.
        PopulateCustomFields();
    }

    /// <summary>
    /// Copies the first detail of a non-CRM operation into the first detail picker field.
    /// </summary>
    private void LoadLegacyActivityData()
    {
        // Needs both a source operation and a field list; otherwise nothing is copied.
        if (m_operation == null || m_activityTypeDefinition?.Fields == null) return;

        // The target is the first DetailPicker field by SortOrder. If the type has no detail
        // picker the method returns without loading details.
        CrmActivityFieldDefinition title_field = m_activityTypeDefinition.Fields
            .OrderBy(f => f.SortOrder)
            .FirstOrDefault(f => f.FieldType == CrmFieldType.DetailPicker);
        if (title_field == null) return;

        // Details are loaded before DetailsBase is read. With no details, FirstOrDefault returns
        // null and nothing is stored.
        m_operation.LoadDetails(true);
        OperationDetail detail = m_operation.DetailsBase.FirstOrDefault();
        if (detail == null) return;

        // Stores a CrmActivityDetail built from the source detail under the picker field's Id,
        // which PopulateDetailPickerValue reads back.
        CrmActivityDetail field_detail = new CrmActivityDetail(detail, true);
        m_activity.SetDetailForField(title_field.Id, field_detail);
        // The field value is set to the item name so that the picker's item entry shows it. An
        // empty name leaves the field value untouched.
        if (!string.IsNullOrEmpty(field_detail.ItemName))
        {
            m_activity.SetFieldValue(title_field.Id.ToString(), field_detail.ItemName);
        }
    }

    /// <summary>
    /// Copies field values and details from another CRM activity, matching fields by label and type.
    /// </summary>
    /// <param name="crm_activity">The source CRM activity.</param>
    private void LoadCrmActivityDetails(CrmActivity crm_activity)
    {
        // Without target fields there is nothing to match against, so the source is not even
        // loaded.
        if (m_activityTypeDefinition?.Fields == null) return;

        // Loads the source activity's properties before any of its field values or details are
        // read below.
        crm_activity.LoadAllProperties();

        // The source may use a different type definition, so its fields are matched to the page's
        // fields by label rather than by Id.
        var typeDef = crm_activity.ActivityTypeDefinition;
        if (typeDef?.Fields == null) return;

        // Keys are trimmed and compared case-insensitively, and blank labels are skipped. With
        // duplicate labels only the first by SortOrder is kept: source fields labelled "Note" and
        // "note " map only the one with the lower SortOrder.
        var defFieldLabelMap = new Dictionary<string, CrmActivityFieldDefinition>(StringComparer.OrdinalIgnoreCase);
        foreach (var field in typeDef.Fields.OrderBy(f => f.SortOrder))
        {
            string trimmedLabel = (field.Label ?? string.Empty).Trim();
            if (trimmedLabel.Length > 0 && !defFieldLabelMap.ContainsKey(trimmedLabel))
            {
                defFieldLabelMap[trimmedLabel] = field;
            }
        }

        // Walks the page's own fields. A field with a blank label or no matching source label is
        // left unchanged.
        foreach (var selectedField in m_activityTypeDefinition.Fields)
        {
            string trimmedLabel = (selectedField.Label ?? string.Empty).Trim();
            if (trimmedLabel.Length == 0 || !defFieldLabelMap.TryGetValue(trimmedLabel, out var matchedDefField)) continue;

            // Both fields must also share a type. For example, a source Text field "Notes" is not
            // copied into a target LongText field "Notes".
            if (matchedDefField.FieldType != selectedField.FieldType) continue;

            // For detail pickers the source detail is stored under the target field's Id, and the
            // field value is set to the item name when that name is non-empty.
            if (selectedField.FieldType == CrmFieldType.DetailPicker)
            {
                var detail = crm_activity.GetDetailForField(matchedDefField.Id);
                if (detail != null)
                {
                    var clone = new CrmActivityDetail((OperationDetail)detail, true);
                    m_activity.SetDetailForField(selectedField.Id, clone);

                    if (!string.IsNullOrEmpty(clone.ItemName))
                    {
                        m_activity.SetFieldValue(selectedField.Id.ToString(), clone.ItemName);
                    }
                }
            }
            else
            {
                // Other types copy the raw stored string from the source field's Id to the target
                // field's Id. Empty values are skipped, so the target keeps its own value.
                string val = crm_activity.GetFieldValue(matchedDefField.Id.ToString());
                if (!string.IsNullOrEmpty(val))
                {
                    m_activity.SetFieldValue(selectedField.Id.ToString(), val);
                }
            }
        }
    }

    #endregion

    #region Helper methods

    /// <summary>
    /// Sets localized translations for labels and buttons.
    /// </summary>
    private void SetLabelTexts()
    {
        lblDate.SetText(Translator.GetString("Датум:"));
        lblPartner.SetText(Translator.GetString("Соработник:"));
        lblUser.SetText(Translator.GetString("Евидентирал:"));

        btnSave.SetChildLabelText(Translator.GetString("Зачувај"), false);
        btnClear.SetChildLabelText(Translator.GetString("Чисти"), false);
        btnClose.SetChildLabelText(Translator.GetString("Затвори"), false);
    }

    /// <summary>
    /// Dynamically creates data entry fields derived from the chosen activity type definition.
    /// Fields are split into a 2-column layout if there are more than 10.
    /// </summary>
    private void BuildFields()
    {
        // With no definition or no fields the box is left as it is and no editors are registered.
        if (m_activityTypeDefinition?.Fields == null) return;

        List<CrmActivityFieldDefinition> orderedFields;

        // Clear old fields if rebuilding
        foreach (Widget child in vbxFields.Children)
        {
            // Removes earlier children so that a rebuild starts from an empty vbxFields.
            vbxFields.Remove(child);
        }

        // SortOrder decides both the vertical order and, in two-column mode, which fields end up
        // in the left or right column.
        orderedFields = m_activityTypeDefinition.Fields
            .OrderBy(f => f.SortOrder)
            .ToList();

        // Eleven or more fields use two columns; exactly 10 still lays out in one column.
        if (orderedFields.Count > 10)
        {
            BuildFieldsInTwoColumns(orderedFields);
        }
        else
        {
            BuildLinearFields(orderedFields);
        }
    }

    /// <summary>
    /// Draws fields in a single vertical column, adding a group header whenever the GroupLabel changes.
    /// </summary>
    /// <param name="orderedFields">The ordered list of field definitions to display.</param>
    private void BuildLinearFields(List<CrmActivityFieldDefinition> orderedFields)
    {
        // A header is added when a field's group label is non-empty and differs from the last
        // header. Ungrouped fields do not reset current_group, so the labels A, none, A produce
        // only one header for A.
        string current_group = null;

        foreach (var field in orderedFields)
        {
            if (!string.IsNullOrEmpty(field.GroupLabel) && field.GroupLabel != current_group)
            {
                current_group = field.GroupLabel;
                AppendGroupHeader(vbxFields, current_group);
            }

            bool is_complex = IsComplexField(field.FieldType);
            // A single column uses 200-pixel labels, wider than the 150 used per column in the
            // two-column layout.
            AppendFieldRow(vbxFields, field, 200, is_complex);
        }
    }

    /// <summary>
    /// Partitions fields into group chunks, splits the chunks into two balanced columns and creates the layout.
    /// </summary>
    /// <param name="orderedFields">The ordered list of field definitions to display.</param>
    private void BuildFieldsInTwoColumns(List<CrmActivityFieldDefinition> orderedFields)
    {
        // Consecutive fields with the same non-empty group label form one chunk, and each
        // ungrouped field becomes a chunk of its own, so no group is split across the two columns.
        var chunks = new List<List<CrmActivityFieldDefinition>>();
        List<CrmActivityFieldDefinition> current_chunk = null;
        string current_group = null;

        foreach (var field in orderedFields)
        {
            if (!string.IsNullOrEmpty(field.GroupLabel))
            {
                if (field.GroupLabel != current_group)
                {
                    current_chunk = new List<CrmActivityFieldDefinition>();
                    chunks.Add(current_chunk);
                    current_group = field.GroupLabel;
                }
                // current_chunk is never null here: current_group starts null and is reset to null
                // for ungrouped fields, so the first field of any group always creates a chunk
                // first.
                current_chunk.Add(field);
            }
            else
            {
                // Resetting the group means a label that returns after an ungrouped field starts a
                // new chunk with its own header. The sequence A, A, x, A gives the chunks [A, A],
                // [x], [A].
                current_group = null;
                // Each ungrouped field gets its own atomic chunk
                chunks.Add(new List<CrmActivityFieldDefinition> { field });
            }
        }

        // Split chunks balancing to the vertical target height of (Total field count + 1) / 2
        int total_count = orderedFields.Count;
        // The target is half the field count rounded up: 11 fields give 6, and 12 fields give 6.
        int target_count = (total_count + 1) / 2;

        // Each element is one chunk list stored as object; BuildChunkSubSection casts it back to
        // List<CrmActivityFieldDefinition>.
        var leftChunks = new List<object>();
        var rightChunks = new List<object>();

        int currentItemCount = 0;
        // Whole chunks go left while the running count is below the target, so the left column can
        // overshoot. For 12 fields in chunks of 4, 1, 5 and 2 (target 6), the counts run 4, 5 and
        // 10, leaving 10 fields left and 2 right.
        foreach (var chunk in chunks)
        {
            if (currentItemCount < target_count)
            {
                leftChunks.Add(chunk);
                currentItemCount += chunk.Count;
            }
            else
            {
                rightChunks.Add(chunk);
            }
        }

        // The two columns sit 20 pixels apart, and both expand and fill, so they share the width
        // equally.
        var hbxColumns = new HBox(false, 20);

        var vbxLeft = new VBox(false, 2);
        BuildChunkSubSection(vbxLeft, leftChunks);
        hbxColumns.PackStart(vbxLeft, true, true, 0);
        vbxLeft.Show();

        var vbxRight = new VBox(false, 2);
        BuildChunkSubSection(vbxRight, rightChunks);
        hbxColumns.PackStart(vbxRight, true, true, 0);
        vbxRight.Show();

        // The column pair is the only child that BuildFields leaves in vbxFields in this mode.
        vbxFields.PackStart(hbxColumns, true, true, 0);
        hbxColumns.Show();
    }

    /// <summary>
    /// Iterates over a subset group list and draws the containing fields / headers into the subset container box.
    /// </summary>
    /// <param name="vbxColumn">The vertical container column box.</param>
    /// <param name="subsectionItems">The assigned sequence of chunk sub-groups.</param>
    private void BuildChunkSubSection(VBox vbxColumn, List<object> subsectionItems)
    {
        // Narrower labels than the single-column 200 so that two columns fit side by side.
        int label_width = 150;
        foreach (var item in subsectionItems)
        {
            var itemFields = (List<CrmActivityFieldDefinition>)item;
            // Empty chunks are skipped. Chunks are only created together with their first field,
            // so this guards only against an empty list.
            if (itemFields.Count == 0) continue;

            // Each grouped chunk gets one header taken from its first field; ungrouped chunks get
            // none. A group split by an ungrouped field therefore shows its header twice.
            if (!string.IsNullOrEmpty(itemFields[0].GroupLabel))
                AppendGroupHeader(vbxColumn, itemFields[0].GroupLabel);

            foreach (var field in itemFields)
            {
                bool is_complex = IsComplexField(field.FieldType);
                AppendFieldRow(vbxColumn, field, label_width, is_complex);
            }
        }
    }

    /// <summary>
    /// Determines if a field type uses an editor that should not expand horizontally.
    /// </summary>
    /// <param name="fieldType">The field type.</param>
    /// <returns>True if the editor keeps its own width, false otherwise.</returns>
    private static bool IsComplexField(CrmFieldType fieldType)
    {
        // These types keep their requested or natural width inside the row. Text, LongText,
        // CheckBox and any other type get an expanding editor.
        return fieldType == CrmFieldType.Date ||
               fieldType == CrmFieldType.DateTime ||
               fieldType == CrmFieldType.OrderNumber ||
               fieldType == CrmFieldType.Integer ||
               fieldType == CrmFieldType.Dropdown ||
               fieldType == CrmFieldType.DetailPicker;
    }

    /// <summary>
    /// Appends a single field editor row with custom label width.
    /// </summary>
    /// <param name="container">The parent container.</param>
    /// <param name="field">The field definition.</param>
    /// <param name="label_width">The assigned label width.</param>
    /// <param name="is_complex">If true, the editor does not expand horizontally.</param>
    private void AppendFieldRow(VBox container, CrmActivityFieldDefinition field, int label_width, bool is_complex)
    {
        // One row holds the label on the left and the editor on the right, with 4 pixels between
        // them.
        var hbxRow = new HBox(false, 4);

        var lblFieldLabel = new Gtk.Label();
        // Required fields get a bold grey label through Pango markup. The label text is escaped so
        // that characters such as & or < cannot break the markup.
        if (field.IsRequired)
        {
            lblFieldLabel.Markup = "<span foreground=\"#555555\" weight=\"bold\">" + GLib.Markup.EscapeText(field.Label + ":") + "</span>";
        }
        else
        {
            lblFieldLabel.Text = field.Label + ":";
        }
        // The label is left-aligned inside its fixed width, so the editors line up in a column.
        lblFieldLabel.Xalign = 0.0f;
        lblFieldLabel.WidthRequest = label_width;
        hbxRow.PackStart(lblFieldLabel, false, false, 0);
        lblFieldLabel.Show();

        var editor = BuildFieldEditor(field);
        // The editor expands only for simple types and always fills the space it is given.
        hbxRow.PackStart(editor, !is_complex, true, 0);
        editor.Show();

        container.PackStart(hbxRow, false, false, 0);
        hbxRow.Show();

        // Registers the outer editor under the field Id string. A duplicate Id overwrites the
        // earlier entry, so only the last editor with that Id is read, saved or cleared.
        m_customFieldWidgets[field.Id.ToString()] = editor;
    }

    /// <summary>
    /// Appends a group header separator label spanning the width of the vertical column box.
    /// </summary>
    /// <param name="container">The vertical column container.</param>
    /// <param name="groupLabel">The group heading text.</param>
    private static void AppendGroupHeader(VBox container, string groupLabel)
    {
        var hbxGroupHeader = new HBox(false, 4);
        var lblGroupHeader = new Gtk.Label();
        lblGroupHeader.Markup = "<span foreground=\"#555555\" weight=\"bold\">" + GLib.Markup.EscapeText(groupLabel) + "</span>";
        lblGroupHeader.Xalign = 0.0f;
        hbxGroupHeader.PackStart(lblGroupHeader, false, false, 0);
        lblGroupHeader.Show();

        var hsSpacer = new HSeparator();
        hbxGroupHeader.PackStart(hsSpacer, true, true, 0);
        hsSpacer.Show();

        container.PackStart(hbxGroupHeader, false, false, 4);
        hbxGroupHeader.Show();
    }

    /// <summary>
    /// Builds the starter editor widget for a concrete custom CRM field.
    /// </summary>
    /// <param name="field">The field definition.</param>
    /// <returns>The appropriate editor Widget.</returns>
    private Widget BuildFieldEditor(CrmActivityFieldDefinition field)
    {
        // Every readable shape built here has to match the casts in GetWidgetValue,
        // SetWidgetValue, ClearWidgetValue and GetTraversalWidget.
        switch (field.FieldType)
        {
            case CrmFieldType.Text:
                // Text fields are a plain Entry holding the DefaultValue when one is given.
                var txtText = new Entry();
                if (!string.IsNullOrEmpty(field.DefaultValue)) txtText.Text = field.DefaultValue;
                return txtText;

            case CrmFieldType.LongText:
                // Long text is a word-wrapping TextView inside an 80-pixel ScrolledWindow; readers
                // reach it through scrolled.Child.
                var scrolledText = new ScrolledWindow { HeightRequest = 80, ShadowType = ShadowType.In };
                var tvLongText = new TextView { WrapMode = WrapMode.Word };
                if (!string.IsNullOrEmpty(field.DefaultValue)) tvLongText.Buffer.Text = field.DefaultValue;
                scrolledText.Add(tvLongText);
                tvLongText.Show();
                return scrolledText;

            case CrmFieldType.Integer:
                // Integer values are entered as plain text in a 200-pixel entry; the text is
                // stored as a string, not parsed as a number.
                var txtInt = new Entry { WidthRequest = 200 };
                if (!string.IsNullOrEmpty(field.DefaultValue)) txtInt.Text = field.DefaultValue;
                return txtInt;

            case CrmFieldType.Date:
                // A date editor is an HBox holding an entry followed by a pick button. Readers
                // depend on the entry being the first child.
                var hbxDate = new HBox(false, 1) { WidthRequest = 250 };
                var txtDateFld = new Gtk.Entry();
                hbxDate.PackStart(txtDateFld, true, true, 0);
                txtDateFld.Show();
                var btnDateFld = CreatePickButton();
                hbxDate.PackStart(btnDateFld, false, false, 0);
                btnDateFld.Show();
                ChooseFieldHelper.AttachHandlers(txtDateFld, btnDateFld, DataField.PaymentDate, null, null);
                return hbxDate;

            case CrmFieldType.DateTime:
                // A date-time editor holds the date entry, the pick button and a time entry, in
                // that order. Readers use OfType<Entry>, so the date must stay the first entry and
                // the time the second.
                var hbxDateTime = new HBox(false, 1) { WidthRequest = 250 };
                var txtDateTimeFld = new Gtk.Entry();
                hbxDateTime.PackStart(txtDateTimeFld, true, true, 0);
                txtDateTimeFld.Show();
                var btnDateTimeFld = CreatePickButton();
                hbxDateTime.PackStart(btnDateTimeFld, false, false, 0);
                btnDateTimeFld.Show();
                ChooseFieldHelper.AttachHandlers(txtDateTimeFld, btnDateTimeFld, DataField.PaymentDate, null, null);
                var txtTimeFld = new Gtk.Entry { WidthRequest = 80 };
                // A new date-time editor starts with the time "00:00", the same fallback
                // GetWidgetValue uses when no second entry is found.
                txtTimeFld.Text = "00:00";
                hbxDateTime.PackStart(txtTimeFld, false, false, 0);
                txtTimeFld.Show();
                return hbxDateTime;

            case CrmFieldType.Dropdown:
                var cmbDropdown = new ComboBox { WidthRequest = 300 };
                // Column 0 holds the stored value and column 1 the displayed text; the renderer
                // below shows column 1.
                var store = new ListStore(typeof(string), typeof(string));
                if (field.DropdownValues != null && field.DropdownValues.Length > 0)
                {
                    foreach (var opt in field.DropdownValues)
                    {
                        // ParseDropdownEntry turns each configured entry into a pair: Item1 goes
                        // into column 0 and Item2 into column 1.
                        var parsed = CrmActivityFieldDefinition.ParseDropdownEntry(opt);
                        store.AppendValues(parsed.Item1, parsed.Item2);
                    }
                }
                cmbDropdown.Model = store;
                var renderer = new CellRendererText();
                cmbDropdown.PackStart(renderer, true);
                cmbDropdown.AddAttribute(renderer, "text", 1);
                // The default goes to SetSelection first. If nothing becomes active, column 1 is
                // searched for that exact text, so a default given as display text also selects
                // its row.
                if (!string.IsNullOrEmpty(field.DefaultValue))
                {
                    cmbDropdown.SetSelection(field.DefaultValue);
                    if (cmbDropdown.Active < 0)
                    {
                        cmbDropdown.Model.Foreach((model, path, iter) =>
                        {
                            if ((string)model.GetValue(iter, 1) == field.DefaultValue)
                            {
                                cmbDropdown.SetActiveIter(iter);
                                // Returning true stops Foreach at the first matching row;
                                // returning false moves on to the next one.
                                return true;
                            }
                            return false;
                        });
                    }
                }
                return cmbDropdown;

            case CrmFieldType.OrderNumber:
                // An order number is an entry plus a pick button, wired with the same DataField as
                // the partner chooser.
                var hbxOrder = new HBox(false, 1) { WidthRequest = 300 };
                var txtOrderNum = new Entry();
                hbxOrder.PackStart(txtOrderNum, true, true, 0);
                txtOrderNum.Show();
                var btnOrderNum = CreatePickButton();
                hbxOrder.PackStart(btnOrderNum, false, false, 0);
                btnOrderNum.Show();
                ChooseFieldHelper.AttachHandlers(txtOrderNum, btnOrderNum, DataField.ProductionItemDescription13, null, null);
                return hbxOrder;

            case CrmFieldType.CheckBox:
                var chkBool = new CheckButton();
                if (!string.IsNullOrEmpty(field.DefaultValue))
                {
                    // Only "true", in any letter case, checks the box; any other non-empty default
                    // leaves it unchecked.
                    chkBool.Active = field.DefaultValue.Equals("true", StringComparison.OrdinalIgnoreCase);
                }
                return chkBool;

            case CrmFieldType.DetailPicker:
                return BuildDetailPickerEditor(field);

            default:
                // Unlisted field types fall back to a plain Entry, which GetWidgetValue reads
                // through its default branch.
                return new Entry();
        }
    }

    /// <summary>
    /// Creates a generic "..." ellipsis picker button.
    /// </summary>
    /// <returns>The created Button widget.</returns>
    private static Button CreatePickButton()
    {
        // Builds a button whose only content is a "..." label padded by 3 pixels. The button is
        // not shown here, so each caller calls Show.
        var btn = new Button();
        var hbox = new HBox();
        var lbl = new Gtk.Label("...");
        hbox.PackStart(lbl, false, false, 3);
        lbl.Show();
        hbox.Show();
        btn.Add(hbox);
        return btn;
    }

    /// <summary>
    /// Builds a container widget for CrmItemDetailFields multifield values.
    /// </summary>
    /// <param name="field">The field definition containing settings.</param>
    /// <returns>A container Widget housing the item entry and the enabled detail entries.</returns>
    private Widget BuildDetailPickerEditor(CrmActivityFieldDefinition field)
    {
        // The item row comes first, and each enabled detail row follows as a further child of this
        // box.
        var vboxMain = new VBox(false, 2) { WidthRequest = 300 };

        var hboxItem = new HBox(false, 1);
        // The name "txtDpItem" lets ClearWidgetValue tell the item entry apart from the detail
        // entries; GetMainItemEntry finds it by position instead.
        var txtItem = new Entry { Name = "txtDpItem" };
        hboxItem.PackStart(txtItem, true, true, 0);
        txtItem.Show();

        var btnPickItem = CreatePickButton();
        hboxItem.PackStart(btnPickItem, false, false, 0);
        btnPickItem.Show();

        // The item entry is wired to its own chooser through the DataField argument.
        ChooseFieldHelper.AttachHandlers(txtItem, btnPickItem, DataField.ItemFifoInternalCardDocumentNumber, null, null);

        vboxMain.PackStart(hboxItem, false, false, 0);
        hboxItem.Show();

        // Each set bit adds one detail row, in the order Serial, Expiration, Production, Lot,
        // Location; BuildOrderedEntryList follows the same order for focus.
        var flags = field.ItemDetailFields;

        if ((flags & CrmItemDetailFields.Serial) != 0)
            AppendDetailRow(vboxMain, Translator.GetString("Серија"), "txtDpSerial", false);

        // Only the expiration and production rows get a date picker, through the true
        // hasDatePicker argument.
        if ((flags & CrmItemDetailFields.ExpirationDate) != 0)
            AppendDetailRow(vboxMain, Translator.GetString("Рок на употреба"), "txtDpExpiration", true);

        if ((flags & CrmItemDetailFields.ProductionDate) != 0)
            AppendDetailRow(vboxMain, Translator.GetString("Датум на производство"), "txtDpProduction", true);

        if ((flags & CrmItemDetailFields.Lot) != 0)
            AppendDetailRow(vboxMain, Translator.GetString("Партија"), "txtDpLot", false);

        if ((flags & CrmItemDetailFields.LotLocation) != 0)
            AppendDetailRow(vboxMain, Translator.GetString("Локација"), "txtDpLocation", false);

        return vboxMain;
    }

    /// <summary>
    /// Appends an indented sub-detail field row.
    /// </summary>
    private void AppendDetailRow(VBox container, string label, string entryName, bool hasDatePicker)
    {
        var hboxRow = new HBox(false, 4);

        var lblRow = new Gtk.Label(label);
        lblRow.Xalign = 0.0f;
        lblRow.WidthRequest = 120;

        // The Alignment indents the label by 20 pixels, and its zero scale keeps the label at its
        // requested 120-pixel width.
        var alignRow = new Gtk.Alignment(0.0f, 0.5f, 0.0f, 0.0f);
        alignRow.LeftPadding = 20;
        alignRow.Add(lblRow);
        lblRow.Show();
        hboxRow.PackStart(alignRow, false, false, 0);
        alignRow.Show();

        // The entry must be a direct child of the row HBox, because FindInnerEntry searches only
        // that level. Its name is the key used later to find it.
        var txtRow = new Entry { Name = entryName };
        hboxRow.PackStart(txtRow, true, true, 0);
        txtRow.Show();

        // Date rows add a pick button after the entry, wired to the same date chooser as the other
        // date fields.
        if (hasDatePicker)
        {
            var btnRow = CreatePickButton();
            hboxRow.PackStart(btnRow, false, false, 0);
            btnRow.Show();
            ChooseFieldHelper.AttachHandlers(txtRow, btnRow, DataField.PaymentDate, null, null);
        }

        container.PackStart(hboxRow, false, false, 0);
        hboxRow.Show();
    }

    /// <summary>
    /// Retrieves an inner entry widget by its name.
    /// </summary>
    /// <param name="vbxDetailPicker">The outer container.</param>
    /// <param name="entryName">The target entry name.</param>
    /// <returns>The target Gtk.Entry, or null.</returns>
    private Gtk.Entry FindInnerEntry(VBox vbxDetailPicker, string entryName)
    {
        // Searches one level deep only, through the direct HBox children and their direct Entry
        // children. The label is wrapped in an Alignment, so only entries match.
        foreach (Widget child in vbxDetailPicker.Children)
        {
            if (child is HBox hbox)
            {
                foreach (Widget innerChild in hbox.Children)
                {
                    if (innerChild is Gtk.Entry entry && entry.Name == entryName)
                    {
                        return entry;
                    }
                }
            }
        }
        // Returns null when the flag's row was never built, and callers skip that value.
        return null;
    }

    /// <summary>
    /// Retrieves the main source item entry widget of a CrmItemDetailFields DetailPicker.
    /// </summary>
    /// <param name="vbxDetailPicker">The outer container.</param>
    /// <returns>The main item entry Gtk.Entry, or null.</returns>
    private Gtk.Entry GetMainItemEntry(VBox vbxDetailPicker)
    {
        // Relies on the item row being child 0 and the item entry being its first child, as
        // BuildDetailPickerEditor creates them; any other shape gives null.
        if (vbxDetailPicker.Children.Length > 0 && vbxDetailPicker.Children[0] is HBox hboxMain)
        {
            if (hboxMain.Children.Length > 0 && hboxMain.Children[0] is Entry txtMain)
            {
                return txtMain;
            }
        }
        return null;
    }

    /// <summary>
    /// Looks up the typed item by name and stores it with its lot details as the field's detail.
    /// </summary>
    /// <param name="widget">The container.</param>
    /// <param name="field">The field definition.</param>
    private void ExtractDetailPickerValue(Widget widget, CrmActivityFieldDefinition field)
    {
        // A widget of any other shape is ignored, and nothing is stored for the field.
        if (!(widget is VBox vbxDetailPicker)) return;

        Gtk.Entry txtItemNameEntry = GetMainItemEntry(vbxDetailPicker);
        // A blank item name returns early and leaves the field's stored value and detail as they
        // were.
        if (txtItemNameEntry == null || string.IsNullOrWhiteSpace(txtItemNameEntry.Text)) return;

        string itemNameText = txtItemNameEntry.Text.Trim();
        // The item is looked up by its exact trimmed name. An unknown name stores nothing for the
        // field, including the detail rows.
        var item = Warehouse.Business.Entities.Item.GetByName(itemNameText);
        if (item == null) return;

        // The field value holds the typed item name, which PopulateCustomFields and
        // LoadCrmActivityDetails use as display text.
        m_activity.SetFieldValue(field.Id.ToString(), itemNameText);

        // An existing detail for the field is reused, so data not overwritten below stays on it;
        // otherwise a new detail is created.
        var detail = m_activity.GetDetailForField(field.Id) ?? new CrmActivityDetail();
        detail.ItemId = item.Id;
        // The detail is evaluated against the found item, and its quantity is fixed at 1.
        detail.ItemEvaluate(new ItemEvaluateArgs { Item = item });
        detail.Quantity = 1;

        CrmItemDetailFields flags = field.ItemDetailFields;
        string lot = null;
        string serial = null;
        DateTime? exp = null, prod = null;
        string location = null;

        // Each detail value is read only when its flag is set and its entry is non-blank, and it
        // is trimmed; otherwise it stays null.
        if ((flags & CrmItemDetailFields.Lot) != 0)
        {
            var txtLot = FindInnerEntry(vbxDetailPicker, "txtDpLot");
            if (txtLot != null && !string.IsNullOrWhiteSpace(txtLot.Text)) lot = txtLot.Text.Trim();
        }

        if ((flags & CrmItemDetailFields.ExpirationDate) != 0)
        {
            var txtExp = FindInnerEntry(vbxDetailPicker, "txtDpExpiration");
            if (txtExp != null && !string.IsNullOrWhiteSpace(txtExp.Text))
            {
                // GetDateValue yields DateTime.MinValue for text it cannot parse, and that is
                // treated as no date.
                DateTime parsed = BusinessDomain.GetDateValue(txtExp.Text.Trim());
                if (parsed != DateTime.MinValue) exp = parsed;
            }
        }

        if ((flags & CrmItemDetailFields.ProductionDate) != 0)
        {
            var txtProd = FindInnerEntry(vbxDetailPicker, "txtDpProduction");
            if (txtProd != null && !string.IsNullOrWhiteSpace(txtProd.Text))
            {
                DateTime parsed = BusinessDomain.GetDateValue(txtProd.Text.Trim());
                if (parsed != DateTime.MinValue) prod = parsed;
            }
        }

        if ((flags & CrmItemDetailFields.Serial) != 0)
        {
            var txtSer = FindInnerEntry(vbxDetailPicker, "txtDpSerial");
            if (txtSer != null && !string.IsNullOrWhiteSpace(txtSer.Text)) serial = txtSer.Text.Trim();
        }

        if ((flags & CrmItemDetailFields.LotLocation) != 0)
        {
            var txtLocation = FindInnerEntry(vbxDetailPicker, "txtDpLocation");
            if (txtLocation != null && !string.IsNullOrWhiteSpace(txtLocation.Text)) location = txtLocation.Text.Trim();
        }

        // Collects the parsed values into one Lot, which LotEvaluate applies to the detail.
        var lotMetadata = new Lot
        {
            SerialNumber = serial,
            ExpirationDate = exp,
            ProductionDate = prod,
            Name = lot,
            Location = location
        };

        // In lot mode the detail's lot properties are cleared and Lot is set to the unspecified
        // value before LotEvaluate, so values left on a reused detail are reset first.
        if (BusinessDomain.AppConfiguration.ItemsManagementUseLots)
        {
            detail.SerialNumber = null;
            detail.ExpirationDate = null;
            detail.ProductionDate = null;
            detail.Lot = Lot.UnspecifiedItemPropertyValue;
            detail.LotLocation = null;
        }

        detail.LotEvaluate(lotMetadata);

        // Outside lot mode the location is also stored as a property under the GoodsSizeId key,
        // which PopulateDetailPickerValue reads back in the same mode.
        if (!BusinessDomain.AppConfiguration.ItemsManagementUseLots && location != null)
        {
            detail.SetPropertyValue(DataField.GoodsSizeId.ToString(), location);
        }

        // Stores the detail under the field's Id, where GetDetailForField finds it on the next
        // save or population.
        m_activity.SetDetailForField(field.Id, detail);
    }

    /// <summary>
    /// Populates the custom field widgets from the values stored in the activity.
    /// </summary>
    private void PopulateCustomFields()
    {
        // Without fields there is nothing to fill.
        if (m_activityTypeDefinition?.Fields == null) return;

        foreach (var field in m_activityTypeDefinition.Fields)
        {
            // Fields without a registered editor are skipped.
            if (!m_customFieldWidgets.TryGetValue(field.Id.ToString(), out Widget widget)) continue;

            if (field.FieldType == CrmFieldType.DetailPicker)
            {
                PopulateDetailPickerValue(field, widget);
            }
            else if (field.FieldType == CrmFieldType.Date || field.FieldType == CrmFieldType.DateTime)
            {
                PopulateDateValue(field, widget);
            }
            else if (field.FieldType == CrmFieldType.CheckBox)
            {
                if (widget is CheckButton chk)
                {
                    // Check boxes are stored as integers, and any non-zero value checks the box.
                    // With no stored value the box keeps its default state.
                    long? storedValue = m_activity.GetIntPropertyValue(field.Id.ToString());
                    if (storedValue.HasValue) chk.Active = storedValue.Value != 0;
                }
            }
            else
            {
                // Other types are stored as strings. An empty value leaves the editor's current
                // text, so defaults survive.
                string value = m_activity.GetFieldValue(field.Id.ToString());
                if (!string.IsNullOrEmpty(value))
                {
                    SetWidgetValue(widget, field.FieldType, value);
                }
            }
        }
    }

    /// <summary>
    /// Fills a detail picker with the item name and lot details of the stored detail.
    /// </summary>
    /// <param name="field">The field definition.</param>
    /// <param name="widget">The detail picker container.</param>
    private void PopulateDetailPickerValue(CrmActivityFieldDefinition field, Widget widget)
    {
        // Only the VBox shape built by BuildDetailPickerEditor is handled.
        if (!(widget is VBox vbxDetailPicker)) return;

        CrmActivityDetail detail = m_activity.GetDetailForField(field.Id);
        if (detail == null) return;

        Gtk.Entry txtItem = GetMainItemEntry(vbxDetailPicker);
        // The item entry is filled from the detail's item name only when that name is non-empty.
        if (txtItem != null && !string.IsNullOrEmpty(detail.ItemName))
        {
            txtItem.Text = detail.ItemName;
        }

        CrmItemDetailFields flags = field.ItemDetailFields;
        string serial, expiration, production, lot, location;

        // Values are read from the same places that ExtractDetailPickerValue wrote them to under
        // the same ItemsManagementUseLots setting. In lot mode an unspecified Lot is shown as
        // empty.
        if (BusinessDomain.AppConfiguration.ItemsManagementUseLots)
        {
            serial = detail.SerialNumber;
            expiration = detail.ExpirationDate.HasValue ? BusinessDomain.GetFormattedDate(detail.ExpirationDate.Value) : null;
            production = detail.ProductionDate.HasValue ? BusinessDomain.GetFormattedDate(detail.ProductionDate.Value) : null;
            lot = detail.Lot != Lot.UnspecifiedItemPropertyValue ? detail.Lot : null;
            location = detail.LotLocation;
        }
        else
        {
            // Outside lot mode the values come from named string and date properties of the
            // detail; the location uses the GoodsSizeId key that the save step writes.
            serial = detail.GetStringPropertyValue(StringResolver.ResolveString(-1290954703));
            DateTime? exp = detail.GetDateTimePropertyValue(StringResolver.ResolveString(-1290961070));
            expiration = exp.HasValue ? BusinessDomain.GetFormattedDate(exp.Value) : null;
            DateTime? prod = detail.GetDateTimePropertyValue(StringResolver.ResolveString(-1290961729));
            production = prod.HasValue ? BusinessDomain.GetFormattedDate(prod.Value) : null;
            lot = detail.GetStringPropertyValue(StringResolver.ResolveString(-1290954626));
            location = detail.GetStringPropertyValue(DataField.GoodsSizeId.ToString());
        }

        // A row is filled only when its flag is set, its entry exists and the value is non-empty;
        // otherwise the entry keeps its text.
        if ((flags & CrmItemDetailFields.Serial) != 0)
        {
            var txtSer = FindInnerEntry(vbxDetailPicker, "txtDpSerial");
            if (txtSer != null && !string.IsNullOrEmpty(serial)) txtSer.Text = serial;
        }

        if ((flags & CrmItemDetailFields.ExpirationDate) != 0)
        {
            var txtExp = FindInnerEntry(vbxDetailPicker, "txtDpExpiration");
            if (txtExp != null && !string.IsNullOrEmpty(expiration)) txtExp.Text = expiration;
        }

        if ((flags & CrmItemDetailFields.ProductionDate) != 0)
        {
            var txtProd = FindInnerEntry(vbxDetailPicker, "txtDpProduction");
            if (txtProd != null && !string.IsNullOrEmpty(production)) txtProd.Text = production;
        }

        if ((flags & CrmItemDetailFields.Lot) != 0)
        {
            var txtLot = FindInnerEntry(vbxDetailPicker, "txtDpLot");
            if (txtLot != null && !string.IsNullOrEmpty(lot)) txtLot.Text = lot;
        }

        if ((flags & CrmItemDetailFields.LotLocation) != 0)
        {
            var txtLocation = FindInnerEntry(vbxDetailPicker, "txtDpLocation");
            if (txtLocation != null && !string.IsNullOrEmpty(location)) txtLocation.Text = location;
        }
    }

    /// <summary>
    /// Fills the date (and time) entries of a date field from the stored value.
    /// </summary>
    /// <param name="field">The field definition.</param>
    /// <param name="widget">The date field container.</param>
    private void PopulateDateValue(CrmActivityFieldDefinition field, Widget widget)
    {
        // Nothing is done for a missing stored date or a widget that is not an HBox.
        DateTime? dtParsed = m_activity.GetDateTimePropertyValue(field.Id.ToString());
        if (!dtParsed.HasValue || !(widget is HBox hboxDate)) return;

        // A date editor yields one entry here and a date-time editor two, because the pick button
        // is not an Entry.
        var entries = hboxDate.Children.OfType<Gtk.Entry>().ToArray();
        if (entries.Length == 0) return;

        entries[0].Text = BusinessDomain.GetFormattedDate(dtParsed.Value);
        // The time is written in 24-hour "HH:mm" form, so a stored 14:05 shows as "14:05" and not
        // "2:05 PM".
        if (field.FieldType == CrmFieldType.DateTime && entries.Length >= 2)
            entries[1].Text = dtParsed.Value.ToString("HH:mm");
    }

    /// <summary>
    /// Sets the value of a dynamic UI widget based on its custom field type.
    /// </summary>
    /// <param name="widget">The source widget control.</param>
    /// <param name="fieldType">The type descriptor.</param>
    /// <param name="value">The assigned string value.</param>
    private void SetWidgetValue(Widget widget, CrmFieldType fieldType, string value)
    {
        // PopulateCustomFields sends DetailPicker, Date, DateTime and CheckBox fields elsewhere,
        // so only the remaining types reach this switch from there; types without a case are left
        // unchanged.
        switch (fieldType)
        {
            case CrmFieldType.Text:
            case CrmFieldType.Integer:
                if (widget is Entry entry) entry.Text = value;
                break;
            case CrmFieldType.OrderNumber:
                // Writes into the first child entry of the order number HBox.
                if (widget is HBox hboxOrder && hboxOrder.Children.Length > 0 && hboxOrder.Children[0] is Entry txtOrder)
                    txtOrder.Text = value;
                break;
            case CrmFieldType.LongText:
                if (widget is ScrolledWindow scrolled && scrolled.Child is TextView tv)
                    tv.Buffer.Text = value;
                break;
            case CrmFieldType.Dropdown:
                // The stored value is passed to SetSelection; the display-text search used for
                // defaults is not repeated here.
                if (widget is ComboBox combo) combo.SetSelection(value);
                break;
            case CrmFieldType.DetailPicker:
                // Writes the value into the item entry at the same position that GetMainItemEntry
                // reads.
                if (widget is VBox vbxDetailPicker && vbxDetailPicker.Children.Length > 0 && vbxDetailPicker.Children[0] is HBox hboxMain &&
                    hboxMain.Children.Length > 0 && hboxMain.Children[0] is Entry txtMain)
                {
                    txtMain.Text = value;
                }
                break;
        }
    }

    /// <summary>
    /// Returns current widget values mapped into string payload.
    /// </summary>
    /// <param name="widget">The source UI widget.</param>
    /// <param name="field">The field definition.</param>
    /// <returns>Value string or null if the widget does not match.</returns>
    private string GetWidgetValue(Widget widget, CrmActivityFieldDefinition field)
    {
        // Returns null when the widget does not have the expected shape, and callers treat that as
        // an empty value.
        switch (field.FieldType)
        {
            case CrmFieldType.Text:
            case CrmFieldType.Integer:
                return (widget as Entry)?.Text;
            case CrmFieldType.LongText:
                if (widget is ScrolledWindow scrolled && scrolled.Child is TextView tv)
                    return tv.Buffer.Text;
                return null;
            case CrmFieldType.Date:
            // Date fields share this branch and return the raw date text, which SaveFromWindow
            // parses later.
            case CrmFieldType.OrderNumber:
                if (widget is HBox hboxOrder && hboxOrder.Children.Length > 0 && hboxOrder.Children[0] is Entry txtOrder)
                    return txtOrder.Text;
                return null;
            case CrmFieldType.DateTime:
                if (widget is HBox hboxDt)
                {
                    var entries = hboxDt.Children.OfType<Gtk.Entry>().ToArray();
                    // A blank date returns an empty string even when a time is set, so a required
                    // date-time needs a date. A date text D with time "09:30" returns "D 09:30"
                    // for GetDateTimeValue.
                    string dt = entries.Length > 0 ? entries[0].Text : string.Empty;
                    if (string.IsNullOrWhiteSpace(dt)) return string.Empty;
                    string tm = entries.Length > 1 ? entries[1].Text : "00:00";
                    return dt + " " + tm;
                }
                return null;
            case CrmFieldType.Dropdown:
                // Returns the combo's selected value as a string, or null when GetSelectedValue
                // gives null.
                if (widget is ComboBox combo) return combo.GetSelectedValue()?.ToString();
                return null;
            case CrmFieldType.CheckBox:
                // Yields "true" or "false" and never a blank string, so a required check box
                // passes the required-field check whether it is checked or not.
                if (widget is CheckButton cb) return cb.Active.ToString().ToLower();
                return null;
            case CrmFieldType.DetailPicker:
                // Only the item name is returned, so a required detail picker is satisfied by any
                // non-blank item text.
                if (widget is VBox vbxDetailPicker) return GetMainItemEntry(vbxDetailPicker)?.Text;
                return null;
            default:
                // Unknown types were built as a plain Entry, so they are read the same way.
                return (widget as Entry)?.Text;
        }
    }

    #endregion

    #region Event handlers

    /// <summary>
    /// Called by the page container before this work page is added.
    /// </summary>
    public override void OnPageAdding()
    {
        // The access check runs before OnPageAddingFinish; throwing WorkPageAddException stops the
        // page from being added.
        if (!BusinessDomain.RestrictionTree.HasAccess("RibbonPageOperations.miCrm"))
        {
            throw new WorkPageAddException(Translator.GetString("Немате дозвола за пристап до оваа операција."));
        }

        OnPageAddingFinish();
    }

    /// <summary>
    /// Checks required custom fields before saving.
    /// </summary>
    /// <returns>True if valid; false if required field is empty.</returns>
    private bool CheckRequiredFields()
    {
        // Without a definition the check fails silently and the save does not go ahead.
        if (m_activityTypeDefinition == null) return false;

        // A required partner must be named, and by the name of a partner, or SaveFromWindow would
        // save the activity under the default partner.
        if (m_activityTypeDefinition.RequirePartner && (string.IsNullOrWhiteSpace(txtPartner.Text) || Partner.GetByName(txtPartner.Text) == null))
        {
            MessageError.ShowDialog(
               Translator.GetString("Договорувач е задолжително поле."),
               ErrorSeverity.Medium);
            txtPartner.GrabFocus();
            return false;
        }

        // Fields are checked in definition order, not SortOrder. The first empty required field in
        // that order is reported and focused, and fields without an editor are skipped.
        foreach (var field in m_activityTypeDefinition.Fields)
        {
            if (field.IsRequired && m_customFieldWidgets.TryGetValue(field.Id.ToString(), out Widget widget))
            {
                string val = GetWidgetValue(widget, field);
                if (string.IsNullOrWhiteSpace(val))
                {
                    MessageError.ShowDialog(
                       string.Format(Translator.GetString("Полето \"{0}\" е задолжително."), field.Label),
                       ErrorSeverity.Medium);
                    // Focus goes to the field's first entry for composite editors, so the user
                    // lands where typing fixes the error.
                    GrabFocusForCrmField(widget);
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Validates, maps, and commits window field values.
    /// </summary>
    private void SaveFromWindow()
    {
        // Unparsable date text falls back to today rather than stopping the save.
        DateTime parsedDate = BusinessDomain.GetDateValue(txtDate.Text);
        if (parsedDate != DateTime.MinValue)
        {
            m_activity.Date = parsedDate;
        }
        else
        {
            m_activity.Date = BusinessDomain.Today;
        }

        // The partner changes only when the typed name resolves; otherwise the earlier PartnerId
        // stays.
        if (!string.IsNullOrWhiteSpace(txtPartner.Text))
        {
            Partner partner = Partner.GetByName(txtPartner.Text);
            if (partner != null) m_activity.PartnerId = partner.Id;
        }

        if (m_activity.PartnerId <= 0)
        {
            // An activity with no positive partner id is saved with partner id 1.
            m_activity.PartnerId = 1;
        }

        if (!string.IsNullOrWhiteSpace(txtUser.Text))
        {
            // The user is replaced only when the name resolves, and there is no fallback id.
            User user = User.GetByName(txtUser.Text);
            if (user != null) m_activity.LoggedUserId = user.Id;
        }

        if (m_activity.LocationId <= 0)
        {
            // A missing location is likewise saved as location id 1.
            m_activity.LocationId = 1;
        }

        // Dynamic fields extraction
        if (m_activityTypeDefinition?.Fields != null)
        {
            // Fields are written in definition order; each type uses its own way of being stored.
            foreach (var field in m_activityTypeDefinition.Fields)
            {
                if (!m_customFieldWidgets.TryGetValue(field.Id.ToString(), out Widget widget)) continue;

                if (field.FieldType == CrmFieldType.DetailPicker)
                {
                    // Detail pickers store both the item name and the detail themselves and may
                    // leave the old values in place.
                    ExtractDetailPickerValue(widget, field);
                }
                else if (field.FieldType == CrmFieldType.CheckBox)
                {
                    // Stored as a long 1 or 0, matching the GetIntPropertyValue read in
                    // PopulateCustomFields.
                    if (widget is CheckButton chk) m_activity.SetFieldValue(field.Id.ToString(), (long?)(chk.Active ? 1 : 0));
                }
                else
                {
                    string val = GetWidgetValue(widget, field);
                    // Empty editors are skipped, so the previously stored value for that field
                    // remains.
                    if (string.IsNullOrEmpty(val)) continue;

                    // Try typed mapping for standard date picks
                    switch (field.FieldType)
                    {
                        case CrmFieldType.Date:
                            // Date text that does not parse is not stored, which leaves any
                            // earlier value.
                            DateTime dt = BusinessDomain.GetDateValue(val);
                            if (dt != DateTime.MinValue) m_activity.SetFieldValue(field.Id.ToString(), (DateTime?)dt);
                            break;
                        case CrmFieldType.DateTime:
                            // The combined "date time" string from GetWidgetValue is parsed here;
                            // on failure nothing is stored.
                            DateTime dtm = BusinessDomain.GetDateTimeValue(val);
                            if (dtm != DateTime.MinValue) m_activity.SetFieldValue(field.Id.ToString(), (DateTime?)dtm);
                            break;
                        default:
                            // Text, long text, integer, dropdown and order number values are
                            // stored as plain strings.
                            m_activity.SetFieldValue(field.Id.ToString(), val);
                            break;
                    }
                }
            }
        }

        // Commit exceptions propagate to OnSaveButtonClicked, which reports them and keeps the
        // page open.
        m_activity.Commit();
    }

    /// <summary>
    /// Saves the activity, offers printing and closes the page.
    /// </summary>
    private void OnSaveButtonClicked(object sender, EventArgs e)
    {
        // Required fields are checked first, so the license message appears only once the input is
        // complete.
        if (!CheckRequiredFields()) return;

        // check license before committing
        LicenseStatusConsumer lic = LicenseStatusConsumer.GetInstance();
        // Saving requires a license consumer whose secondary status is Active; a null consumer
        // counts as not active.
        if ((lic == null) || (lic.GetSecondaryStatus() != Warehouse.Business.Licensing.LicenseConsumerStatus.Active))
        {
            LicenseManager.ShowErrorDialog(Translator.GetString("Ова барање не е активно овозможен со лиценцата."));
            return;
        }

        try
        {
            // Any exception during save is reported with high severity, and the method returns
            // before the event, printing or closing.
            SaveFromWindow();
        }
        catch (Exception ex)
        {
            MessageError.ShowDialog(Translator.GetString("Настана грешка при снимањето."), ErrorSeverity.High, ex);
            return;
        }

        // Subscribers are told only after a commit that did not throw.
        m_operationSaved?.Invoke(this, new OperationSavedEventArgs(m_activity));

        // The menu is pointed at the activity now, because it ignores activities without a
        // positive Id.
        RefreshCreatedEntitiesMenu();

        m_isEditMode = true;

        // The print prompt runs before the page closes, while m_activity is still in use here.
        PromptPrintAfterCommit();
        OnPageClose();
    }

    /// <summary>
    /// Prompts the user to print after this operation commits, then renders the
    /// chosen templates into the standard CrmActivityDocument print flow.
    /// </summary>
    private void PromptPrintAfterCommit()
    {
        // Nothing is offered when printing is not available.
        if (!PrinterHelper.IsPrintingAvailable()) return;

        // The type id is taken from the activity's own definition; without one, nothing is
        // printed.
        Guid? type_id = m_activity?.ActivityTypeDefinition?.Id;
        if (type_id == null) return;

        // Only document configurations with a non-empty template name count as printable.
        List<CrmActivityDocumentConfig> available = CrmActivityTypeManager
            .GetDocumentsForActivityType(type_id.Value)
            .Where(d => !string.IsNullOrEmpty(d.TemplateName))
            .ToList();

        if (available.Count == 0) return;

        // Templates are configured for this activity type; ask the user unless a choice was remembered.
        var print_mode = BusinessDomain.AppConfiguration.GetPrintDocument<CrmActivityDocument>();
        bool do_print;
        // A stored Yes prints without asking and Ask shows the dialog; any other state, such as a
        // remembered No, returns without printing.
        if (print_mode == AskDialogState.Yes)
        {
            do_print = true;
        }
        else if (print_mode == AskDialogState.Ask)
        {
            using (var msg = new MessageYesNoRemember(
                Translator.GetString("Ова барање ќе се снима. Дали сакате да го отпечатите?"),
                string.Empty, Translator.GetString("Помни го изборот."), "printResponseCrm"))
            {
                do_print = msg.Run() == ResponseType.Yes;
                // Remembering the answer stores Yes or No, so later saves skip the dialog.
                if (msg.RememberChoice)
                    BusinessDomain.AppConfiguration.SetPrintDocument<CrmActivityDocument>(
                        do_print ? AskDialogState.Yes : AskDialogState.No);
            }
        }
        else
        {
            return;
        }

        if (!do_print) return;

        // Let the operator pick which of the available templates to print.
        List<CrmActivityDocumentConfig> chosen;
        // A single template is printed directly, without the picker or the remembered selection.
        if (available.Count == 1)
        {
            chosen = available;
        }
        else
        {
            // With several templates the picker starts from the last remembered selection.
            // Cancelling or choosing nothing prints nothing, and the chosen set is saved for next
            // time.
            List<Guid> remembered = CrmActivityTypeManager.GetLastPrintSelection(type_id.Value);
            using (var picker = new CrmActivityDocumentPicker(available, remembered))
            {
                if (picker.Run() != ResponseType.Ok) return;
                chosen = picker.GetSelectedConfigs().ToList();
            }
            if (chosen.Count == 0) return;

            // Remember the picked set so the next save defaults to it.
            CrmActivityTypeManager.SaveLastPrintSelection(
                type_id.Value, chosen.Select(o => o.Id));
        }

        try
        {
            // The values/details are already committed by the caller; load the
            // related details so the flattened object carries them.
            m_activity.LoadDetails(false);

            // One document is built per chosen template through CreateCrmActivityDocument.
            Document[] documents = chosen
                .Select(CreateCrmActivityDocument)
                .ToArray();

            // One document opens in print preview; several go to the multiple-document print
            // dialog.
            if (documents.Length == 1)
            {
                FormHelper.PrintPreviewObject(documents[0]);
            }
            else
            {
                using (var dlg = new PrintMultipleInvoicesDialog(documents))
                {
                    dlg.Run();
                }
            }
        }
        catch (Exception ex)
        {
            // Print errors are only reported, because the activity was already committed before
            // printing began.
            MessageError.ShowDialog(
                Translator.GetString("Грешка при печатење на анкетата!"),
                ErrorSeverity.High, ex);
        }
    }

    /// <summary>
    /// Resets all fields on the page to their defaults.
    /// </summary>
    private void OnClearButtonClicked(object sender, EventArgs e)
    {
        // Only the widgets are reset; m_activity keeps its values until SaveFromWindow writes them
        // over.
        txtPartner.Text = string.Empty;
        txtUser.Text = BusinessDomain.LoggedInUser.Name;
        txtDate.Text = BusinessDomain.GetFormattedDate(BusinessDomain.Today);

        foreach (var kvp in m_customFieldWidgets)
        {
            // Finds the definition for each registered editor by comparing Id strings; editors
            // without a matching field are left untouched.
            var field = m_activityTypeDefinition?.Fields?.FirstOrDefault(f => f.Id.ToString() == kvp.Key);
            if (field != null)
            {
                ClearWidgetValue(kvp.Value, field);
            }
        }
    }

    /// <summary>
    /// Resets a dynamic UI field to its default value.
    /// </summary>
    /// <param name="widget">The widget container.</param>
    /// <param name="field">The field definition.</param>
    private void ClearWidgetValue(Widget widget, CrmActivityFieldDefinition field)
    {
        // Each type goes back to its DefaultValue or to empty text; DateTime and unlisted types
        // have no case and keep their text.
        switch (field.FieldType)
        {
            case CrmFieldType.Text:
            case CrmFieldType.Integer:
                if (widget is Entry entry) entry.Text = field.DefaultValue ?? string.Empty;
                break;
            case CrmFieldType.Date:
            case CrmFieldType.OrderNumber:
                // For date and order number editors only the first entry is reset.
                if (widget is HBox hboxField && hboxField.Children.Length > 0 && hboxField.Children[0] is Entry entryField)
                    entryField.Text = field.DefaultValue ?? string.Empty;
                break;
            case CrmFieldType.LongText:
                if (widget is ScrolledWindow scrolled && scrolled.Child is TextView tv)
                    tv.Buffer.Text = field.DefaultValue ?? string.Empty;
                break;
            case CrmFieldType.Dropdown:
                if (widget is ComboBox combo)
                {
                    // A dropdown with a default is reselected through SetSelection; without one,
                    // Active = -1 leaves no row selected.
                    if (!string.IsNullOrEmpty(field.DefaultValue))
                        combo.SetSelection(field.DefaultValue);
                    else
                        combo.Active = -1;
                }
                break;
            case CrmFieldType.CheckBox:
                if (widget is CheckButton cb)
                    cb.Active = !string.IsNullOrEmpty(field.DefaultValue) && field.DefaultValue.Equals("true", StringComparison.OrdinalIgnoreCase);
                break;
            case CrmFieldType.DetailPicker:
                if (widget is VBox vbxDetailPicker)
                {
                    var txtItem = GetMainItemEntry(vbxDetailPicker);
                    // The item entry is emptied first; the loop below then empties every other
                    // entry in each row, skipping "txtDpItem" by name.
                    if (txtItem != null) txtItem.Text = string.Empty;

                    foreach (Widget child in vbxDetailPicker.Children)
                    {
                        if (child is HBox hbox)
                        {
                            foreach (Widget innerChild in hbox.Children)
                            {
                                if (innerChild is Gtk.Entry innerEntry && innerEntry.Name != "txtDpItem")
                                {
                                    innerEntry.Text = string.Empty;
                                }
                            }
                        }
                    }
                }
                break;
        }
    }

    private void OnCloseButtonClicked(object sender, EventArgs e)
    {
        // Closing goes through RequestClose, and OnPageCloseRequested shows no confirmation.
        RequestClose();
    }

    /// <summary>
    /// Called when the user attempts closing the page.
    /// </summary>
    protected override void OnPageCloseRequested(object sender, WorkBookPageCloseArgs e)
    {
        // No prompt needed
    }

    private void OnEntityActionsMenuChanged(object sender, EventArgs e)
    {
        // The More Actions button is shown only while at least one top-level menu item is visible.
        m_btnMoreActions.Visible = m_entityActionsMenu.MainMenu.Children.Any(by => by.Visible);
    }

    /// <summary>
    /// Creates the printable document of this activity for the given template configuration.
    /// </summary>
    private Document CreateCrmActivityDocument(CrmActivityDocumentConfig config)
    {
        // Builds one printable document from the activity and a single template configuration.
        return new CrmActivityDocument(m_activity, config);
    }

    /// <summary>
    /// Closes the page on Escape.
    /// </summary>
    private void OnKeyPressEvent(object sender, KeyPressEventArgs e)
    {
        // Escape closes the page the same way as the Close button, whichever of the two
        // subscriptions caught the key.
        if (e.Event.Key == Gdk.Key.Escape)
        {
            RequestClose();
        }
    }

    #endregion

    #region Enter-key focus navigation

    /// <summary>
    /// Builds the ordered list of focusable entry widgets used for keyboard
    /// navigation: the header entries followed by the custom field editors.
    /// </summary>
    private void BuildOrderedEntryList()
    {
        // Clearing first keeps a rebuild from adding duplicates, which would confuse the IndexOf
        // lookups.
        m_orderedEntryWidgets.Clear();
        // The header entries come first in the order partner, user, date.
        m_orderedEntryWidgets.Add(txtPartner);
        m_orderedEntryWidgets.Add(txtUser);
        m_orderedEntryWidgets.Add(txtDate);

        // Without fields the list holds just the three header entries.
        if (m_activityTypeDefinition?.Fields == null) return;

        // SortOrder matches the layout order. In two-column mode chunks keep that order, so focus
        // runs down the left column and then the right one.
        foreach (var field in m_activityTypeDefinition.Fields.OrderBy(f => f.SortOrder))
        {
            if (!m_customFieldWidgets.TryGetValue(field.Id.ToString(), out Widget widget)) continue;

            if (field.FieldType == CrmFieldType.DetailPicker && widget is VBox vbx)
            {
                // The outer text entry (the item name) is the lead focusable.
                Gtk.Entry itemEntry = GetMainItemEntry(vbx);
                // The item entry is added first, then each detail row's entry; the scan skips the
                // item entry by reference so it is not added twice.
                if (itemEntry != null) m_orderedEntryWidgets.Add(itemEntry);

                foreach (Widget child in vbx.Children)
                {
                    if (child is HBox hbox)
                    {
                        foreach (Widget inner in hbox.Children)
                        {
                            if (inner is Gtk.Entry e && e != itemEntry)
                                m_orderedEntryWidgets.Add(e);
                        }
                    }
                }
            }
            else
            {
                // Other editors contribute one widget; a date-time editor contributes only its
                // date entry, so its time entry is outside the list.
                Widget w = GetTraversalWidget(widget);
                if (w != null) m_orderedEntryWidgets.Add(w);
            }
        }
    }

    /// <summary>
    /// Attaches the navigation key handlers to the ordered entry widgets.
    /// </summary>
    private void WireEnterFocusNavigation()
    {
        // The handler is chosen by widget type; check buttons reuse the text view handler, so from
        // them only Tab and Shift+Tab move focus.
        foreach (Widget w in m_orderedEntryWidgets)
        {
            if (w is Gtk.Entry entry)
            {
                entry.KeyPressEvent += OnEntryKeyPressed;
            }
            else if (w is Gtk.TextView textView)
            {
                textView.KeyPressEvent += OnTextViewKeyPressed;
            }
            else if (w is ComboBox combo)
            {
                combo.KeyPressEvent += OnComboBoxKeyPressed;
            }
            else if (w is CheckButton chk)
            {
                chk.KeyPressEvent += OnTextViewKeyPressed;
            }
        }
    }

    /// <summary>
    /// Resolves the traversable (focusable) widget a custom field uses: the
    /// field widget itself, its first inner <see cref="Gtk.Entry"/> when the
    /// widget is a composite, or the <see cref="Gtk.TextView"/> of a scrolled window.
    /// </summary>
    private static Widget GetTraversalWidget(Widget widget)
    {
        // Plain entries, combos and check boxes take focus themselves.
        if (widget is Gtk.Entry || widget is ComboBox || widget is CheckButton)
            return widget;

        // Detail picker shape: the item entry at the front of the first row. BuildOrderedEntryList
        // handles detail pickers itself before calling this.
        if (widget is VBox vbx && vbx.Children.Length > 0
            && vbx.Children[0] is HBox innerH
            && innerH.Children.Length > 0
            && innerH.Children[0] is Gtk.Entry innerEntry)
            return innerEntry;

        // Date, date-time and order number editors give their first entry.
        if (widget is HBox h && h.Children.Length > 0 && h.Children[0] is Gtk.Entry hEntry)
            return hEntry;

        // Long text gives the TextView inside the scrolled window.
        if (widget is ScrolledWindow sw && sw.Child is TextView tv)
            return tv;

        // Any other shape gives null and is left out of the focus list.
        return null;
    }

    /// <summary>
    /// Grabs keyboard focus on the representative (first focusable) widget of a
    /// required field that failed validation.
    /// </summary>
    private static void GrabFocusForCrmField(Widget widget)
    {
        // Uses the same shape tests as GetTraversalWidget, so focus lands on the widget that the
        // navigation list would use.
        if (widget is VBox vbx && vbx.Children.Length > 0
            && vbx.Children[0] is HBox innerH
            && innerH.Children.Length > 0
            && innerH.Children[0] is Gtk.Entry innerEntry)
        {
            innerEntry.GrabFocus();
            return;
        }

        if (widget is HBox h && h.Children.Length > 0 && h.Children[0] is Gtk.Entry hEntry)
        {
            hEntry.GrabFocus();
            return;
        }

        // Other editors receive focus directly.
        widget.GrabFocus();
    }
    #endregion
    #region Глобални ентер -> фокус хендлери

    /// <summary>
    /// Moves focus forward on Tab, Enter and keypad Enter, and backward on Shift+Tab, for single-line entries.
    /// </summary>
    [GLib.ConnectBefore]
    private void OnEntryKeyPressed(object o, KeyPressEventArgs args)
    {
        // ConnectBefore runs this before the entry's default handler, and setting RetVal to true
        // stops the default handling, including GTK's own Tab focus move.
        Gtk.Entry entry = (Gtk.Entry)o;
        Gdk.Key key = args.Event.Key;

        // GDK reports Shift+Tab as ISO_Left_Tab, so this branch moves backwards.
        if (key == Gdk.Key.ISO_Left_Tab)
        {
            args.RetVal = true;
            FocusPreviousWidget(entry);
        }
        else if (key == Gdk.Key.Tab || key == Gdk.Key.Return || key == Gdk.Key.KP_Enter)
        {
            // Tab, Return and keypad Enter all move forward, which lets the form be filled using
            // Enter alone.
            args.RetVal = true;
            FocusNextWidget(entry);
        }
    }

    /// <summary>
    /// Moves focus forward on Tab, Enter and keypad Enter, and backward on Shift+Tab, for combo boxes.
    /// </summary>
    [GLib.ConnectBefore]
    private void OnComboBoxKeyPressed(object o, KeyPressEventArgs args)
    {
        // Combos follow the same key mapping as entries.
        Gdk.Key key = args.Event.Key;

        if (key == Gdk.Key.ISO_Left_Tab)
        {
            args.RetVal = true;
            FocusPreviousWidget((Widget)o);
        }
        else if (key == Gdk.Key.Tab || key == Gdk.Key.Return || key == Gdk.Key.KP_Enter)
        {
            args.RetVal = true;
            FocusNextWidget((Widget)o);
        }
    }

    /// <summary>
    /// Moves focus forward on Tab and backward on Shift+Tab for text views and check buttons.
    /// </summary>
    [GLib.ConnectBefore]
    private void OnTextViewKeyPressed(object o, KeyPressEventArgs args)
    {
        // Return and keypad Enter are not taken here, so a text view still gets its newline and a
        // check button keeps its default handling.
        Gdk.Key key = args.Event.Key;

        if (key == Gdk.Key.ISO_Left_Tab)
        {
            args.RetVal = true;
            FocusPreviousWidget((Widget)o);
        }
        else if (key == Gdk.Key.Tab)
        {
            args.RetVal = true;
            FocusNextWidget((Widget)o);
        }
    }

    /// <summary>
    /// Focuses the next widget in the ordered list.
    /// </summary>
    private void FocusNextWidget(Widget current)
    {
        // IndexOf matches by reference; a widget outside the list leaves the key consumed but
        // focus unchanged.
        int index = m_orderedEntryWidgets.IndexOf(current);
        if (index < 0) return;

        int nextIndex = index + 1;
        // On the last widget nothing happens and the key is already consumed, so focus stays put.
        // With 5 widgets, index 4 gives 5, which is not below 5.
        if (nextIndex < m_orderedEntryWidgets.Count)
        {
            m_orderedEntryWidgets[nextIndex].GrabFocus();
        }
    }

    /// <summary>
    /// Focuses the previous widget in the ordered list.
    /// </summary>
    private void FocusPreviousWidget(Widget current)
    {
        // Mirrors FocusNextWidget and looks up the current widget by reference in the same list.
        int index = m_orderedEntryWidgets.IndexOf(current);
        if (index < 0) return;

        int prevIndex = index - 1;
        // On the first widget, partner, the previous index is -1, so focus stays where it is.
        if (prevIndex >= 0)
        {
            m_orderedEntryWidgets[prevIndex].GrabFocus();
        }
    }

    #endregion
}
