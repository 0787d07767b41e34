/*
 * A list dialog for CRM activity type definitions, built on the shared choose/edit form, that adds
 * reorder buttons, JSON export of one definition and JSON import of a new one. InitializeForm
 * builds the grid, lifts it out of its parent box into a table with move-up and move-down buttons
 * beside it, and puts that table back. ReinitializeGrid re-sorts rows by SortOrder after every
 * reload. Moving a row swaps SortOrder with its neighbour and saves both through
 * CrmActivityTypeManager, after renumbering all rows if any SortOrder repeats. Import and delete
 * go through CrmActivityTypeManager, while new and edit go through EditActivityTypeDialog.
 */
using System;
using System.Linq;
using Warehouse.AdvancedOperations.Business.CRM;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.OS;
using Warehouse.Business.Entities;

internal sealed class CrmActivityTypeChooser : ChooseEdit<CrmActivityTypeDefinition>
{
  private Gtk.Button btnMoveUp;
  private Gtk.Button btnMoveDown;
  /// <summary>
  /// Lets ReinitializeGrid sort by the # column after each reload. It is assigned in
  /// InitializeGrid, which InitializeForm calls before ReinitializeGrid.
  /// </summary>
  private Column colSortOrder;

  /// <summary>
  /// Create a ChooseEdit form of CrmActivityType
  /// </summary>
  public CrmActivityTypeChooser()
  {
    // Set before Initialize so the form is built with pickMode already off.
    pickMode = false;
    Initialize();
  }

  public override string[] SelectedEntitiesText => SelectedItems.Select(o => o.Name).ToArray();
  public override string HelpFile => "agrmactivitytyperesource";

  protected override void InitializeForm()
  {
    base.InitializeForm();

    #region Form
    var img = FormHelper.LoadImage("operation");
    dlgChooseEdit.Icon = img.Pixbuf;
    img.Show();

    img = FormHelper.LoadImage("search");
    algDialogIcon.Add(img);
    img.Show();
    #endregion

    InitializeFormStrings();
    InitializeGrid();
    // The grid is taken out of its parent box here and re-added inside the reorder table below.
    // The cast requires that parent to be a Gtk.Box.
    var hpnMain = (Gtk.Box)grid.Parent;
    Gtk.Widget tblGrid = grid;
    hpnMain.Remove(tblGrid);

    #region Reorder buttons
    // A 2x2 layout: the grid spans both rows of column 0, and the Up and Down buttons take rows 0
    // and 1 of column 1.
    var tab = new Gtk.Table(2, 2, false) { ColumnSpacing = 8U };
    tab.Show();
    tab.Attach(tblGrid, 0, 1, 0, 2);

    btnMoveUp = new Gtk.Button();
    btnMoveUp.Clicked += btnMoveUp_Clicked;
    btnMoveUp.SetChildImage(FormHelper.LoadImage("up"));
    btnMoveUp.Show();
    tab.Attach(btnMoveUp, 1, 2, 0, 1, Gtk.AttachOptions.Fill, Gtk.AttachOptions.Shrink, 0, 0);

    btnMoveDown = new Gtk.Button();
    btnMoveDown.Clicked += btnMoveDown_Clicked;
    btnMoveDown.SetChildImage(FormHelper.LoadImage("down"));
    btnMoveDown.Show();
    tab.Attach(btnMoveDown, 1, 2, 1, 2, Gtk.AttachOptions.Fill, Gtk.AttachOptions.Shrink, 0, 0);

    hpnMain.PackStart(tab, true, true, 0);
    // PackStart appends the table at the end of the box. ReorderChild then moves it to child
    // position 2.
    hpnMain.ReorderChild(tab, 2);
    #endregion

    // Runs once colSortOrder exists, so the first load is already sorted by #.
    ReinitializeGrid();

    // Each right comes from its own restriction. Import and export buttons are enabled or disabled
    // directly, while new, edit and delete rights go into the base form's flags.
    newAllowed = BusinessDomain.RestrictionTree.HasAccess(OperationRestrictions.CrmActivityTypeNew);
    editAllowed = BusinessDomain.RestrictionTree.HasAccess(OperationRestrictions.CrmActivityTypeEdit);
    deleteAllowed = BusinessDomain.RestrictionTree.HasAccess(OperationRestrictions.CrmActivityTypeDelete);
    btnImport.Sensitive = BusinessDomain.RestrictionTree.HasAccess(OperationRestrictions.CrmActivityTypeImport);
    btnExport.Sensitive = BusinessDomain.RestrictionTree.HasAccess(OperationRestrictions.CrmActivityTypeExport);

    btnImport.Visible = true;
    btnExport.Visible = true;
    btnGroups.Visible = false;

    hboLeft.Hide();
    algGridGroups.Hide();
  }

  /// <summary>
  /// Move row up or down
  /// </summary>
  /// <param name="up">Move to up if true else to down</param>
  private void MoveLine(bool up)
  {
    // && binds tighter than ||. Up is refused at row 0 or with no focused row (-1). Down is
    // refused on the last row: with 5 rows, row 4 is refused because 4 > 3.
    if (up && grid.FocusedRow < 1 || !up && grid.FocusedRow > grid.Model.Count - 2)
      return; // Item already at top or bottom

    // Duplicates are resolved first. Swapping two equal SortOrder values would change nothing.
    FixOrderIds();
    var index = up ? grid.FocusedRow - 1 : grid.FocusedRow + 1; // neighbouring item in the move direction

    // switch sort order with next item
    var item = (CrmActivityTypeDefinition)grid.Model[index];
    var selected = (CrmActivityTypeDefinition)grid.Model[grid.FocusedRow];
    // Example: focused row 3 with SortOrder 4 moves up past row 2 with SortOrder 3. The neighbour
    // gets 4 and the moved item gets 3, and each is saved separately.
    var id = item.SortOrder;
    item.SortOrder = selected.SortOrder;
    CrmActivityTypeManager.Save(item);
    selected.SortOrder = id;
    CrmActivityTypeManager.Save(selected);

    // The model rows are swapped as well, so the grid shows the new order without a reload.
    grid.Model[index] = selected; // update model
    grid.Model[grid.FocusedRow] = item;
    OnEntitiesChanged();

    // Focus and a single selection follow the moved item, so repeated clicks keep moving the same
    // definition.
    grid.FocusRow(index);
    grid.Selection.Clear();
    grid.Selection.Select(index);
  }

  /// <summary>
  /// Fix sort order if duplicity found
  /// </summary>
  private void FixOrderIds()
  {
    // check for duplicity
    var indexes = new System.Collections.Generic.HashSet<int>();
    // The scan stops at the first repeated SortOrder. Gaps such as 1, 5, 9 are not duplicates and
    // are left as they are.
    var dualityFound = false;
    for (var j = 0; j < grid.Model.Count; j++)
    {
      var definition = (CrmActivityTypeDefinition)grid.Model[j];
      if (!indexes.Add(definition.SortOrder))
      {
        dualityFound = true;
        break;
      }
    }
    if (!dualityFound)
      return;

    //Fix ids - dualities found
    for (var i = 0; i < grid.Model.Count; i++)
    {
      var item = (CrmActivityTypeDefinition)grid.Model[i];
      // Renumbering follows the current grid order, so orders 1, 2, 2, 3 become 1, 2, 3, 4. Only
      // items whose value actually changes are saved.
      var val = i + 1;
      if (item.SortOrder != val)
      {
        item.SortOrder = val;
        CrmActivityTypeManager.Save(item);
      }
    }
  }

  /// <summary>
  /// Grid selection has changed
  /// </summary>
  private void Selection_Changed(object sender, EventArgs e)
  {
    // Moving is only offered when exactly one row is selected.
    if (grid.Selection.Count != 1)
    {
      btnMoveUp.Sensitive = false;
      btnMoveDown.Sensitive = false;
    }
    else
    {
      var row = grid.Selection[0];
      if (grid.Model.Count > 1)
      {
        // Up is disabled on the first row and Down on the last. The branch below disables both
        // when the list has one row.
        btnMoveUp.Sensitive = row > 0;
        btnMoveDown.Sensitive = row < grid.Model.Count - 1;
      }
      else
      {
        btnMoveUp.Sensitive = false;
        btnMoveDown.Sensitive = false;
      }
    }
  }

  protected override void ReinitializeGrid(bool reinitGroups = true, int? selectedGroup = null)
  {
    // After the base reload, the grid is sorted ascending by SortOrder. The model must implement
    // ISortable for the cast below.
    base.ReinitializeGrid(reinitGroups, selectedGroup);

    // sort by # column
    colSortOrder.SortDirection = SortDirection.Ascending;
    ((ISortable)grid.Model).Sort(colSortOrder.Name, colSortOrder.SortDirection);
  }

  protected override string KeyForKeyboardBindings => string.Empty;

  protected override void InitializeFormStrings()
  {
    base.InitializeFormStrings();

    #region Form
    dlgChooseEdit.Title = Translator.GetString("Activity types definitions list");
    btnNew.SetChildLabelText(Translator.GetString("resource", "CrmActivityType"));
    #endregion
  }

  /// <summary>
  /// Initialize grid columns + event handlers
  /// </summary>
  protected override void InitializeGrid()
  {
    base.InitializeGrid();

    #region Column controller
    var reps = new ColumnController();
    //Name
    reps.Add(new Column(Translator.GetString("Name"), "Name", 0.3, "Name") { MinWidth = 100 });
    //Default
    CellTextLookup<bool> defout = new CellTextLookup<bool>("DefaultForOutgoingActivities") { Lookup = new System.Collections.Generic.Dictionary<bool, string>() { { true, Translator.GetString("Yes") }, { false, Translator.GetString("No") } } };
    // The boolean flag is shown as the translated Yes or No through a lookup cell.
    reps.Add(new Column(Translator.GetString("Default", "CrmActivityType"), defout, 0.1, "DefaultForOutgoingActivities") { MinWidth = 50 });
    //Note
    reps.Add(new Column(Translator.GetString("Note"), "Note", 0.45, "Note") { MinWidth = 100 });
    //# (sort order)
    colSortOrder = new Column(Translator.GetString("#"), "SortOrder", 0.1, "SortOrder") { MinWidth = 70 };
    reps.Add(colSortOrder);

    grid.ColumnController = reps;
    // Dragging is off, so the order changes only through the move buttons.
    grid.RowsDraggable = false;
    #endregion

    // Keeps the move buttons' enabled state in step with the selection.
    grid.Selection.Changed += Selection_Changed;
  }

  protected override void GetAllEntities(string mask)
  {
    // All definitions are loaded, and Name is registered as the property the text filter matches.
    entities = new BindingListModel<CrmActivityTypeDefinition>(CrmActivityTypeManager.GetAll());

    entities.FilterProperties.Add("Name");
  }

  protected override void btnEdit_Clicked(object sender, EventArgs e)
  {
    // A focused row of -1 means nothing to edit. A row outside entities is caught just below and
    // also ignored.
    var row = grid.FocusedRow;
    if (row < 0)
      return;

    CrmActivityTypeDefinition t;
    try
    {
      t = entities[row];
    }
    catch (ArgumentOutOfRangeException) { return; }


    using (var ed = new EditActivityTypeDialog(t))
    {
      // Any response other than OK reloads the grid. Only OK raises OnEntitiesChanged.
      if (ed.Run() != Gtk.ResponseType.Ok)
      {
        ReinitializeGrid(true);
        return;
      }
    }

    OnEntitiesChanged();
  }

  protected override void btnNew_Clicked(object sender, EventArgs e)
  {
    // Clears the selected id before a new definition is created.
    selectedId = null;
    using (var ed = new EditActivityTypeDialog(null))
    {
      if (ed.Run() != Gtk.ResponseType.Ok)
      {
        ReinitializeGrid(true);
        return;
      }
    }

    OnEntitiesChanged();
  }

  protected override void btnExport_Clicked(object sender, EventArgs e)
  {
    var focusedRow = grid.FocusedRow;
    if (focusedRow < 0)
      return;

    CrmActivityTypeDefinition definition;
    try
    {
      definition = entities[focusedRow];
    }
    catch (ArgumentOutOfRangeException)
    {
      return;
    }

    // The save dialog starts in the user's personal folder and suggests a file name from the
    // definition name. A definition named Call is suggested as Call.json.
    string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

    var filter = new FileChooserFilter { Name = "json files", FileMasks = new[] { "*.json" } };
    string filename = null;
    if (!PresentationDomain.OSIntegration.ChooseFileForSave(Translator.GetString("CrmActivityTypeExportTitleFilePathSelection"), path, $"{definition.Name}.json", out filename, filter))
      return;

    try
    {
      // The whole definition is written as indented UTF-8 JSON. Any failure while serializing or
      // writing is shown in an error dialog instead of propagating.
      var json = Newtonsoft.Json.JsonConvert.SerializeObject(definition, Newtonsoft.Json.Formatting.Indented);
      System.IO.File.WriteAllText(filename, json, System.Text.Encoding.UTF8);
    }
    catch (Exception ex)
    {
      MessageError.ShowDialog(Translator.GetString("Export failed"), ErrorSeverity.Error, ex, MessageButtons.Ok);
    }
  }

  protected override void btnImport_Clicked(object sender, EventArgs e)
  {
    var path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

    var filter = new FileChooserFilter { Name = "json files", FileMasks = new[] { "*.json" } };
    string filename = null;
    if (!PresentationDomain.OSIntegration.ChooseFileForOpen(Translator.GetString("CrmActivityTypeImportTitleFileSelection"), path, out filename, filter))
      return;

    try
    {
      // A file holding the JSON literal null gives null and is reported as invalid below.
      // Malformed JSON or an unreadable file throws and reaches the catch.
      var definition = Newtonsoft.Json.JsonConvert.DeserializeObject<CrmActivityTypeDefinition>(System.IO.File.ReadAllText(filename, System.Text.Encoding.UTF8));

      if (definition == null)
      {
        MessageError.ShowDialog(Translator.GetString("Import file is not valid"), ErrorSeverity.Error, null, MessageButtons.Ok);
        return;
      }
      // A fresh Guid replaces whatever Id the file carried before the definition is saved.
      definition.Id = Guid.NewGuid();
      CrmActivityTypeManager.Save(definition);
      OnEntitiesChanged();
    }
    catch (Exception ex)
    {
      MessageError.ShowDialog(Translator.GetString("CrmActivityTypeImportFailed"), ErrorSeverity.Error, ex, MessageButtons.Ok);
    }
  }

  protected override bool DeleteEntity(CrmActivityTypeDefinition o,
      System.Collections.Generic.Dictionary<DeletePermission, bool> permission)
  {
    // Deletes by Id through the manager and reports success to the base form.
    CrmActivityTypeManager.Delete(o.Id);
    return true;
  }

  protected override bool AskDeleteSingleEntity(CrmActivityTypeDefinition o)
  {
    // Only an OK response confirms the deletion.
    using (var dlg = new MessageOkCancel(Translator.GetString("Delete CRM activity type"), "operation", String.Format(Translator.GetString("Delete the selected CRM activity type ({0})?"), o.Name), "Yes"))
    {
      return dlg.Run() == Gtk.ResponseType.Ok;
    }
  }

  protected override bool AskDeleteMultipleEntities(int cntEntities)
  {
    using (var dlg = new MessageOkCancel(Translator.GetString("Delete CRM activity types"), "operation", String.Format(Translator.GetString("Delete the {0} selected CRM activity types?"), cntEntities), "Yes"))
    {
      return dlg.Run() == Gtk.ResponseType.Ok;
    }
  }

  private void btnMoveUp_Clicked(object sender, EventArgs e)
  {
    MoveLine(true);
  }

  private void btnMoveDown_Clicked(object sender, EventArgs e)
  {
    MoveLine(false);
  }
}
