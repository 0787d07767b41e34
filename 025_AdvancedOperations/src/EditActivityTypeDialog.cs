/*
 * Provides a GTK dialog that creates or edits a CRM activity type, including its ordered custom
 * fields and the document templates offered for it. The constructor clones the given definition or
 * builds a new one, so every edit happens on a private working copy until a save button writes it
 * through CrmActivityTypeManager. Document configs are also loaded as clones, and changes to them
 * are queued in two Id sets that SaveDocuments applies on save. Both grids map a focused row index
 * back to a model object by rebuilding the same sorted list used to fill the grid. Before saving,
 * templates whose {cf} tags name labels missing from this type's fields are listed for
 * confirmation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Gtk;
using Warehouse.AdvancedOperations.Business.CRM;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

/// <summary>
/// The dialog works on copies throughout; nothing reaches CrmActivityTypeManager until OnContinue
/// or OnContinueAndNew runs.
/// </summary>
internal sealed class EditActivityTypeDialog : DialogBase
{
	#region Glade widgets
	[Glade.Widget]
	private Dialog dlgEditNewCrmActivityType;
	[Glade.Widget]
	private Entry txtName;
	[Glade.Widget]
	private Entry txtDescription;
	[Glade.Widget]
	private CheckButton chkIsActive;
	[Glade.Widget]
	private CheckButton chkRequirePartner;
	[Glade.Widget]
	private ScrolledWindow scwDocuments;
	[Glade.Widget]
	private Button btnAddDocument;
	[Glade.Widget]
	private Button btnEditDocument;
	[Glade.Widget]
	private Button btnRemoveDocument;
	[Glade.Widget]
	private ScrolledWindow scwFields;
	[Glade.Widget]
	private Button btnAddField;
	[Glade.Widget]
	private Button btnEditField;
	[Glade.Widget]
	private Button btnRemoveField;
	[Glade.Widget]
	private Button btnCopyField;
	[Glade.Widget]
	private Button btnMoveUp;
	[Glade.Widget]
	private Button btnMoveDown;
	[Glade.Widget]
	private Button btnSave;
	[Glade.Widget]
	private Button btnSaveAndNew;
	[Glade.Widget]
	private Button btnCancel;
	[Glade.Widget]
	private Label lblName;
	[Glade.Widget]
	private Label lblDescription;
	[Glade.Widget]
	private Frame fraDocuments;
	[Glade.Widget]
	private Frame fraFields;
	#endregion

	#region Fields and properties
	/// <summary>
	/// Working copy of the activity type. It is replaced by a fresh definition after "save and add
	/// new", so read it through GetActivityType only after the dialog closes.
	/// </summary>
	private CrmActivityTypeDefinition _activityType;
	/// <summary>
	/// True when an existing definition was passed in. It decides the title, the save-and-new label
	/// and whether save-and-new duplicates the record.
	/// </summary>
	private readonly bool _isEditing = false;

	// Fields tab
	private ListView _fieldsListView;

	// Documents tab
	private ListView _documentsListView;
	/// <summary>
	/// Kept so its button-press handler can toggle the IsUsed flag of a clicked row.
	/// </summary>
	private Column _documentIsUsedColumn;

	/// <summary>
	/// Clones of all document configs from the manager, so toggles and edits stay local until
	/// SaveDocuments.
	/// </summary>
	private List<CrmActivityDocumentConfig> _documents;

	// Tracking for document save
	private readonly HashSet<Guid> _documentsToSave = new HashSet<Guid>();
	/// <summary>
	/// Ids of documents to persist or delete on save. Removing a document moves its Id from the
	/// save set to the delete set, so one Id is never in both.
	/// </summary>
	private readonly HashSet<Guid> _documentsToDelete = new HashSet<Guid>();

	// Per-row placeholder tracking: documentId -> set of field labels missing from the current activity type
	private readonly Dictionary<Guid, HashSet<string>> _documentMissingPlaceholders = new Dictionary<Guid, HashSet<string>>();
	/// <summary>
	/// Dark red style for rows that are used by this type but reference field labels it lacks.
	/// </summary>
	private readonly PangoStyle _incompatibleRowStyle = new PangoStyle { Color = Colors.DarkRed };
	#endregion

	/// <summary>
	/// A null argument means "create new"; otherwise the definition is cloned so in-place edits
	/// such as MoveField's SortOrder changes never touch the caller's object if the dialog is
	/// cancelled.
	/// </summary>
	public EditActivityTypeDialog(CrmActivityTypeDefinition activityType)
	{
		_isEditing = activityType != null;
		_activityType = _isEditing ? CloneActivityType(activityType) : CreateNewActivityType();
		Initialize();
	}

	public override Dialog DialogControl => dlgEditNewCrmActivityType;

	#region Create new
	/// <summary>
	/// A new type is placed after all existing ones by giving it the next sort order.
	/// </summary>
	private static CrmActivityTypeDefinition CreateNewActivityType()
	{
		CrmActivityTypeDefinition activityType = new CrmActivityTypeDefinition();
		activityType.SortOrder = GetNextSortOrder();
		return activityType;
	}

	/// <summary>
	/// Returns 1 for an empty store, otherwise the highest SortOrder plus one.
	/// </summary>
	private static int GetNextSortOrder()
	{
		List<CrmActivityTypeDefinition> allActivityTypes = CrmActivityTypeManager.GetAll();
		if (allActivityTypes.Count <= 0) return 1;

		// Example: stored sort orders 1, 3 and 7 give 8; gaps are not filled.
		return allActivityTypes.Max(o => o.SortOrder) + 1;
	}
	#endregion

	#region Init and load

	/// <summary>
	/// The Glade file must load first because every widget field is bound by it. The lists must
	/// exist and _documents must be loaded before FillData, which fills both grids.
	/// </summary>
	protected override void InitializeForm()
	{
		ComponentHelper.LoadLocalGlade(this, "CrmActivityTypeDetailForm.glade", "dlgEditNewCrmActivityType");

		dlgEditNewCrmActivityType.Icon = FormHelper.LoadImage("act-50-crm.png").Pixbuf;
		btnSave.SetChildImage(FormHelper.LoadImage("dlg-16-yes.png"));
		btnSaveAndNew.SetChildImage(FormHelper.LoadImage("dlg-16-yes.png"));
		btnCancel.SetChildImage(FormHelper.LoadImage("dlg-16-no.png"));
		
		base.InitializeForm();
		InitializeFormStrings();
		InitializeFieldsList();
		InitializeDocumentsList();
		LoadDocumentsData();
		FillData();

		// Field buttons
		btnAddField.Clicked += (o, e) =>
		{
			// Gives the new field the highest existing SortOrder plus one so it sorts last; with
			// fields at 2 and 5 it gets 6, and with no fields it gets 1.
			CrmActivityFieldDefinition newField = new CrmActivityFieldDefinition { SortOrder = (_activityType.Fields.Count > 0 ? _activityType.Fields.Max(f => f.SortOrder) + 1 : 1) };
			using (ActivityFieldDialog form = new ActivityFieldDialog(newField))
			{
				if (form.Run() == ResponseType.Ok)
				{
					// The dialog's returned definition is added, not necessarily the newField
					// instance passed in.
					_activityType.Fields.Add(form.GetFieldDefinition());
					FillFields();
					// The added field sorts last, so focusing the last row selects it.
					SelectLastRow();
				}
			}
		};

		btnEditField.Clicked += OnEditField_Clicked;
		btnRemoveField.Clicked += OnRemoveField_Clicked;
		btnCopyField.Clicked += OnCopyField_Clicked;
		btnMoveUp.Clicked += OnMoveUpField_Clicked;
		btnMoveDown.Clicked += OnMoveDownField_Clicked;

		// Document buttons
		btnAddDocument.Clicked += OnAddDocument_Clicked;
		btnEditDocument.Clicked += OnEditDocument_Clicked;
		btnRemoveDocument.Clicked += OnRemoveDocument_Clicked;
	}

	protected override void InitializeFormStrings()
	{
		base.InitializeFormStrings();

		// Title and save-and-new label depend on whether an existing type is being edited.
		dlgEditNewCrmActivityType.Title = _isEditing ? Translator.GetString("Edit activity type") : Translator.GetString("Add new activity type");
		lblName.SetText(Translator.GetString("Name"));
		lblDescription.SetText(Translator.GetString("Description"));
		chkIsActive.Label = Translator.GetString("IsActive", "Crm");
		chkRequirePartner.Label = Translator.GetString("Tab_Partner");
		fraDocuments.Label = Translator.GetString("On this activity type the following documents will be offered");
		fraFields.Label = Translator.GetString("Fields that will be displayed in the detail window");
		btnAddField.SetChildImage(FormHelper.LoadImage("add-16.png"));
		btnAddField.TooltipText = Translator.GetString("Add new field");
		btnEditField.SetChildImage(FormHelper.LoadImage("edit-16.png"));
		btnEditField.TooltipText = Translator.GetString("Edit selected field");
		btnRemoveField.SetChildImage(FormHelper.LoadImage("rem-16.png"));
		btnRemoveField.TooltipText = Translator.GetString("Remove selected field");
		btnCopyField.SetChildImage(FormHelper.LoadImage("copy-16.png"));
		btnCopyField.TooltipText = Translator.GetString("Duplicate selected field");
		btnMoveUp.SetChildImage(FormHelper.LoadImage("go-up.png"));
		btnMoveUp.TooltipText = Translator.GetString("Move field up");
		btnMoveDown.SetChildImage(FormHelper.LoadImage("go-down.png"));
		btnMoveDown.TooltipText = Translator.GetString("Move field down");
		btnAddDocument.SetChildImage(FormHelper.LoadImage("add-16.png"));
		btnAddDocument.TooltipText = Translator.GetString("Add new document");
		btnEditDocument.SetChildImage(FormHelper.LoadImage("edit-16.png"));
		btnEditDocument.TooltipText = Translator.GetString("Edit selected document");
		btnRemoveDocument.SetChildImage(FormHelper.LoadImage("rem-16.png"));
		btnRemoveDocument.TooltipText = Translator.GetString("Remove selected document");
		btnSave.SetChildLabelText(Translator.GetString("Save"));
		// In edit mode this button saves a duplicate and closes, so its label differs from the
		// create-mode wording.
		btnSaveAndNew.SetChildLabelText(_isEditing ? Translator.GetString("Save and edit new", "Crm") : Translator.GetString("Save and add new", "Crm"));
		btnCancel.SetChildLabelText(Translator.GetString("Cancel"));
	}

	/// <summary>
	/// Builds the field grid; its rows are always bound in SortOrder order by FillFields, and every
	/// handler maps FocusedRow through that same ordering.
	/// </summary>
	private void InitializeFieldsList()
	{
		_fieldsListView = new ListView();

		ColumnController _columnController = new ColumnController();
		_columnController.Add(new Column(Translator.GetString("Label"), "Label", 0.3, "Label") { MinWidth = 80 });
		_columnController.Add(new Column(Translator.GetString("Type"), "FieldType", 0.15, "FieldType") { MinWidth = 60 });

		// Shows the boolean IsRequired flag as a translated Yes or No.
		CellTextLookup<bool> isRequiredCell = new CellTextLookup<bool>("IsRequired")
		{
			Lookup = new Dictionary<bool, string>
			{
				{ true, Translator.GetString("Yes") },
				{ false, Translator.GetString("No") }
			}
		};
		_columnController.Add(new Column(Translator.GetString("Mandatory"), isRequiredCell, 0.1, "IsRequired") { MinWidth = 50 });
		_columnController.Add(new Column(Translator.GetString("Select entity type"), "TargetEntity", 0.15, "TargetEntity") { MinWidth = 60 });

		_fieldsListView.ColumnController = _columnController;
		_fieldsListView.RowActivated += OnFieldsListView_RowActivated;
		_fieldsListView.CellFocusIn += OnFieldsListView_CellFocusIn;

		scwFields.Add(_fieldsListView);
		_fieldsListView.Show();
	}

	/// <summary>
	/// Builds the documents grid with a clickable "Is used" column and a style provider that
	/// colours incompatible rows.
	/// </summary>
	private void InitializeDocumentsList()
	{
		_documentsListView = new ListView();

		ColumnController columnController = new ColumnController();

		// A used document shows a check mark; an unused one shows an empty cell.
		CellTextLookup<bool> isUsedCell = new CellTextLookup<bool>("IsUsed")
		{
			Lookup = new Dictionary<bool, string>
			{
				{ true, "✓" },
				{ false, string.Empty }
			}
		};

		_documentIsUsedColumn = new Column(Translator.GetString("Is used"), isUsedCell, 0.1, "IsUsed") { MinWidth = 60 };
		_documentIsUsedColumn.ButtonPressEvent += (o, e) =>
		{
			// Only single presses toggle; the extra events that a double click produces would
			// otherwise flip the flag back and forth.
			if (e.EventButton.Type != Gdk.EventType.ButtonPress) return;
			ToggleUsedForRow(e.Cell.Row);
		};
		columnController.Add(_documentIsUsedColumn);

		columnController.Add(new Column(Translator.GetString("Display name"), "TemplateName", 0.7, "TemplateName") { MinWidth = 80 });

		_documentsListView.ColumnController = columnController;
		// Activating a row reuses the edit button handler, which ignores its sender and args, so
		// passing null is enough.
		_documentsListView.RowActivated += (o, e) => OnEditDocument_Clicked(null, null);
		_documentsListView.CellFocusIn += OnDocumentsListView_CellFocusIn;
		// Called per cell so rows can be coloured from the current placeholder analysis.
		_documentsListView.CellStyleProvider = OnDocumentsListView_CellStyleQuery;

		scwDocuments.Add(_documentsListView);
		_documentsListView.Show();
	}
	#endregion

	#region Form logic

	/// <summary>
	/// Toggles the IsUsed flag of the specified row and marks the document for saving.
	/// </summary>
	private void ToggleUsedForRow(int row)
	{
		// Rows are rebuilt in the same TemplateName order as the bound model, so the clicked row
		// index matches the same document.
		List<DocumentRow> rows = GetSortedDocumentRows();
		if (row < 0 || row >= rows.Count) return;

		DocumentRow rowData = rows[row];
		// The row is a snapshot; the real document is looked up by Id so the change lands in
		// _documents.
		CrmActivityDocumentConfig document = _documents.FirstOrDefault(d => d.Id == rowData.GetDocumentId());
		if (document == null) return;

		// A document without a target list gets an empty one so the toggle can add to it.
		if (document.TargetActivityTypeIds == null)
			document.TargetActivityTypeIds = new List<Guid>();

		// Membership of this type's Id in TargetActivityTypeIds is what "Is used" means, so adding
		// or removing it flips the check mark.
		if (document.TargetActivityTypeIds.Contains(_activityType.Id))
			document.TargetActivityTypeIds.Remove(_activityType.Id);
		else
			document.TargetActivityTypeIds.Add(_activityType.Id);

		// The change is queued for SaveDocuments, and refilling rebuilds the row snapshots and
		// recomputes missing placeholders.
		_documentsToSave.Add(document.Id);
		FillDocuments();
	}

	/// <summary>
	/// Colours a row only when it is used by this type and its template references at least one
	/// label that no field here has.
	/// </summary>
	private void OnDocumentsListView_CellStyleQuery(object sender, CellStyleQueryEventArgs args)
	{
		List<DocumentRow> rows = GetSortedDocumentRows();
		if (args.Cell.Row < 0 || args.Cell.Row >= rows.Count) return;

		DocumentRow row = rows[args.Cell.Row];
		if (!row.IsUsed) return;

		if (_documentMissingPlaceholders.TryGetValue(row.GetDocumentId(), out HashSet<string> missing) && missing.Count > 0)
		{
			args.Style = _incompatibleRowStyle;
		}
	}

	#region Data loading

	/// <summary>
	/// Reloads clone copies of every document and drops any queued saves or deletions, so it is
	/// also the reset used after "save and add new".
	/// </summary>
	private void LoadDocumentsData()
	{
		_documents = CrmActivityTypeManager.GetAllDocuments().Select(CloneDocument).ToList();

		_documentsToSave.Clear();
		_documentsToDelete.Clear();

		RefreshMissingPlaceholders();
	}

	/// <summary>
	/// Re-analyzes each document template and records the field labels that the template references
	/// but are not present in the current activity type.
	/// Called on load and any time the documents list is refreshed.
	/// </summary>
	private void RefreshMissingPlaceholders()
	{
		_documentMissingPlaceholders.Clear();

		// Collects labels of the current fields, skipping empty ones; comparison is the default
		// case-sensitive string equality, so "Price" and "price" differ.
		HashSet<string> availableLabels = new HashSet<string>(
			(_activityType.Fields ?? new List<CrmActivityFieldDefinition>())
			.Where(o => !string.IsNullOrEmpty(o.Label))
			.Select(o => o.Label));

		foreach (CrmActivityDocumentConfig document in _documents)
		{
			// Documents with no template or not assigned to this type are skipped, so unused
			// templates never count as incompatible.
			if (string.IsNullOrEmpty(document.TemplateName) ||
				document.TargetActivityTypeIds == null ||
				!document.TargetActivityTypeIds.Contains(_activityType.Id))
				continue;

			HashSet<string> referenced = CrmDocumentTemplateAnalyzer.GetCustomReferencedFieldLabels(document.TemplateName);
			// Example: fields "Price" and "Qty" with a template referencing "Price" and "Discount"
			// record {"Discount"} for that document.
			HashSet<string> missing = new HashSet<string>(referenced.Where(o => !availableLabels.Contains(o)));

			if (missing.Count > 0)
				_documentMissingPlaceholders[document.Id] = missing;
		}
	}

	/// <summary>
	/// Copies the model into the widgets, treating null name or description as empty text.
	/// </summary>
	private void FillData()
	{
		txtName.Text = _activityType.Name ?? string.Empty;
		txtDescription.Text = _activityType.Description ?? string.Empty;
		chkIsActive.Active = _activityType.IsActive;
		chkRequirePartner.Active = _activityType.RequirePartner;

		FillDocuments();
		FillFields();
	}
	#endregion

	#region Field grid

	/// <summary>
	/// Binds a sorted copy of the fields list, so the grid order comes from SortOrder, not from
	/// insertion order in _activityType.Fields.
	/// </summary>
	private void FillFields()
	{
		List<CrmActivityFieldDefinition> fields = _activityType.Fields.OrderBy(o => o.SortOrder).ToList();
		_fieldsListView.Model = new BindingListModel<CrmActivityFieldDefinition>(fields);

		UpdateMoveButtonsSensitivity();
	}

	/// <summary>
	/// Relies on the newest field having the highest SortOrder, which puts it at index Count - 1 in
	/// the sorted grid.
	/// </summary>
	private void SelectLastRow()
	{
		int lastRow = _activityType.Fields.Count - 1;
		if (lastRow < 0) return;

		_fieldsListView.Selection.Clear();
		_fieldsListView.Selection.Select(lastRow);
		_fieldsListView.FocusRow(lastRow, true);

		UpdateMoveButtonsSensitivity();
	}

	/// <summary>
	/// Enables field actions only when the focused row is a real field, and disables moving past
	/// either end.
	/// </summary>
	private void UpdateMoveButtonsSensitivity()
	{
		int focusedRow = _fieldsListView.FocusedRow;
		int fieldCount = _activityType.Fields.Count;

		bool isValidRow = (focusedRow >= 0 && focusedRow < fieldCount);
		btnEditField.Sensitive = isValidRow;
		btnRemoveField.Sensitive = isValidRow;
		btnCopyField.Sensitive = isValidRow;
		// Example with 3 fields: focus on row 2 enables Up and disables Down; focus on row 0
		// disables Up.
		btnMoveUp.Sensitive = isValidRow && focusedRow > 0;
		btnMoveDown.Sensitive = isValidRow && focusedRow < fieldCount - 1;
	}

	/// <summary>
	/// Edit and Remove for documents need a focused row within the current document rows.
	/// </summary>
	private void UpdateDocumentButtonsState()
	{
		int focusedRow = _documentsListView.FocusedRow;
		List<DocumentRow> docs = GetSortedDocumentRows();

		bool isValid = (focusedRow >= 0 && focusedRow < docs.Count);
		btnEditDocument.Sensitive = isValid;
		btnRemoveDocument.Sensitive = isValid;
	}

	private void OnEditField_Clicked(object sender, EventArgs e)
	{
		EditSelectedField();
	}

	/// <summary>
	/// Maps the focused row to a field through the sorted list, then replaces that field in the
	/// unsorted list by reference.
	/// </summary>
	private void EditSelectedField()
	{
		int selectedIndex = _fieldsListView.FocusedRow;
		List<CrmActivityFieldDefinition> fieldsList = _activityType.Fields.OrderBy(o => o.SortOrder).ToList();
		if (selectedIndex < 0 || selectedIndex >= fieldsList.Count)
			return;

		// The field object itself is handed to the dialog, and the dialog's returned definition
		// then takes its slot.
		CrmActivityFieldDefinition selectedField = fieldsList[selectedIndex];
		using (ActivityFieldDialog form = new ActivityFieldDialog(selectedField))
		{
			if (form.Run() == ResponseType.Ok)
			{
				CrmActivityFieldDefinition updatedField = form.GetFieldDefinition();
				// IndexOf finds the position in the unsorted list, which can differ from the grid
				// row index.
				int index = _activityType.Fields.IndexOf(selectedField);
				if (index >= 0)
					_activityType.Fields[index] = updatedField;
				FillFields();
			}
		}
	}

	/// <summary>
	/// Removes by reference after mapping the focused row through the sorted list; no confirmation
	/// is asked.
	/// </summary>
	private void OnRemoveField_Clicked(object sender, EventArgs e)
	{
		int selectedIndex = _fieldsListView.FocusedRow;
		List<CrmActivityFieldDefinition> fieldsList = _activityType.Fields.OrderBy(o => o.SortOrder).ToList();
		if (selectedIndex < 0 || selectedIndex >= fieldsList.Count)
			return;

		_activityType.Fields.Remove(fieldsList[selectedIndex]);
		FillFields();
	}
	
	/// <summary>
	/// Duplicates the focused field with every property but SortOrder copied, and places the copy
	/// last.
	/// </summary>
	private void OnCopyField_Clicked(object sender, EventArgs e)
	{
		int selectedIndex = _fieldsListView.FocusedRow;
		List<CrmActivityFieldDefinition> fieldsList = _activityType.Fields.OrderBy(o => o.SortOrder).ToList();
		if (selectedIndex < 0 || selectedIndex >= fieldsList.Count)
			return;

		CrmActivityFieldDefinition selectedField = fieldsList[selectedIndex];
		CrmActivityFieldDefinition form = new CrmActivityFieldDefinition
		{
			Label = selectedField.Label,
			FieldType = selectedField.FieldType,
			IsRequired = selectedField.IsRequired,
			DefaultValue = selectedField.DefaultValue,
			DropdownValues = selectedField.DropdownValues,
			TargetEntity = selectedField.TargetEntity,
			TargetPropertyKey = selectedField.TargetPropertyKey,
			LinkedToField = selectedField.LinkedToField,
			GroupLabel = selectedField.GroupLabel,
			ItemDetailFields = selectedField.ItemDetailFields,
			SortOrder = _activityType.Fields.Count > 0 ? _activityType.Fields.Max(f => f.SortOrder) + 1 : 1,
		};
		// The copy gets the highest SortOrder plus one, so it appears last and SelectLastRow
		// focuses it.
		_activityType.Fields.Add(form);
		FillFields();
		SelectLastRow();
	}

	private void OnMoveUpField_Clicked(object sender, EventArgs e) => MoveField(-1);
	private void OnMoveDownField_Clicked(object sender, EventArgs e) => MoveField(1);

	/// <summary>
	/// Moves the focused field one row, by -1 for up or +1 for down, by changing SortOrder values
	/// in place.
	/// </summary>
	private void MoveField(int direction)
	{
		int selectedIndex = _fieldsListView.FocusedRow;
		List<CrmActivityFieldDefinition> fieldsList = _activityType.Fields.OrderBy(o => o.SortOrder).ToList();
		if (selectedIndex < 0 || selectedIndex >= fieldsList.Count)
			return;

		int newIndex = selectedIndex + direction;
		if (newIndex < 0 || newIndex >= fieldsList.Count)
			return;

		CrmActivityFieldDefinition current = fieldsList[selectedIndex];
		CrmActivityFieldDefinition adjacent = fieldsList[newIndex];

		// Equal sort orders cannot be swapped to any effect, so the moved field is pushed one step
		// past its neighbour; both at 5 moving down gives it 6, moving up gives 4.
		if (current.SortOrder == adjacent.SortOrder)
		{
			current.SortOrder = adjacent.SortOrder + direction;
		}
		else
		{
			// Distinct values are swapped; moving the field at 5 up past one at 2 gives it 2 and
			// the other 5.
			int swap = current.SortOrder;
			current.SortOrder = adjacent.SortOrder;
			adjacent.SortOrder = swap;
		}

		FillFields();

		// Restore selection on moved element
		List<CrmActivityFieldDefinition> sorted = _activityType.Fields.OrderBy(o => o.SortOrder).ToList();
		// The moved field is found again by Id because its new row index is only known after
		// re-sorting.
		int movedIndex = sorted.FindIndex(o => o.Id == current.Id);
		if (movedIndex >= 0)
		{
			_fieldsListView.Selection.Clear();
			_fieldsListView.Selection.Select(movedIndex);
			_fieldsListView.FocusRow(movedIndex, true);
		}

		UpdateMoveButtonsSensitivity();
	}
	#endregion

	#region Documents

	/// <summary>
	/// Recomputes missing placeholders before binding, so row colours match the current
	/// assignments.
	/// </summary>
	private void FillDocuments()
	{
		RefreshMissingPlaceholders();
		_documentsListView.Model = new BindingListModel<DocumentRow>(GetSortedDocumentRows());
		UpdateDocumentButtonsState();
	}

	/// <summary>
	/// New row snapshots are built on every call, ordered by TemplateName with null treated as
	/// empty; all document handlers rely on this order matching the bound model.
	/// </summary>
	private List<DocumentRow> GetSortedDocumentRows()
	{
		return _documents
			.OrderBy(o => o.TemplateName ?? string.Empty)
			.Select(o => new DocumentRow(o, _activityType.Id))
			.ToList();
	}

	private void OnFieldsListView_RowActivated(object o, Warehouse.Data.RowActivatedArgs args) => EditSelectedField();
	private void OnDocumentsListView_CellFocusIn(object o, CellEventArgs args) => UpdateDocumentButtonsState();
	private void OnFieldsListView_CellFocusIn(object o, CellEventArgs args) => UpdateMoveButtonsSensitivity();

	private void OnAddDocument_Clicked(object sender, EventArgs e)
	{
		CrmActivityDocumentConfig newDocument = new CrmActivityDocumentConfig { TargetActivityTypeIds = new List<Guid> { _activityType.Id } }; // Preselect current activity type
		// The dialog receives the same instance that is added to _documents, so the changes it
		// makes to that instance are what get saved.
		using (CrmActivityDocumentDialog form = new CrmActivityDocumentDialog(newDocument))
		{
			if (form.Run() == ResponseType.Ok)
			{
				// The new document exists only locally until SaveDocuments persists it through its
				// queued Id.
				_documents.Add(newDocument);
				_documentsToSave.Add(newDocument.Id);
				FillDocuments();
			}
		}
	}

	private void OnEditDocument_Clicked(object sender, EventArgs e)
	{
		EditSelectedDocument();
	}

	/// <summary>
	/// The document is edited in place on its clone and queued for saving only when the dialog
	/// returns Ok.
	/// </summary>
	private void EditSelectedDocument()
	{
		int selectedIndex = _documentsListView.FocusedRow;
		List<DocumentRow> docs = GetSortedDocumentRows();
		if (selectedIndex < 0 || selectedIndex >= docs.Count) return;

		// Resolves the snapshot row back to the cloned document by Id.
		CrmActivityDocumentConfig matching = _documents.FirstOrDefault(d => d.Id == docs[selectedIndex].GetDocumentId());
		if (matching == null) return;

		using (CrmActivityDocumentDialog form = new CrmActivityDocumentDialog(matching))
		{
			if (form.Run() == ResponseType.Ok)
			{
				_documentsToSave.Add(matching.Id);
				FillDocuments();
			}
		}
	}

	/// <summary>
	/// Removal deletes the document everywhere, so the prompt lists other activity types that also
	/// use it.
	/// </summary>
	private void OnRemoveDocument_Clicked(object sender, EventArgs e)
	{
		int selectedIndex = _documentsListView.FocusedRow;
		List<DocumentRow> docs = GetSortedDocumentRows();
		if (selectedIndex < 0 || selectedIndex >= docs.Count) return;

		DocumentRow selectedRow = docs[selectedIndex];
		CrmActivityDocumentConfig matching = _documents.FirstOrDefault(d => d.Id == selectedRow.GetDocumentId());
		if (matching == null) return;

		// The message warns that deletion is system-wide, not just for this activity type.
		string confirmation = string.Format(Translator.GetString("Document '{0}' will be deleted from the whole system"), matching.TemplateName);
		List<string> otherTypes = GetOtherActivityTypeNames(matching);
		if (otherTypes.Count > 0)
		{
			confirmation += Environment.NewLine + Environment.NewLine + string.Format(Translator.GetString("It is also used on activity types: {0}"), string.Join(", ", otherTypes));
		}

		ResponseType answer = Message.ShowDialog(Translator.GetString("Confirm document removal"), null, confirmation, MessageConstants.QuestionString, MessageButtons.YesNo);
		if (answer != ResponseType.Yes) return;

		// The document leaves the grid at once, but the delete is only carried out by
		// SaveDocuments; cancelling the dialog leaves the store as it was.
		_documents.Remove(matching);
		_documentsToSave.Remove(matching.Id);
		_documentsToDelete.Add(matching.Id);
		FillDocuments();
	}

	/// <summary>
	/// Returns the names of other activity types this document targets, dropping this type's Id and
	/// any Id whose type is not found or has an empty name.
	/// </summary>
	private List<string> GetOtherActivityTypeNames(CrmActivityDocumentConfig document)
	{
		if (document.TargetActivityTypeIds == null) return new List<string>();

		return document.TargetActivityTypeIds
			.Where(o => o != _activityType.Id)
			.Select(o => CrmActivityTypeManager.GetById(o)?.Name)
			.Where(o => !string.IsNullOrEmpty(o))
			.ToList();
	}
	#endregion

	#endregion

	#region Event handlers
	/// <summary>
	/// The order matters: validate the name, confirm incompatible templates, copy widgets to the
	/// model, persist documents, then the activity type, and only then close.
	/// </summary>
	private void OnContinue(object o, EventArgs args)
	{
		if (!ValidateInput()) return;
		if (!ConfirmSaveWithIncompatibleTemplates()) return;

		ApplyFormToModel();
		SaveDocuments();
		CrmActivityTypeManager.Save(_activityType);
		dlgEditNewCrmActivityType.Respond(ResponseType.Ok);
	}

	/// <summary>
	/// In create mode this saves and resets the dialog for another new type; in edit mode it saves
	/// the edited state as a new copy and closes.
	/// </summary>
	private void OnContinueAndNew(object o, EventArgs args)
	{
		if (!ValidateInput()) return;
		if (!ConfirmSaveWithIncompatibleTemplates()) return;

		ApplyFormToModel();

		// The form's changes go to a duplicate with a fresh Id and the next sort order, so the
		// original record is not saved under its own Id by this path.
		if (_isEditing)
		{
			// Extract current state into a brand new entity (fresh ID and SortOrder)
			Duplicate();
			_activityType.SortOrder = GetNextSortOrder();
		}

		SaveDocuments();
		CrmActivityTypeManager.Save(_activityType);

		if (_isEditing)
		{
			// Close the dialog after saving the duplicate
			dlgEditNewCrmActivityType.Respond(ResponseType.Ok);
			return;
		}

		// The name is kept so the next new type starts with it prefilled.
		string lastName = _activityType.Name;
		_activityType = CreateNewActivityType();
		// Reloading documents picks up the just-saved changes and clears the queues for the next
		// record.
		LoadDocumentsData();
		FillData();
		// FillData blanks the name from the new definition, so the kept name is written back
		// afterwards.
		txtName.Text = lastName;
		txtName.GrabFocus();
	}

	/// <summary>
	/// Walks through document-to-activity-type assignments and identifies templates whose tags reference custom fields that 
	/// do not exist in the current activity type. Shows a warning message if at least one
	/// incompatibility is detected.
	/// </summary>
	private bool ConfirmSaveWithIncompatibleTemplates()
	{
		// Recomputed here so the check uses the final field list and document assignments.
		RefreshMissingPlaceholders();
		if (_documentMissingPlaceholders.Count == 0) return true;

		StringBuilder sb = new StringBuilder();
		sb.AppendLine(Translator.GetString("The following templates use document template {cf} tags (field values) for fields that are not defined for activity type. Those tags will be empty when the documents are generated for this activity type:"));
		sb.AppendLine();

		// Each line shows a template name followed by its missing labels.
		foreach (KeyValuePair<Guid, HashSet<string>> pair in _documentMissingPlaceholders)
		{
			CrmActivityDocumentConfig document = _documents.FirstOrDefault(o => o.Id == pair.Key);
			if (document == null) continue;

			sb.AppendLine("• " + document.TemplateName + " — " + string.Join(", ", pair.Value));
		}

		sb.AppendLine();
		sb.Append(Translator.GetString("Do you confirm for this activity type to be saved anyway?"));

		ResponseType result = Message.ShowDialog(Translator.GetString("Incompatible documents"),
			null, sb.ToString(), MessageConstants.WarningString, MessageButtons.YesNo);

		return result == ResponseType.Yes;
	}

	/// <summary>
	/// Deletions run first; a removed document was already taken out of the save set, so it is not
	/// written again.
	/// </summary>
	private void SaveDocuments()
	{
		// Apply pending deletions first
		foreach (Guid deleteId in _documentsToDelete)
		{
			CrmActivityTypeManager.DeleteDocument(deleteId);
		}

		// Persist changed/added documents
		foreach (Guid id in _documentsToSave)
		{
			CrmActivityDocumentConfig document = _documents.FirstOrDefault(o => o.Id == id);
			if (document != null)
			{
				CrmActivityTypeManager.SaveDocument(document);
			}
		}

		// Clearing the queues keeps a later save on the same dialog from repeating these writes.
		_documentsToSave.Clear();
		_documentsToDelete.Clear();
	}

	/// <summary>
	/// Turns the working copy into a new record: a new type Id, new field Ids, and each document
	/// that targeted the old Id also targets the new one.
	/// </summary>
	private void Duplicate()
	{
		// Snapshot old ID so template-association rewiring still works
		Guid oldActivityTypeId = _activityType.Id;

		// Fields get fresh Ids as well, so the copy's fields are separate records from the
		// original's.
		_activityType.Id = Guid.NewGuid();
		if (_activityType.Fields != null)
		{
			foreach (CrmActivityFieldDefinition field in _activityType.Fields)
			{
				field.Id = Guid.NewGuid();
			}
		}

		// All templates that referenced the old activity-type ID now also reference the new one
		foreach (CrmActivityDocumentConfig document in _documents)
		{
			if (document.TargetActivityTypeIds == null) continue;
			if (!document.TargetActivityTypeIds.Contains(oldActivityTypeId)) continue;

			// The new Id is added next to the old one without adding it twice. Each changed document
			// is queued so the new target is persisted.
			if (!document.TargetActivityTypeIds.Contains(_activityType.Id))
				document.TargetActivityTypeIds.Add(_activityType.Id);

			_documentsToSave.Add(document.Id);
		}
	}

	/// <summary>
	/// Closes without saving; the queued document changes and the working copy are discarded with
	/// the dialog.
	/// </summary>
	private void OnCancel(object o, EventArgs args)
	{
		dlgEditNewCrmActivityType.Respond(ResponseType.Cancel);
	}

	/// <summary>
	/// Only the name is required; whitespace-only text counts as empty.
	/// </summary>
	private bool ValidateInput()
	{
		if (string.IsNullOrWhiteSpace(txtName.Text))
		{
			MessageError.ShowDialog(Translator.GetString("Name can't be empty"), ErrorSeverity.Error, null, MessageButtons.OK);
			txtName.GrabFocus();
			return false;
		}

		return true;
	}
	private void ApplyFormToModel()
	{
		// Name and description are stored trimmed.
		_activityType.Name = txtName.Text.Trim();
		_activityType.Description = txtDescription.Text.Trim();
		_activityType.IsActive = chkIsActive.Active;
		_activityType.RequirePartner = chkRequirePartner.Active;
	}

	#endregion

	#region Public methods

	/// <summary>
	/// Returns the working copy, which after a save reflects what was persisted.
	/// </summary>
	public CrmActivityTypeDefinition GetActivityType()
	{
		return _activityType;
	}
	#endregion

	#region Helpers
	/// <summary>
	/// Copies the target list so toggles on the clone never change the manager's document; a null
	/// list becomes empty.
	/// </summary>
	private static CrmActivityDocumentConfig CloneDocument(CrmActivityDocumentConfig o)
	{
		return new CrmActivityDocumentConfig
		{
			Id = o.Id,
			TemplateName = o.TemplateName,
			TargetActivityTypeIds = o.TargetActivityTypeIds != null ? new List<Guid>(o.TargetActivityTypeIds) : new List<Guid>()
		};
	}

	/// <summary>
	/// Copies the type and each field into new objects so in-place edits such as SortOrder moves
	/// stay local; a null Fields list becomes empty.
	/// </summary>
	private static CrmActivityTypeDefinition CloneActivityType(CrmActivityTypeDefinition o)
	{
		return new CrmActivityTypeDefinition
		{
			Id = o.Id,
			Name = o.Name,
			Description = o.Description,
			SortOrder = o.SortOrder,
			IsActive = o.IsActive,
			RequirePartner = o.RequirePartner,
			Fields = o.Fields?.Select(field => new CrmActivityFieldDefinition
			{
				Id = field.Id,
				Label = field.Label,
				FieldType = field.FieldType,
				SortOrder = field.SortOrder,
				IsRequired = field.IsRequired,
				DefaultValue = field.DefaultValue,
				DropdownValues = field.DropdownValues,
				TargetEntity = field.TargetEntity,
				TargetPropertyKey = field.TargetPropertyKey,
				LinkedToField = field.LinkedToField,
				GroupLabel = field.GroupLabel,
				ItemDetailFields = field.ItemDetailFields
			}).ToList() ?? new List<CrmActivityFieldDefinition>()
		};
	}
	#endregion

	/// <summary>
	/// View model used by the documents grid: pairs a document with a "is used" flag evaluated for the currently edited activity type.
	/// </summary>
	private sealed class DocumentRow
	{
		/// <summary>
		/// These values are captured once at construction, so a row never updates itself; callers
		/// rebuild rows after any change.
		/// </summary>
		private readonly Guid _documentId;
		private readonly string _templateName;
		private readonly bool _isUsed;

		public DocumentRow(CrmActivityDocumentConfig document, Guid activityTypeId)
		{
			_documentId = document.Id;
			_templateName = document.TemplateName;
			// IsUsed is true only when the document's targets include the given activity type Id.
			_isUsed = document.TargetActivityTypeIds != null && document.TargetActivityTypeIds.Contains(activityTypeId);
		}

		public Guid GetDocumentId() => _documentId;

		public string TemplateName => _templateName;
		public bool IsUsed => _isUsed;
	}
}
