/*
 * Lets the user edit a working list of partner ids, shown as a single-column grid of partner
 * names. The ids live only in the partners list: New adds picks from a second partner chooser,
 * Delete drops an id without touching the partner record, and Edit opens the partner editor. When
 * a minimum or an expected count is given, their sum caps how many partners the list may hold.
 * SelectedItems returns every listed partner, so the caller receives the whole list rather than
 * the highlighted rows.
 */
using Gtk;
using System;
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

internal sealed class PartnerChooser : ChooseEdit<Partner>
{
    private readonly long? minimum;
    private readonly long? expected;
    private System.Collections.Generic.List<long> partners;

    public PartnerChooser(long[] partnerIds, long? minimum, long? expected)
    {
        // The fields are assigned before Initialize() because the overrides below read them.
        this.minimum = minimum;
        this.expected = expected;
        // The ids are copied into a new list, so adding and removing here never changes the
        // caller's array.
        partners = new System.Collections.Generic.List<long>(partnerIds);
        Initialize();
    }

    public override string[] SelectedEntitiesText => SelectedItems.Select(o => o.Name).ToArray();

    /// <summary>
    /// Returns every partner currently in the grid, whatever the user has highlighted.
    /// </summary>
    public override Partner[] SelectedItems => entities.ToArray();

    protected override void InitializeForm()
    {
        base.InitializeForm();

        Image img = FormHelper.LoadImage("partner.svg");
        dlgChooseEdit.Icon = img.Pixbuf;
        img.Show();

        img = FormHelper.LoadImage("partner_96x96.svg");
        algDialogIcon.Add(img);
        img.Show();

        InitializeFormStrings();

        // Whether New, Edit/Preview and Delete are offered depends on the current user's rights
        // under AdvancedOperations/Partner.
        newAllowed = BusinessDomain.RestrictionTree.HasAccess("AdvancedOperations/Partner/New");
        this.CheckForEditOrPreviewAvailability("AdvancedOperations/Partner/Edit", "Partner/Preview");
        deleteAllowed = BusinessDomain.RestrictionTree.HasAccess("AdvancedOperations/Partner/Delete");
        btnNew.SetChildImage(FormHelper.LoadImage("new_container_16x16.svg"));
        btnDelete.SetChildImage(FormHelper.LoadImage("delete.svg"));
        // Groups, import and export are hidden because the list only holds the partners passed in.
        btnGroups.Visible = false;
        btnImport.Visible = false;
        btnExport.Visible = false;
        InitializeGrid();
    }

    protected override string KeyForKeyboardBindings => "Partner/List";

    protected override void InitializeFormStrings()
    {
        base.InitializeFormStrings();
        dlgChooseEdit.Title = Translator.GetString("Unterpartner");
        btnNew.SetChildLabelText(Translator.GetString("New partner"));
        btnDelete.SetChildLabelText(Translator.GetString("Remove partner"));
    }

    protected override void InitializeGrid()
    {
        base.InitializeGrid();
        grid.ColumnController = new ColumnController {
            new Column(Translator.GetString("Name"), "Name", 0.2, "Name") { MinWidth = 70 },
        };
        // Turns the groups toggle off and runs its handler directly, so the grid starts without
        // the group view.
        btnGroups.Active = false;
        btnGroups_Toggled(null, null);
    }

    protected override void GetAllEntities(string filter)
    {
        // Rebuilds the rows from the id list through the partner cache; any id the cache cannot
        // resolve is left out of the grid.
        entities = new BindingListModel<Partner>(partners.Select(o => Partner.Cache.GetById(o)).Where(o => o != null), true);
        // These are the partner properties that the text filter matches against.
        entities.FilterProperties.Add(
            "WorkPhone",
            "Name",
            "FullAddress",
            "Balance",
            "Code",
            "VATCode",
            "Taxpayer",
            "MemberOf",
            "Email");
    }

    protected override void RefreshTotalRows()
    {
        lblRowsValue.SetText(grid.Model.Count.ToString());
        btnOK.Sensitive = okAllowed;
        // New stays enabled only while fewer partners are listed than minimum plus expected, with
        // an unset value counting as zero. For example, minimum 2 and expected 1 allow up to 3
        // rows. With neither value set, New keeps whatever state it had.
        if (minimum.HasValue || expected.HasValue)
            btnNew.Sensitive = grid.Model.Count < minimum.GetValueOrDefault() + expected.GetValueOrDefault();
        // Edit and Delete can only be enabled when there is at least one row, and even then only
        // if the user has the right.
        if (grid.Model.Count > 0)
        {
            btnEdit.Sensitive = editAllowed;
            btnDelete.Sensitive = deleteAllowed;
        }
        else
        {
            btnEdit.Sensitive = false;
            btnDelete.Sensitive = false;
        }
    }

    protected override void btnEdit_Clicked(object sender, EventArgs e)
    {
        // A negative focused row means nothing is focused, so there is nothing to edit.
        var index = grid.FocusedRow;
        if (index < 0)
            return;

        Partner partner;
        try
        {
            // The focused row can point past the end of the list; in that case the click is
            // silently ignored.
            partner = entities[index];
        }
        catch (ArgumentOutOfRangeException)
        {
            return;
        }

        // The id is recorded before the dialog opens, so it is already set on the cancel path that
        // reinitializes the grid.
        selectedId = partner.Id;

        var dlg = new EditNewPartner(partner, null, GroupType.All, true);
        try
        {
            if (dlg.Run() != ResponseType.Ok)
            {
                ReinitializeGrid(true);
                return;
            }

            // The editor returns the saved partner, and its id becomes the selection to refocus.
            partner = dlg.GetPartner();
            selectedId = partner.Id;
        }
        finally
        {
            dlg.Dispose();
        }

        // Refreshes the list using the partner's first group, or null when it belongs to no group.
        OnEntitiesChanged((int?)GetEntityGroups(partner)?.FirstOrDefault());
    }

    protected override void btnNew_Clicked(object sender, EventArgs e)
    {
        // No row is selected until the user actually picks a partner.
        selectedId = null;

        var dlg = new ChooseEditPartner(true, string.Empty);
        try
        {
            if (dlg.Run() != ResponseType.Ok)
            {
                ReinitializeGrid(true);
                return;
            }

            // Only as many picks as the remaining capacity allows are kept. For example, a limit
            // of 3 with 2 partners present keeps 1. With no limits set every pick is kept.
            var selected = (minimum.HasValue || expected.HasValue
                ? dlg.SelectedItems.Take((int)(minimum.GetValueOrDefault() + expected.GetValueOrDefault() - partners.Count))
                : dlg.SelectedItems).ToArray();
            // Union skips ids that are already listed and keeps the existing order, appending new
            // ids at the end.
            partners = partners.Union(selected.Select(o => o.Id)).ToList();
            // The last kept pick becomes the focused row, if anything was kept.
            if (selected.Length > 0)
            {
                Partner partner = selected[selected.Length - 1];
                selectedId = partner.Id;
            }
        }
        finally
        {
            dlg.Dispose();
        }

        // Refreshes the grid so the added partners appear.
        OnEntitiesChanged();
    }

    /// <summary>
    /// Removing a partner only takes its id out of this chooser's list and always reports success;
    /// the partner record itself is left untouched.
    /// </summary>
    protected override bool DeleteEntity(Partner partner, System.Collections.Generic.Dictionary<DeletePermission, bool> results)
    {
        selectedId = partner.Id;
        partners.Remove(partner.Id);
        return true;
    }

    protected override bool AskDeleteSingleEntity(Partner partner)
    {
        // Asks for confirmation; the answer is true only on OK, and the dialog is disposed either
        // way.
        var dlg = new MessageOkCancel(Translator.GetString("Partner removal"), "partner.svg", string.Format(Translator.GetString("You have selected 1 partner to remove. Are you sure in this?"), partner.Name), "delete");
        try
        {
            return dlg.Run() == ResponseType.Ok;
        }
        finally
        {
            dlg.Dispose();
        }
    }

    protected override bool AskDeleteMultipleEntities(int count)
    {
        // The number of selected partners is inserted into the confirmation message.
        var dlg = new MessageOkCancel(Translator.GetString("Partners removal"), "partner.svg", string.Format(Translator.GetString("You have selected {0} partners to remove. Are you sure in this?"), count), "delete");
        try
        {
            return dlg.Run() == ResponseType.Ok;
        }
        finally
        {
            dlg.Dispose();
        }
    }
}
