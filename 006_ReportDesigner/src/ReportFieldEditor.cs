/*
 * Edits the settings of one report column and writes them back into the same ColumnSettings
 * object. LoadSettings pushes a ColumnSettings into the widgets while LoadingFlag is set, so the
 * change handlers that fire during the load raise no PropertyChanged. After that, user edits raise
 * PropertyChanged, and CollectSettings reads the visibility, tag, aggregation, filter and ordering
 * widgets back into that object. Static filters and caption overrides are not collected: their
 * handlers write them straight into ColumnSettings as soon as a dialog is confirmed. When there is
 * no usable field, a placeholder label takes the place of the whole panel, and the remove button
 * raises RemoveRequested.
 */
using System.Linq;
using Warehouse.Component;
using Warehouse.Presentation;

internal sealed partial class ReportFieldEditor : global::Gtk.HBox, global::System.ComponentModel.INotifyPropertyChanged {
    /// <summary>
    /// Root of the property panel. ChangeColumnSettings packs it into this HBox, or swaps it out
    /// for the NoFieldSelection placeholder.
    /// </summary>
    [global::Glade.Widget]
    private global::Gtk.Alignment algRoot;

    [global::Glade.Widget]
    private global::Gtk.Label lblFieldName;

    [global::Glade.Widget]
    private global::Gtk.Button btnRemoveField;

    /// <summary>
    /// Its page indexes match the EditorPage values that ActivePage casts to int.
    /// </summary>
    [global::Glade.Widget]
    private global::Gtk.Notebook nbkProperties;

    [global::Glade.Widget]
    private global::Gtk.Label lblVisibility;

    [global::Glade.Widget]
    private global::Gtk.RadioButton rbnAlwaysVisible;

    [global::Glade.Widget]
    private global::Gtk.RadioButton rbnAlwaysInvisible;

    [global::Glade.Widget]
    private global::Gtk.RadioButton rbnSelectableAndVisibileByDefault;

    [global::Glade.Widget]
    private global::Gtk.RadioButton rbnSelectableAndInvisibileByDefault;

    /// <summary>
    /// Shown only for field kinds that support tag-restricted visibility. UpdateVisibleTag also
    /// checks its Visible state before it looks up a tag.
    /// </summary>
    [global::Glade.Widget]
    private global::Gtk.VBox vboVisibleTag;

    [global::Glade.Widget]
    private global::Gtk.RadioButton rbnVisibleTagsAll;

    [global::Glade.Widget]
    private global::Gtk.RadioButton rbnVisibleTag;

    [global::Glade.Widget]
    private global::Gtk.Entry txtVisibleTag;

    [global::Glade.Widget]
    private global::Gtk.Button btnVisibleTag;

    [global::Glade.Widget]
    private global::Gtk.Label lblGrouping;

    [global::Glade.Widget]
    private global::Gtk.RadioButton rbnNoGroup;

    [global::Glade.Widget]
    private global::Gtk.RadioButton rbnGroup;

    [global::Glade.Widget]
    private global::Gtk.RadioButton rbnCalculateMax;

    [global::Glade.Widget]
    private global::Gtk.RadioButton rbnCalculateMin;

    [global::Glade.Widget]
    private global::Gtk.RadioButton rbnCalculateAvg;

    [global::Glade.Widget]
    private global::Gtk.RadioButton rbnCalculateSum;

    [global::Glade.Widget]
    private global::Gtk.RadioButton rbnCalculateCount;

    [global::Glade.Widget]
    private global::Gtk.Label lblUserFilter;

    [global::Glade.Widget]
    private global::Gtk.CheckButton chkUserFilterable;

    [global::Glade.Widget]
    private global::Gtk.Label lblFilterType;

    [global::Glade.Widget]
    private global::Gtk.ComboBox cboFilterType;

    [global::Glade.Widget]
    private global::Gtk.Label lblFilterLogic;

    [global::Glade.Widget]
    private global::Gtk.ComboBox cboFilterLogic;

    [global::Glade.Widget]
    private global::Gtk.CheckButton chkUserOrderable;

    [global::Glade.Widget]
    private global::Gtk.Label lblStaticFilters;

    /// <summary>
    /// Rebuilt from scratch by UpdateStaticFilters: one row per static filter, followed by one row
    /// holding the add button.
    /// </summary>
    [global::Glade.Widget]
    private global::Gtk.Table tblStaticFilters;

    [global::Glade.Widget]
    private global::Gtk.Label lblColumns;

    /// <summary>
    /// Gets one row per entry in settings.Fields, a caption label in column 0 and a RenameableField
    /// in column 1; tblExportColumns uses the same layout for export captions.
    /// </summary>
    [global::Glade.Widget]
    private global::Gtk.Table tblPreviewColumns;

    [global::Glade.Widget]
    private global::Gtk.Table tblExportColumns;

    /// <summary>
    /// While true, OnPropertyChanged returns without notifying, and Group_OnToggled and
    /// cboFilterType_OnChanged return early. This stops programmatic widget changes from being
    /// reported as user edits and stops handlers from calling back into themselves.
    /// </summary>
    private bool LoadingFlag;

    /// <summary>
    /// Assigned only by LoadSettings, and only when the settings have a non-null first field.
    /// CollectSettings, the static filter handlers and the caption handlers all change this object
    /// in place.
    /// </summary>
    private global::Warehouse.ReportDesigner.ColumnSettings ColumnSettings;

    /// <summary>
    /// Created once in the constructor. It is packed and removed repeatedly but never destroyed, so
    /// it can be shown again after any later load.
    /// </summary>
    private readonly global::Gtk.Label NoFieldSelection;

    /// <summary>
    /// The tag that limits visibility. Each edit of the tag text clears it. It is set again by the
    /// chooser callback, or found by name in CollectSettings.
    /// </summary>
    private global::Warehouse.Business.Entities.GroupBase VisibleTag;

    /// <summary>
    /// Built with a 500.0 argument and VisibleTagDebounceHelper_OnAction as its action. Each change
    /// to the tag text calls Signal on it.
    /// </summary>
    private global::Warehouse.Component.GtkDebounceHelper VisibleTagDebounceHelper;

    /// <summary>
    /// Backing delegate for the remove notification. It is changed only through AddRemovedHandler
    /// and RemoveRemovedHandler and invoked by btnRemoveField_OnClicked.
    /// </summary>
    private global::System.EventHandler RemoveRequested;

    public ReportFieldEditor() {
        // The Glade-bound fields are used by every line after this one, so the glade load must
        // come first.
        global::Warehouse.Component.ComponentHelper.LoadLocalGlade(this, "bd", "belritix");
        Initialize();
        btnRemoveField.Clicked += btnRemoveField_OnClicked;
        rbnAlwaysVisible.Toggled += UpdateSettingsFromUI;
        rbnAlwaysInvisible.Toggled += UpdateSettingsFromUI;
        rbnSelectableAndVisibileByDefault.Toggled += UpdateSettingsFromUI;
        rbnSelectableAndInvisibileByDefault.Toggled += UpdateSettingsFromUI;
        rbnVisibleTagsAll.Toggled += rbnVisibleTags_OnToggled;
        rbnVisibleTag.Toggled += rbnVisibleTags_OnToggled;
        VisibleTagDebounceHelper = new global::Warehouse.Component.GtkDebounceHelper(VisibleTagDebounceHelper_OnAction, 500.0);
        txtVisibleTag.Changed += txtVisibleTag_OnChanged;
        rbnNoGroup.Toggled += Group_OnToggled;
        rbnGroup.Toggled += Group_OnToggled;
        rbnCalculateMax.Toggled += Group_OnToggled;
        rbnCalculateMin.Toggled += Group_OnToggled;
        rbnCalculateAvg.Toggled += Group_OnToggled;
        rbnCalculateSum.Toggled += Group_OnToggled;
        rbnCalculateCount.Toggled += Group_OnToggled;
        chkUserFilterable.Toggled += UserFilterCanged;
        // Called once directly, with no event, so that the filter-type and filter-logic widgets
        // start with the same sensitivity as the checkbox.
        UserFilterCanged(null, null);
        cboFilterType.Changed += cboFilterType_OnChanged;
        cboFilterLogic.Changed += cboFilterLogic_OnChanged;
        chkUserOrderable.Toggled += UserOrderCanged;
        UserOrderCanged(null, null);
        // The placeholder label: italic translated text, ellipsized at the end when the panel is
        // narrow.
        NoFieldSelection = new global::Gtk.Label {
            Markup = new global::Warehouse.Component.PangoStyle {
                Italic = true, Text = global::Warehouse.Business.Translator.GetString("SELECT_A_COLUMN_OR_EXPRESSION")
            },
            Ellipsize = global::Pango.EllipsizeMode.End
        };
        NoFieldSelection.Show();
        // Passing null makes the editor start out showing the placeholder until LoadSettings gets
        // a field.
        ChangeColumnSettings(null);
    }

    /// <summary>
    /// Adds a handler without a lock. The loop reads the delegate, builds the combined delegate,
    /// and stores it with CompareExchange only if the field still holds the value it read. If
    /// another thread swapped the field in between, CompareExchange returns that newer value, the
    /// check fails, and the combine is retried on it. For example, two threads that add at once
    /// both end up in the list.
    /// </summary>
    public void AddRemovedHandler(global::System.EventHandler handler) {
        global::System.EventHandler eventHandler = RemoveRequested;
        global::System.EventHandler eventHandler2;
        do {
            eventHandler2 = eventHandler;
            global::System.EventHandler value2 = (global::System.EventHandler)global::System.Delegate.Combine(eventHandler2, handler);
            eventHandler = global::System.Threading.Interlocked.CompareExchange(
                               ref RemoveRequested, value2, eventHandler2);
        }
        while (eventHandler != eventHandler2);
    }

    /// <summary>
    /// Same compare-and-retry loop as AddRemovedHandler, using Delegate.Remove. Removing a handler
    /// that was never added leaves the delegate unchanged.
    /// </summary>
    public void RemoveRemovedHandler(global::System.EventHandler handler) {
        global::System.EventHandler eventHandler = RemoveRequested;
        global::System.EventHandler eventHandler2;
        do {
            eventHandler2 = eventHandler;
            global::System.EventHandler value2 = (global::System.EventHandler)global::System.Delegate.Remove(eventHandler2, handler);
            eventHandler = global::System.Threading.Interlocked.CompareExchange(
                               ref RemoveRequested, value2, eventHandler2);
        }
        while (eventHandler != eventHandler2);
    }

    /// <summary>The pages of the field's properties: the column's, then the filter's.</summary>
    public enum EditorPage {
        Column,
        Filter
    }

    /// <summary>
    /// Write-only. The enum value becomes the notebook page index directly: Column is 0 and Filter
    /// is 1. Reordering the enum or the notebook pages therefore changes which page opens.
    /// </summary>
    public EditorPage ActivePage {
        set { nbkProperties.CurrentPage = (int)value; }
    }

    /// <summary>
    /// Returns the held object without reading the widgets. Call CollectSettings to get the values
    /// from the UI.
    /// </summary>
    public global::Warehouse.ReportDesigner.ColumnSettings CurrentSettings {
        get { return ColumnSettings; }
    }

    /// <summary>
    /// Both radios of the group share this handler. A GTK radio switch toggles the old and the new
    /// button, so it runs twice per switch; each run sets the same sensitivity from
    /// rbnVisibleTag.Active. Focus moves to the entry only when the tag option is chosen.
    /// </summary>
    private void rbnVisibleTags_OnToggled(object sender, global::System.EventArgs e) {
        txtVisibleTag.Sensitive = rbnVisibleTag.Active;
        btnVisibleTag.Sensitive = rbnVisibleTag.Active;
        if (rbnVisibleTag.Active) {
            txtVisibleTag.GrabFocus();
        }
        OnPropertyChanged("UpdateSettingsFromUI");
    }

    private void btnRemoveField_OnClicked(object sender, global::System.EventArgs e) {
        // The delegate is copied to a local first, so a handler removed on another thread after
        // the null check cannot cause a null call.
        var handler = RemoveRequested;
        if (handler != null) {
            handler(this, e);
        }
    }

    /// <summary>
    /// Shared by the four visibility radios. It only notifies; the chosen radio is read later by
    /// CollectSettings.
    /// </summary>
    private void UpdateSettingsFromUI(object sender, global::System.EventArgs e) {
        OnPropertyChanged("VISIBLE_IN_MODAL");
    }

    /// <summary>
    /// After notifying, it re-selects the radio that matches ColumnSettings.Aggregation, with
    /// LoadingFlag set so the resulting Toggled events return at the guard. The notification comes
    /// first, so a subscriber that calls CollectSettings stores the new choice before
    /// UpdateRadioButtons reads it. With no such subscriber, the radios go back to the stored
    /// aggregation.
    /// </summary>
    private void Group_OnToggled(object sender, global::System.EventArgs e) {
        if (LoadingFlag) {
            return;
        }
        OnPropertyChanged("Group_OnToggled");
        try {
            LoadingFlag = true;
            UpdateRadioButtons(ColumnSettings);
        } finally {
            LoadingFlag = false;
        }
    }

    /// <summary>
    /// Turns the filter-type and filter-logic labels and combos on or off to follow the checkbox,
    /// then notifies.
    /// </summary>
    private void UserFilterCanged(object sender, global::System.EventArgs e) {
        var value = chkUserFilterable.Active;
        lblFilterType.Sensitive = value;
        cboFilterType.Sensitive = value;
        lblFilterLogic.Sensitive = value;
        cboFilterLogic.Sensitive = value;
        OnPropertyChanged("UserFilterCanged");
    }

    private void UserOrderCanged(object sender, global::System.EventArgs e) {
        OnPropertyChanged("UserOrderCanged");
    }

    /// <summary>
    /// A new filter type changes which logics are valid, so the logic combo is reloaded. The flag
    /// prevents a nested reload and keeps the reload itself from notifying. The one notification is
    /// raised after the flag is cleared.
    /// </summary>
    private void cboFilterType_OnChanged(object sender, global::System.EventArgs e) {
        if (LoadingFlag) {
            return;
        }

        try {
            LoadingFlag = true;
            UpdateFilterLogics();
        } finally {
            LoadingFlag = false;
        }

        OnPropertyChanged("cboFilterType_OnChanged");
    }

    private void cboFilterLogic_OnChanged(object sender, global::System.EventArgs e) {
        OnPropertyChanged("cboFilterLogic_OnChanged");
    }

    /// <summary>
    /// Sets every label and button caption from translation keys. The constructor calls it only
    /// after the Glade load.
    /// </summary>
    private void Initialize() {
        btnRemoveField.Label = global::Warehouse.Business.Translator.GetString("REMOVE_FIELD");
        lblVisibility.SetText(global::Warehouse.Business.Translator.GetString("VISIBLE_IN_MODAL"));
        rbnAlwaysVisible.Label = global::Warehouse.Business.Translator.GetString("ALWAYS_VISIBLE");
        rbnAlwaysInvisible.Label = global::Warehouse.Business.Translator.GetString("ALWAYS_INVISIBLE");
        rbnSelectableAndVisibileByDefault.Label = global::Warehouse.Business.Translator.GetString("SELECTABLE_AND_VISIBLE");
        rbnSelectableAndInvisibileByDefault.Label = global::Warehouse.Business.Translator.GetString("SELECTABLE_AND_INVISIBLE");
        rbnVisibleTagsAll.Label = global::Warehouse.Business.Translator.GetString("VISIBLE_TO_ALL");
        rbnVisibleTag.Label = global::Warehouse.Business.Translator.GetString("VISIBLE_TO_ALL_WITH_THIS_TAG");
        lblGrouping.SetText(global::Warehouse.Business.Translator.GetString("COLUMN_AGGREGATION"));
        rbnNoGroup.Label = global::Warehouse.Business.Translator.GetString("NO_GROUPING");
        rbnGroup.Label = global::Warehouse.Business.Translator.GetString("GROUP_BY_THIS_COLUMN");
        rbnCalculateMax.Label = global::Warehouse.Business.Translator.GetString("CALCULATE_MAXIMUM");
        rbnCalculateMin.Label = global::Warehouse.Business.Translator.GetString("CALCULATE_MINIMUM");
        rbnCalculateAvg.Label = global::Warehouse.Business.Translator.GetString("CALCULATE_AVERAGE");
        rbnCalculateSum.Label = global::Warehouse.Business.Translator.GetString("CALCULATE_SUM");
        rbnCalculateCount.Label = global::Warehouse.Business.Translator.GetString("COUNT");
        lblUserFilter.SetText(global::Warehouse.Business.Translator.GetString("USER_FILTERING"));
        chkUserFilterable.Label = global::Warehouse.Business.Translator.GetString("FIELD_IS_USER_FILTERABLE");
        lblFilterType.SetText(global::Warehouse.Business.Translator.GetString("FILTER_TYPE"));
        lblFilterLogic.SetText(global::Warehouse.Business.Translator.GetString("DEFAULT_FILTER_LOGIC"));
        chkUserOrderable.Label = global::Warehouse.Business.Translator.GetString("FIELD_IS_USER_ORDERABLE");
        lblStaticFilters.SetText(global::Warehouse.Business.Translator.GetString("STATIC_FILTERS_TYPE_DESCRIPTION"));
        lblColumns.SetText(global::Warehouse.Business.Translator.GetString("COLUMNS_SETTINGS"));
    }

    /// <summary>
    /// Keeps at most one child in this HBox: it removes the current one, then packs either algRoot
    /// or the placeholder. It returns true only when value is non-null, has at least one field, and
    /// its first field is non-null. For example, an empty Fields array shows the placeholder and
    /// returns false.
    /// </summary>
    private bool ChangeColumnSettings(global::Warehouse.ReportDesigner.ColumnSettings value) {
        if (Children.Length > 0) {
            Remove(Children[0]);
        }

        if (value == null || value.Fields.Length == 0 || value.Fields[0] == null) {
            PackStart(NoFieldSelection, true, true, 0);
            return false;
        }

        PackStart(algRoot, true, true, 0);
        return true;
    }

    public void LoadSettings(global::Warehouse.ReportDesigner.ColumnSettings settings) {
        // When there is no usable field, the placeholder is shown and no widget or ColumnSettings
        // state changes.
        if (!ChangeColumnSettings(settings)) {
            return;
        }

        try {
            // Held for the whole load, and cleared in finally even if an exception is thrown.
            // Setting radios, text and combos below fires their handlers, and this flag keeps
            // those handlers from reporting user edits.
            LoadingFlag = true;
            lblFieldName.SetText(string.Format(global::Warehouse.Business.Translator.GetString("COLUMN_N"), global::Warehouse.Business.Translator.GetReportFilterName(settings.Label)));
            // A Visibility value that matches no case leaves whichever radio was active before.
            switch (settings.Visibility) {
            case global::Warehouse.ReportDesigner.VisibilityType.AlwaysVisible:
                rbnAlwaysVisible.Active = true;
                break;
            case global::Warehouse.ReportDesigner.VisibilityType.AlwaysInvisible:
                rbnAlwaysInvisible.Active = true;
                break;
            case global::Warehouse.ReportDesigner.VisibilityType.SelectableAndVisible:
                rbnSelectableAndVisibileByDefault.Active = true;
                break;
            case global::Warehouse.ReportDesigner.VisibilityType.SelectableAndInvisible:
                rbnSelectableAndInvisibileByDefault.Active = true;
                break;
            }

            // Only the first field's kind decides whether tag-restricted visibility applies and
            // which tag cache resolves VisibleTagId. Kinds not listed here hide the tag box and
            // leave VisibleTag null.
            VisibleTag = null;
            var supportsSelectiveVisibility = false;
            switch (settings.Fields[0].StrongField) {
            case global::Warehouse.Data.DataField.ItemCategory:
            case global::Warehouse.Data.DataField.DistributorItemTag:
                supportsSelectiveVisibility = true;
                if (settings.VisibleTagId != null) {
                    VisibleTag = global::Warehouse.Business.Entities.ItemsTag.Cache.GetById(settings.VisibleTagId.Value);
                }

                break;
            case global::Warehouse.Data.DataField.Supplier:
            case global::Warehouse.Data.DataField.CustomerAccountingSettingsTag:
            case global::Warehouse.Data.DataField.DistributorsAndCustomers:
            case global::Warehouse.Data.DataField.SuppliersAndAdvertisers:
                supportsSelectiveVisibility = true;
                if (settings.VisibleTagId != null) {
                    VisibleTag = global::Warehouse.Business.Entities.PartnersTag.Cache.GetById(settings.VisibleTagId.Value);
                }

                break;
            case global::Warehouse.Data.DataField.LocationsTag:
                supportsSelectiveVisibility = true;
                if (settings.VisibleTagId != null) {
                    VisibleTag = global::Warehouse.Business.Entities.LocationsTag.Cache.GetById(settings.VisibleTagId.Value);
                }

                break;
            case global::Warehouse.Data.DataField.ClaimResponsibleUserTag:
            case global::Warehouse.Data.DataField.AdvertisingCampaignResponsibleOriginalTag:
            case global::Warehouse.Data.DataField.CommercialOperationRepresentativeTag:
                supportsSelectiveVisibility = true;
                if (settings.VisibleTagId != null) {
                    VisibleTag = global::Warehouse.Business.Entities.UsersTag.Cache.GetById(settings.VisibleTagId.Value);
                }

                break;
            }

            vboVisibleTag.Visible = supportsSelectiveVisibility;
            // Setting the entry text below raises txtVisibleTag_OnChanged, which clears VisibleTag
            // again. CollectSettings then finds the tag by the entry text through
            // UpdateVisibleTag.
            if (VisibleTag != null) {
                rbnVisibleTag.Active = true;
                txtVisibleTag.Text = VisibleTag.Name;
                txtVisibleTag.Sensitive = true;
                btnVisibleTag.Sensitive = true;
            } else {
                // No stored tag, or an id the cache did not resolve, falls back to the "visible to
                // all" option with an empty, disabled entry.
                rbnVisibleTagsAll.Active = true;
                txtVisibleTag.Text = string.Empty;
                txtVisibleTag.Sensitive = false;
                btnVisibleTag.Sensitive = false;
            }

            if (supportsSelectiveVisibility) {
                // Connects the entry and button to ChooseFieldHelper for this field's DbField,
                // with VisibleTag_OnItemChosen as the callback.
                global::Warehouse.Presentation.ChooseFieldHelper.AttachHandlers(
                    txtVisibleTag,
                    btnVisibleTag,
                    (global::Warehouse.Data.DbField)settings.Fields[0].StrongField,
                    VisibleTag_OnItemChosen,
                    null);
            }

            // Passed settings directly because ColumnSettings is assigned further down.
            UpdateRadioButtons(settings);

            // constantAggregation disables all seven radios. Otherwise Max and Min need
            // comparison, Avg and Sum need numeric, and Count needs numeric or identity. For
            // example, identity only with constantAggregation false enables No grouping, Group by
            // and Count.
            var constantAggregation = settings.ConstantAggregation;
            var allowNumericAggregation = settings.AllowNumericAggregation;
            var allowIdentityAggregation = settings.AllowIdentityAggregation;
            var allowComparisonAggregation = settings.AllowComparisonAggregation;
            rbnNoGroup.Sensitive = !constantAggregation;
            rbnGroup.Sensitive = !constantAggregation;
            rbnCalculateMax.Sensitive = !constantAggregation && allowComparisonAggregation;
            rbnCalculateMin.Sensitive = !constantAggregation && allowComparisonAggregation;
            rbnCalculateAvg.Sensitive = !constantAggregation && allowNumericAggregation;
            rbnCalculateSum.Sensitive = !constantAggregation && allowNumericAggregation;
            rbnCalculateCount.Sensitive = !constantAggregation && (allowNumericAggregation || allowIdentityAggregation);
            // Must stay before UpdateFilterLogics and UpdateStaticFilters, because both read
            // ColumnSettings.
            ColumnSettings = settings;
            chkUserFilterable.Active = settings.UserFilterable;
            // Fills the type combo with pairs of translated label and FilterType from the catalog
            // for the first field, with settings.Type passed as the value to select. Its Changed
            // handler returns early because LoadingFlag is set.
            cboFilterType.Load(ReportFieldCatalog.GetFilterTypesFor(settings.Fields[0]).Select(x => new global::System.Collections.Generic.KeyValuePair<string, global::Warehouse.ReportDesigner.FilterType>(ReportFieldCatalog.GetFilterTypeLabels()[x], x)).ToList(), "Key", "Value", settings.Type);
            chkUserOrderable.Active = settings.UserOrderable;
            // Called directly because the handler skipped it during the load.
            UpdateFilterLogics();
            UpdateStaticFilters();
            // Clears the caption rows of any field loaded earlier before new rows are added.
            tblPreviewColumns.DestroyChildren();
            tblExportColumns.DestroyChildren();
            // One row per field in each table: with two fields, rows 0 and 1. Loading also changes
            // settings: it creates Headers if missing and adds an empty FieldHeaders for any field
            // without one.
            for (var i = 0; i < settings.Fields.Length; i++) {
                if (settings.Headers == null) {
                    settings.Headers = new global::Warehouse.Data.SerializableDictionary<global::Warehouse.Data.DbField, global::Warehouse.ReportDesigner.FieldHeaders>();
                }

                var key = settings.Fields[i];
                global::Warehouse.ReportDesigner.FieldHeaders headers;
                if (!settings.Headers.TryGetValue(key, out headers)) {
                    headers = new global::Warehouse.ReportDesigner.FieldHeaders();
                    settings.Headers[key] = headers;
                }

                var previewLabel = new global::Gtk.Label(global::Warehouse.Business.Translator.GetString("COLUMN_CAPTION"));
                previewLabel.Show();
                tblPreviewColumns.Attach(previewLabel, 0, 1, (uint)i, (uint)(i + 1), global::Gtk.AttachOptions.Fill, global::Gtk.AttachOptions.Fill, 0, 0);
                // The field's DbField and its FieldHeaders are stored under "FilterName" and
                // "Tag". The click handler reads them back, so the caption edit goes into the same
                // FieldHeaders object held in settings.Headers.
                var previewColumn = new global::Warehouse.Presentation.Widgets.RenameableField(CaptionMarkup(headers.GetHeaderCaption(global::Warehouse.Business.Translator.GetReportFieldColumnName(key))))
                                    .SetData("FilterName", key)
                                    .SetData("Tag", headers)
                                    .SetOnClick(HeaderPreviewRenameableFieldOnClick);
                tblPreviewColumns.Attach(previewColumn, 1, 2, (uint)i, (uint)(i + 1), global::Gtk.AttachOptions.Expand | global::Gtk.AttachOptions.Fill, global::Gtk.AttachOptions.Fill, 0, 0);
                var exportLabel = new global::Gtk.Label(global::Warehouse.Business.Translator.GetString("EXPORT_COLUMN_CAPTION"));
                exportLabel.Show();
                tblExportColumns.Attach(exportLabel, 0, 1, (uint)i, (uint)(i + 1), global::Gtk.AttachOptions.Fill, global::Gtk.AttachOptions.Fill, 0, 0);
                var exportColumn = new global::Warehouse.Presentation.Widgets.RenameableField(CaptionMarkup(headers.GetExportHeaderCaption(global::Warehouse.Business.Translator.GetReportFieldColumnName(key))))
                                    .SetData("FilterName", key)
                                    .SetData("Tag", headers)
                                    .SetOnClick(HeaderExportRenameableFieldOnClick);
                tblExportColumns.Attach(exportColumn, 1, 2, (uint)i, (uint)(i + 1), global::Gtk.AttachOptions.Expand | global::Gtk.AttachOptions.Fill, global::Gtk.AttachOptions.Fill, 0, 0);
            }
        } finally {
            LoadingFlag = false;
        }
    }

    /// <summary>
    /// Stores the chosen item as the visibility tag; the text argument is not used.
    /// </summary>
    private void VisibleTag_OnItemChosen(object item, string text) {
        VisibleTag = (global::Warehouse.Business.Entities.GroupBase)item;
    }

    /// <summary>
    /// Looks the tag up by the entry text, using the cache for the first field's kind. The result
    /// stays null when the tag box is hidden, the text is blank, there are no fields, the kind is
    /// not listed, or the cast of a null lookup result gives null.
    /// </summary>
    private void UpdateVisibleTag(global::Warehouse.ReportDesigner.ColumnSettings settings) {
        VisibleTag = null;
        if (vboVisibleTag.Visible && !string.IsNullOrWhiteSpace(txtVisibleTag.Text) && settings.Fields.Length > 0) {
            switch (settings.Fields[0].StrongField) {
            case global::Warehouse.Data.DataField.ItemCategory:
            case global::Warehouse.Data.DataField.DistributorItemTag:
                VisibleTag = (global::Warehouse.Business.Entities.GroupBase)global::Warehouse.Business.Entities.ItemsTag.Cache.GetByName(txtVisibleTag.Text);
                break;
            case global::Warehouse.Data.DataField.Supplier:
            case global::Warehouse.Data.DataField.CustomerAccountingSettingsTag:
            case global::Warehouse.Data.DataField.DistributorsAndCustomers:
            case global::Warehouse.Data.DataField.SuppliersAndAdvertisers:
                VisibleTag = (global::Warehouse.Business.Entities.GroupBase)global::Warehouse.Business.Entities.PartnersTag.Cache.GetByName(txtVisibleTag.Text);
                break;
            case global::Warehouse.Data.DataField.LocationsTag:
                VisibleTag = (global::Warehouse.Business.Entities.GroupBase)global::Warehouse.Business.Entities.LocationsTag.Cache.GetByName(txtVisibleTag.Text);
                break;
            case global::Warehouse.Data.DataField.ClaimResponsibleUserTag:
            case global::Warehouse.Data.DataField.AdvertisingCampaignResponsibleOriginalTag:
            case global::Warehouse.Data.DataField.CommercialOperationRepresentativeTag:
                VisibleTag = (global::Warehouse.Business.Entities.GroupBase)global::Warehouse.Business.Entities.UsersTag.Cache.GetByName(txtVisibleTag.Text);
                break;
            }
        }
    }

    /// <summary>
    /// Opens a dialog prefilled with the current custom caption, or empty text. Cancelling changes
    /// nothing. On OK the text, possibly empty, is written straight into the FieldHeaders held by
    /// ColumnSettings. The label is then redrawn and a change is reported.
    /// </summary>
    private void HeaderPreviewRenameableFieldOnClick(object sender, global::System.EventArgs e) {
        var field = (global::Warehouse.Presentation.Widgets.RenameableField)sender;
        var reportField = (global::Warehouse.Data.DbField)field.Data["FilterName"];
        var settings = (global::Warehouse.ReportDesigner.FieldHeaders)field.Data["Tag"];
        using (var dialog = new global::Warehouse.Presentation.Dialogs.MessageEntry(string.Format(global::Warehouse.Business.Translator.GetString("EDIT_COLUMN_N_CAPTION"), global::Warehouse.Business.Translator.GetReportFieldColumnName(reportField)), null, global::Warehouse.Business.Translator.GetString("NORMAL_CAPTION_LABEL"), null)) {
            dialog.DialogControl.Icon = global::Warehouse.Component.ComponentHelper.LoadLocalImage("Global.ico").Pixbuf;
            dialog.Text = settings.CustomHeaderCaption ?? string.Empty;
            if (dialog.Run() != global::Gtk.ResponseType.Ok) {
                return;
            }

            settings.CustomHeaderCaption = dialog.Text;
            field.Markup = CaptionMarkup(settings.GetHeaderCaption(global::Warehouse.Business.Translator.GetReportFieldColumnName(reportField)));
            OnPropertyChanged("HeaderPreviewRenameableFieldOnClick");
        }
    }

    /// <summary>
    /// Works the same as the preview handler but reads and writes CustomExportHeaderCaption and
    /// redraws with GetExportHeaderCaption.
    /// </summary>
    private void HeaderExportRenameableFieldOnClick(object sender, global::System.EventArgs e) {
        var field = (global::Warehouse.Presentation.Widgets.RenameableField)sender;
        var reportField = (global::Warehouse.Data.DbField)field.Data["FilterName"];
        var settings = (global::Warehouse.ReportDesigner.FieldHeaders)field.Data["Tag"];
        using (var dialog = new global::Warehouse.Presentation.Dialogs.MessageEntry(string.Format(global::Warehouse.Business.Translator.GetString("EDIT_COLUMN_N_CAPTION"), global::Warehouse.Business.Translator.GetReportFieldColumnName(reportField)), null, global::Warehouse.Business.Translator.GetString("NORMAL_CAPTION_LABEL"), null)) {
            dialog.DialogControl.Icon = global::Warehouse.Component.ComponentHelper.LoadLocalImage("Global.ico").Pixbuf;
            dialog.Text = settings.CustomExportHeaderCaption ?? string.Empty;
            if (dialog.Run() != global::Gtk.ResponseType.Ok) {
                return;
            }

            settings.CustomExportHeaderCaption = dialog.Text;
            field.Markup = CaptionMarkup(settings.GetExportHeaderCaption(global::Warehouse.Business.Translator.GetReportFieldColumnName(reportField)));
            OnPropertyChanged("HeaderPreviewRenameableFieldOnClick");
        }
    }

    /// <summary>
    /// The PangoStyle with Bold set is returned as a string through its conversion, which gives
    /// bold markup for the caption label.
    /// </summary>
    private string CaptionMarkup(string caption) {
        return new global::Warehouse.Component.PangoStyle { Bold = true, Text = caption };
    }

    /// <summary>
    /// Activates the radio that matches Aggregation, which fires its Toggled event. A value not
    /// listed leaves the current radio active.
    /// </summary>
    private void UpdateRadioButtons(global::Warehouse.ReportDesigner.ColumnSettings current) {
        switch (current.Aggregation) {
        case global::Warehouse.Data.AggregationType.None:
            rbnNoGroup.Active = true;
            break;
        case global::Warehouse.Data.AggregationType.GroupBy:
            rbnGroup.Active = true;
            break;
        case global::Warehouse.Data.AggregationType.Min:
            rbnCalculateMin.Active = true;
            break;
        case global::Warehouse.Data.AggregationType.Max:
            rbnCalculateMax.Active = true;
            break;
        case global::Warehouse.Data.AggregationType.Average:
            rbnCalculateAvg.Active = true;
            break;
        case global::Warehouse.Data.AggregationType.Sum:
            rbnCalculateSum.Active = true;
            break;
        case global::Warehouse.Data.AggregationType.Count:
            rbnCalculateCount.Active = true;
            break;
        }
    }

    /// <summary>
    /// Reads the selected FilterType, loads its allowed logics with ColumnSettings.Logic passed
    /// along, and disables the combo when at most one logic exists. For example, a type with a
    /// single logic shows it greyed out. ColumnSettings must already be set.
    /// </summary>
    private void UpdateFilterLogics() {
        var type = (global::Warehouse.ReportDesigner.FilterType)cboFilterType.GetSelectedValue();
        var logics = ReportFieldCatalog.GetFilterLogicsFor(type).Select(x => new global::System.Collections.Generic.KeyValuePair<string, global::Warehouse.Data.DataFilterLogic>(ReportFieldCatalog.GetFilterLogicLabels()[x], x)).ToList();
        cboFilterLogic.Load(logics, "Key", "Value", ColumnSettings.Logic);
        cboFilterLogic.Sensitive = logics.Count > 1;
    }

    private void UpdateStaticFilters() {
        // Remove preceding controls
        for (var i = tblStaticFilters.Children.Length - 1; i >= 0; i--) {
            var child = tblStaticFilters.Children[i];
            var button = child as global::Gtk.Button;
            if (button != null) {
                button.Clicked -= filterNew_OnClicked;
                button.Clicked -= filterEdit_OnClicked;
                button.Clicked -= filterRemove_OnClicked;
            }

            tblStaticFilters.Remove(child);
            child.Destroy();
        }

        // Load new data
        tblStaticFilters.NRows = 1;
        // The first filter is shown without a combining keyword and each later one gets one. For
        // example, three filters give a plain description, then two descriptions with a keyword in
        // front, then the add row.
        for (var i = 0; i < ColumnSettings.StaticFiltersCollection.Count; i++) {
            var item = ColumnSettings.StaticFiltersCollection[i];
            AppendStaticFilter(item, i != 0);
        }

        AppendStaticFilter(null, false);
    }

    /// <summary>
    /// With a filter, adds a description label plus Edit and Remove buttons tagged with that
    /// filter. With null, adds an empty spacer over columns 0–1 and an add button in column 2, so
    /// it lines up under the Remove buttons.
    /// </summary>
    private void AppendStaticFilter(global::Warehouse.ReportDesigner.StaticFilter query, bool combinationOperator) {
        var nRows = tblStaticFilters.NRows;
        if (query != null) {
            var label = new global::Gtk.Label(combinationOperator ? GetNaryLogicAsSQL(query) : GetFilterOrNothing(query)) { Xalign = 0 };
            label.Show();
            tblStaticFilters.Attach(label, 0, 1, nRows, nRows + 1, global::Gtk.AttachOptions.Fill | global::Gtk.AttachOptions.Expand, global::Gtk.AttachOptions.Fill, 0, 1);
            var editBtn = new TaggedButton { Label = global::Warehouse.Business.Translator.GetString("EDIT") };
            // The click handlers find this filter in StaticFiltersCollection through the tag.
            editBtn.SetTag(query);
            editBtn.Clicked += filterEdit_OnClicked;
            editBtn.Show();
            tblStaticFilters.Attach(editBtn, 1, 2, nRows, nRows + 1, global::Gtk.AttachOptions.Fill, global::Gtk.AttachOptions.Fill, 0, 1);
            var removeBtn = new TaggedButton { Label = global::Warehouse.Business.Translator.GetString("REMOVE") };
            removeBtn.SetTag(query);
            removeBtn.Clicked += filterRemove_OnClicked;
            removeBtn.Show();
            tblStaticFilters.Attach(removeBtn, 2, 3, nRows, nRows + 1, global::Gtk.AttachOptions.Fill, global::Gtk.AttachOptions.Fill, 0, 1);
        } else {
            var box = new global::Gtk.EventBox();
            box.Show();
            tblStaticFilters.Attach(box, 0, 2, nRows, nRows + 1, global::Gtk.AttachOptions.Fill | global::Gtk.AttachOptions.Expand, global::Gtk.AttachOptions.Fill, 0, 1);
            var newBtn = new TaggedButton { Label = global::Warehouse.Business.Translator.GetString("ADD_FILTER") };
            newBtn.SetTag(null);
            newBtn.Clicked += filterNew_OnClicked;
            newBtn.Show();
            tblStaticFilters.Attach(newBtn, 2, 3, nRows, nRows + 1, global::Gtk.AttachOptions.Fill, global::Gtk.AttachOptions.Fill, 0, 1);
        }
    }

    /// <summary>
    /// Finds the tagged filter's index with ==, runs the dialog on it, and on OK replaces that
    /// entry with the dialog's new filter. It then rebuilds the rows and notifies. Cancel leaves
    /// the collection as it was.
    /// </summary>
    private void filterEdit_OnClicked(object sender, global::System.EventArgs e) {
        var widget = sender as TaggedButton;
        if (widget == null) {
            return;
        }

        var item = (global::Warehouse.ReportDesigner.StaticFilter)widget.GetTag();
        var index = -1;
        for (var i = 0; i < ColumnSettings.StaticFiltersCollection.Count; i++) {
            if (item == ColumnSettings.StaticFiltersCollection[i]) {
                index = i;
                break;
            }
        }

        using (var dlg = new StaticFilterDialog(item)) {
            if (dlg.Run() != global::Gtk.ResponseType.Ok) {
                return;
            }

            ColumnSettings.StaticFiltersCollection[index] = dlg.CreateStaticFilter();
            UpdateStaticFilters();
            OnPropertyChanged("filterRemove_OnClicked");
        }
    }

    /// <summary>
    /// Finds the tagged filter by comparing with == and removes it at that index without a
    /// confirmation. It then rebuilds the rows and notifies.
    /// </summary>
    private void filterRemove_OnClicked(object sender, global::System.EventArgs e) {
        var widget = sender as TaggedButton;
        if (widget == null) {
            return;
        }

        var item = (global::Warehouse.ReportDesigner.StaticFilter)widget.GetTag();
        var index = -1;
        for (var i = 0; i < ColumnSettings.StaticFiltersCollection.Count; i++) {
            if (item == ColumnSettings.StaticFiltersCollection[i]) {
                index = i;
                break;
            }
        }

        ColumnSettings.StaticFiltersCollection.RemoveAt(index);
        UpdateStaticFilters();
        OnPropertyChanged("filterRemove_OnClicked");
    }

    private void filterNew_OnClicked(object sender, global::System.EventArgs e) {
        // Refuses when every filter type the catalog gives for the first field is Empty. All is
        // also true for an empty sequence, so a field with no filter types is refused too.
        if (ReportFieldCatalog.GetFilterTypesFor(ColumnSettings.Fields[0]).All(x => x == global::Warehouse.ReportDesigner.FilterType.Empty)) {
            global::Warehouse.Presentation.Dialogs.MessageError.ShowDialog(global::Warehouse.Business.Translator.GetString("CANT_BUILD_FILTER_CONDITION"));
            return;
        }

        // The new filter's FilteredFields is given the column's own Fields array reference. A
        // confirmed filter is added to the end of the collection.
        using (var dlg = new StaticFilterDialog(new global::Warehouse.ReportDesigner.StaticFilter { FilteredFields = ColumnSettings.Fields })) {
            if (dlg.Run() != global::Gtk.ResponseType.Ok) {
                return;
            }

            ColumnSettings.StaticFiltersCollection.Add(dlg.CreateStaticFilter());
            UpdateStaticFilters();
            OnPropertyChanged("filterRemove_OnClicked");
        }
    }

    /// <summary>
    /// Used for the first row. For Nand or Nor the description is run through Str.ToFirstLower and
    /// a translated negating prefix is put in front of it; any other logic returns the description
    /// as it is.
    /// </summary>
    private static string GetFilterOrNothing(global::Warehouse.ReportDesigner.StaticFilter item) {
        var logic = item.CombineLogic;
        if (logic == global::Warehouse.Data.ConditionCombineLogic.Nand || logic == global::Warehouse.Data.ConditionCombineLogic.Nor) {
            return string.Format("{0} {1}", global::Warehouse.Business.Translator.GetString("RECORD_NOT_WHERE"), global::Warehouse.Data.Str.ToFirstLower(item.GetDescription()));
        }

        return item.GetDescription();
    }

    /// <summary>
    /// Used for every row after the first. Or, Nand and Nor map to their translated keywords; And
    /// and any other value fall back to the translated AND. The keyword is put in front of the
    /// description run through Str.ToFirstLower.
    /// </summary>
    private static string GetNaryLogicAsSQL(global::Warehouse.ReportDesigner.StaticFilter item) {
        string str;
        switch (item.CombineLogic) {
        case global::Warehouse.Data.ConditionCombineLogic.Or: str = global::Warehouse.Business.Translator.GetString("OR"); break;
        case global::Warehouse.Data.ConditionCombineLogic.Nand: str = global::Warehouse.Business.Translator.GetString("NAND"); break;
        case global::Warehouse.Data.ConditionCombineLogic.Nor: str = global::Warehouse.Business.Translator.GetString("NOR"); break;
        default: str = global::Warehouse.Business.Translator.GetString("AND"); break;
        }

        return string.Format("{0} {1}", str, global::Warehouse.Data.Str.ToFirstLower(item.GetDescription()));
    }

    /// <summary>
    /// Writes the widget values into the held ColumnSettings and returns that same object, not a
    /// copy. If no earlier visibility radio is active it stores SelectableAndInvisible. If no
    /// aggregation radio is active, Aggregation keeps its old value.
    /// </summary>
    public global::Warehouse.ReportDesigner.ColumnSettings CollectSettings() {
        var settings = ColumnSettings;
        if (rbnAlwaysVisible.Active) {
            settings.Visibility = global::Warehouse.ReportDesigner.VisibilityType.AlwaysVisible;
        } else if (rbnAlwaysInvisible.Active) {
            settings.Visibility = global::Warehouse.ReportDesigner.VisibilityType.AlwaysInvisible;
        } else if (rbnSelectableAndVisibileByDefault.Active) {
            settings.Visibility = global::Warehouse.ReportDesigner.VisibilityType.SelectableAndVisible;
        } else {
            settings.Visibility = global::Warehouse.ReportDesigner.VisibilityType.SelectableAndInvisible;
        }

        // The tag is cleared whenever its text changes, so it is looked up again by name here.
        if (rbnVisibleTag.Active && VisibleTag == null) {
            UpdateVisibleTag(ColumnSettings);
        }

        // Stores null when "visible to all" is selected or when no tag matched the text.
        settings.VisibleTagId = rbnVisibleTag.Active ? VisibleTag?.Id : (long?)null;
        if (rbnNoGroup.Active) {
            settings.Aggregation = global::Warehouse.Data.AggregationType.None;
        } else if (rbnGroup.Active) {
            settings.Aggregation = global::Warehouse.Data.AggregationType.GroupBy;
        } else if (rbnCalculateMax.Active) {
            settings.Aggregation = global::Warehouse.Data.AggregationType.Max;
        } else if (rbnCalculateMin.Active) {
            settings.Aggregation = global::Warehouse.Data.AggregationType.Min;
        } else if (rbnCalculateAvg.Active) {
            settings.Aggregation = global::Warehouse.Data.AggregationType.Average;
        } else if (rbnCalculateSum.Active) {
            settings.Aggregation = global::Warehouse.Data.AggregationType.Sum;
        } else if (rbnCalculateCount.Active) {
            settings.Aggregation = global::Warehouse.Data.AggregationType.Count;
        }

        settings.UserFilterable = chkUserFilterable.Active;
        settings.Type = (global::Warehouse.ReportDesigner.FilterType)cboFilterType.GetSelectedValue();
        settings.Logic = (global::Warehouse.Data.DataFilterLogic)cboFilterLogic.GetSelectedValue();
        settings.UserOrderable = chkUserOrderable.Active;
        return settings;
    }

    /// <summary>
    /// The name argument identifies the source of the change, such as "cboFilterType_OnChanged",
    /// and is not a property of this class.
    /// </summary>
    public event global::System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    private void OnPropertyChanged(string propertyName) {
        // Nothing is raised while LoadingFlag is set, so programmatic updates stay silent.
        if (LoadingFlag) {
            return;
        }

        var handler = PropertyChanged;
        if (handler != null) {
            handler(this, new global::System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Action run by the helper after tag-text changes; it reports the edit as a change.
    /// </summary>
    private void VisibleTagDebounceHelper_OnAction() {
        OnPropertyChanged("UpdateSettingsFromUI");
    }

    private void txtVisibleTag_OnChanged(object sender, global::System.EventArgs e) {
        // Typed text replaces any chosen tag. CollectSettings resolves the text by name later.
        VisibleTag = null;
        VisibleTagDebounceHelper.Signal();
    }
}
