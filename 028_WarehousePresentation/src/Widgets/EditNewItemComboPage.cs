/*
 * Edits the combo definition that belongs to one catalog item. LoadSettings loads or creates a
 * ComboDefinition, and the page's two grids show copies of its groups and of the selected group's
 * options. Those copies are rebuilt after every change. The New and Edit buttons open the two
 * dialogs at the end, which write into a ComboGroup or ComboOption only when the user presses Ok;
 * the page then adds a new object to the definition. ApplySettings checks the whole definition,
 * and SaveSettings writes it or deletes the stored one. The shared state is definition,
 * currentGroup and item.
 */
using System;
using System.Collections.Generic;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Data.DataBinding;
using Warehouse.Data.Model;
using Warehouse.Presentation.Dialogs;
using MessageBox = Warehouse.Presentation.Dialogs.Message;

namespace Warehouse.Presentation.Widgets
{
    /// <summary>
    /// Definition of a combo (menu): the option groups, with, for each one, its
    /// selection bounds and its catalog items, each with a price mode and a
    /// quantity. The hidden group is the fixed part of the menu seen on its own.
    /// </summary>
    public class EditNewItemComboPage : EditNewItemPage
    {
        /// <summary>
        /// Lists the definition's groups; its selection decides currentGroup and so which options
        /// the right-hand grid shows.
        /// </summary>
        private Component.ListView.ListView gridGroups;
        private Component.ListView.ListView gridOptions;
        private Button btnGroupNew;
        private Button btnGroupEdit;
        private Button btnGroupDelete;
        private Button btnGroupUp;
        private Button btnGroupDown;
        private Button btnOptionNew;
        private Button btnOptionEdit;
        private Button btnOptionDelete;
        private Button btnOptionUp;
        private Button btnOptionDown;
        private Label lblHint;

        /// <summary>
        /// The tab label, created once and returned by PageLabel.
        /// </summary>
        private readonly Label pageLabel = new(Translator.GetString("Combo"));
        /// <summary>
        /// The definition being edited; LoadSettings replaces it, and the buttons change its Groups
        /// list and the groups' Options lists directly.
        /// </summary>
        private ComboDefinition definition = new();
        /// <summary>
        /// Copies of definition.Groups and of currentGroup.Options, filled in the same order, so a
        /// grid row number is also an index into the definition's lists.
        /// </summary>
        private readonly BindList<ComboGroup> groups = [];
        private readonly BindList<ComboOption> options = [];
        /// <summary>
        /// Set only in OnGroupSelected; null when no group row is selected.
        /// </summary>
        private ComboGroup currentGroup;
        /// <summary>
        /// The combo item from LoadSettings, passed to the option dialog so it can refuse the combo
        /// itself.
        /// </summary>
        private Item item;

        public EditNewItemComboPage()
        {
            var root = new Box(Orientation.Vertical, 6)
            {
                MarginStart = 6,
                MarginEnd = 6,
                MarginTop = 6,
                MarginBottom = 6
            };

            lblHint = new Label
            {
                Xalign = 0,
                Wrap = true,
                WrapMode = Pango.WrapMode.WordChar,
                MaxWidthChars = 100
            };
            lblHint.AddCssClass("dim-label");
            lblHint.SetText(Translator.GetString("A combo (menu) is sold at the price of this item plus the surcharges of the chosen options. Each group offers items of the catalog; a hidden group is the fixed part of the menu (the burger), taken on its own."));
            root.Append(lblHint);

            var paned = new Box(Orientation.Horizontal, 6) { Vexpand = true };

            var fameGroups = new Frame { Label = Translator.GetString("Option groups"), Hexpand = true, Vexpand = true };
            var contentGroups = new Box(Orientation.Vertical, 4)
            {
                MarginStart = 4,
                MarginEnd = 4,
                MarginTop = 4,
                MarginBottom = 4
            };
            // The cell names bind to ComboGroup properties; HiddenLabel is the text shown for the
            // Hidden flag.
            gridGroups = new Component.ListView.ListView
            {
                HeaderVisible = true,
                RulesHint = true,
                AllowMultipleSelect = false,
                ColumnController = new ColumnController
                {
                    new Column(Translator.GetString("Name"), new CellText("Name"), 1),
                    new Column(Translator.GetString("Min"), new CellTextNumber("MinSelect"), 0.15) { MinWidth = 40 },
                    new Column(Translator.GetString("Max"), new CellTextNumber("MaxSelect"), 0.15) { MinWidth = 40 },
                    new Column(Translator.GetString("Hidden"), new CellText("HiddenLabel"), 0.20) { MinWidth = 50 }
                }
            };
            // RefreshGroups sets a new model again after each change.
            gridGroups.Model = new BindingListModel<ComboGroup>(groups, true);
            // Each selection change refreshes currentGroup, the button states and the options
            // grid.
            gridGroups.Selection.Changed += (o, e) => OnGroupSelected();
            // Activating a row does the same as the Edit button.
            gridGroups.RowActivated += (o, e) => btnGroupEdit_Clicked(o, EventArgs.Empty);
            var scrollGroups = new ScrolledWindow
            {
                HscrollbarPolicy = PolicyType.Never,
                VscrollbarPolicy = PolicyType.Automatic,
                Vexpand = true
            };
            scrollGroups.Add(gridGroups);
            contentGroups.Append(scrollGroups);

            var boxGroupButtons = new Box(Orientation.Horizontal, 4);
            btnGroupNew = AddButton(boxGroupButtons, Translator.GetString("New"), "btnComboGroupNew", btnGroupNew_Clicked);
            btnGroupEdit = AddButton(boxGroupButtons, Translator.GetString("Edit"), "btnComboGroupEdit", btnGroupEdit_Clicked);
            btnGroupDelete = AddButton(boxGroupButtons, Translator.GetString("Delete"), "btnComboGroupDelete", btnGroupDelete_Clicked);
            // The arrow buttons move the selected group one place up (-1) or down (+1).
            btnGroupUp = AddButton(boxGroupButtons, "▲", "btnComboGroupUp", (o, e) => MoveGroup(-1));
            btnGroupDown = AddButton(boxGroupButtons, "▼", "btnComboGroupDown", (o, e) => MoveGroup(1));
            contentGroups.Append(boxGroupButtons);
            fameGroups.Child = contentGroups;
            paned.Append(fameGroups);

            var fameOptions = new Frame { Label = Translator.GetString("Options of the group"), Hexpand = true, Vexpand = true };
            var contentOptions = new Box(Orientation.Vertical, 4)
            {
                MarginStart = 4,
                MarginEnd = 4,
                MarginTop = 4,
                MarginBottom = 4
            };
            // The cell names bind to ComboOption properties; the surcharge is formatted as a sales
            // price.
            gridOptions = new Component.ListView.ListView
            {
                HeaderVisible = true,
                RulesHint = true,
                AllowMultipleSelect = false,
                ColumnController = new ColumnController
                {
                    new Column(Translator.GetString("Item"), new CellText("ItemName"), 1),
                    new Column(Translator.GetString("Price"), new CellText("PriceModeLabel"), 0.35) { MinWidth = 80 },
                    new Column(Translator.GetString("Surcharge"), new CellTextCurrency("Surcharge", PriceType.Sales), 0.25) { MinWidth = 60 },
                    new Column(Translator.GetString("Qtty"), new CellTextQuantity("Quantity"), 0.20) { MinWidth = 50 },
                    new Column(Translator.GetString("Default"), new CellText("IsDefaultLabel"), 0.20) { MinWidth = 50 }
                }
            };
            gridOptions.Model = new BindingListModel<ComboOption>(options, true);
            // The options grid has no selection handler; its buttons read the selected row when
            // they are clicked.
            gridOptions.RowActivated += (o, e) => btnOptionEdit_Clicked(o, EventArgs.Empty);
            var scrollOptions = new ScrolledWindow
            {
                HscrollbarPolicy = PolicyType.Never,
                VscrollbarPolicy = PolicyType.Automatic,
                Vexpand = true
            };
            scrollOptions.Add(gridOptions);
            contentOptions.Append(scrollOptions);

            var boxOptionButtons = new Box(Orientation.Horizontal, 4);
            btnOptionNew = AddButton(boxOptionButtons, Translator.GetString("Add"), "btnComboOptionNew", btnOptionNew_Clicked);
            btnOptionEdit = AddButton(boxOptionButtons, Translator.GetString("Edit"), "btnComboOptionEdit", btnOptionEdit_Clicked);
            btnOptionDelete = AddButton(boxOptionButtons, Translator.GetString("Delete"), "btnComboOptionDelete", btnOptionDelete_Clicked);
            btnOptionUp = AddButton(boxOptionButtons, "▲", "btnComboOptionUp", (o, e) => MoveOption(-1));
            btnOptionDown = AddButton(boxOptionButtons, "▼", "btnComboOptionDown", (o, e) => MoveOption(1));
            contentOptions.Append(boxOptionButtons);
            fameOptions.Child = contentOptions;
            paned.Append(fameOptions);

            root.Append(paned);
            Add(root);
            ShowAll();
        }

        public override Widget PageLabel => pageLabel;

        /// <summary>
        /// A fixed value that this page reports as its Priority.
        /// </summary>
        public override int Priority => 5;

        #region EditNewItemPage

        /// <summary>
        /// Example: an item with Id 12 and a stored definition loads that definition, and Id 12
        /// with nothing stored gets an empty one with ItemId 12. A null item gets ItemId -1, and an
        /// item with Id 0 gets ItemId 0. RefreshGroups then rebuilds both grids from the result.
        /// </summary>
        public override void LoadSettings(Item item)
        {
            this.item = item;
            definition = item != null && item.Id > 0
                ? (ComboDefinition.Load(item.Id) ?? new ComboDefinition { ItemId = item.Id })
                : new ComboDefinition { ItemId = item?.Id ?? -1 };
            RefreshGroups();
        }

        /// <summary>
        /// Walks every group and then its options. At the first rule that is broken it shows a
        /// warning and returns false, so only one problem is reported at a time. A definition with
        /// no groups passes. The self-check uses the passed item, not the field.
        /// </summary>
        public override bool ApplySettings(Item item)
        {
            foreach (var group in definition.Groups)
            {
                if (string.IsNullOrWhiteSpace(group.Name))
                    return Fail(Translator.GetString("Every option group needs a name."));

                // Example: Min 2 with Max 1 fails, and so does Max 0. Min 0 with Max 3 passes.
                if (group.MaxSelect < 1 || group.MinSelect < 0 || group.MinSelect > group.MaxSelect)
                    return Fail(string.Format(Translator.GetString("The group \"{0}\" has a wrong minimum or maximum."), group.Name));

                if (group.Options.Count == 0)
                    return Fail(string.Format(Translator.GetString("The group \"{0}\" has no options."), group.Name));

                // A hidden group is the fixed part of the menu, so it must offer exactly one item.
                if (group.Hidden && group.Options.Count != 1)
                    return Fail(string.Format(Translator.GetString("The hidden group \"{0}\" must have exactly one option."), group.Name));

                foreach (var option in group.Options)
                {
                    if (option.ItemId == item.Id)
                        return Fail(Translator.GetString("A combo cannot offer itself as an option."));

                    // Nested combos are refused by asking the combo cache whether the option's
                    // item is itself a combo.
                    if (option.ItemId != item.Id && ComboDefinition.Cache.IsCombo(option.ItemId))
                        return Fail(string.Format(Translator.GetString("\"{0}\" is a combo: a combo cannot be an option of another."), option.Item?.Name));

                    // The option dialog cannot store zero, but an option loaded with a quantity of
                    // zero or less is caught here.
                    if (option.Quantity <= 0)
                        return Fail(string.Format(Translator.GetString("The option \"{0}\" needs a quantity."), option.Item?.Name));
                }
            }

            return true;
        }

        /// <summary>
        /// Writes nothing until it runs. Any exception is logged and shown to the user, and false
        /// is returned instead of letting the exception escape.
        /// </summary>
        public override bool SaveSettings(Item item)
        {
            try
            {
                // Copies the passed item's id, so a definition created with ItemId -1 or 0 is
                // stored under the item's current id.
                definition.ItemId = item.Id;

                // A definition with no content removes the stored one instead of saving an empty
                // combo.
                if (definition.IsEmpty)
                    ComboDefinition.Delete(item.Id);
                else
                    definition.Save();
            }
            catch (Exception ex)
            {
                ErrorHandling.LogException(ex, ErrorSeverity.Error);
                MessageError.ShowDialog(Translator.GetString("The combo could not be saved."), ErrorSeverity.Error, ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Shows a warning and returns false, so each check in ApplySettings can return in a single
        /// statement.
        /// </summary>
        private static bool Fail(string message)
        {
            MessageError.ShowDialog(message, ErrorSeverity.Warning);
            return false;
        }

        #endregion

        #region Groups

        /// <summary>
        /// Creates a button with the given label and widget name, wires its click handler and
        /// appends it to the box.
        /// </summary>
        private static Gtk.Button AddButton(Box box, string label, string name, EventHandler handler)
        {
            var button = new Gtk.Button { Label = label, Name = name };
            button.Clicked += handler;
            box.Append(button);
            return button;
        }

        /// <summary>
        /// Refills the groups copy from the definition and sets a new model. It then selects and
        /// focuses the given group, or the first row when none is given. OnGroupSelected runs even
        /// when nothing is selected, so the options panel and buttons always match the new state.
        /// </summary>
        private void RefreshGroups(ComboGroup select = null)
        {
            groups.Clear();
            foreach (var group in definition.Groups)
                groups.Add(group);

            gridGroups.Model = new BindingListModel<ComboGroup>(groups, true);

            // A group that is not in the definition gives -1, and then no row is selected.
            var row = select != null ? definition.Groups.IndexOf(select) : (definition.Groups.Count > 0 ? 0 : -1);
            if (row >= 0)
            {
                gridGroups.Selection.Clear();
                gridGroups.Selection.Select(row);
                gridGroups.FocusRow(row);
            }

            OnGroupSelected();
        }

        /// <summary>
        /// The range check keeps a stale focused row from reading past the list. For example, focus
        /// on row 0 when the list is empty returns null.
        /// </summary>
        private ComboGroup SelectedGroup
        {
            get
            {
                var row = SelectedRow(gridGroups);
                return row >= 0 && row < groups.Count ? groups[row] : null;
            }
        }

        /// <summary>
        /// The focused row, or the first selected one.
        /// </summary>
        private static int SelectedRow(Component.ListView.ListView grid)
        {
            // The focused row wins over the selection. Only when there is no focus is the first
            // selected row used.
            var row = grid.FocusedRow;
            if (row >= 0)
                return row;

            foreach (int selected in grid.Selection)
                return selected;

            return -1;
        }

        /// <summary>
        /// Example with three groups: at index 0, Up is disabled and Down enabled; at index 2, Down
        /// is disabled. New option is enabled only when a group is selected.
        /// </summary>
        private void OnGroupSelected()
        {
            currentGroup = SelectedGroup;
            var has = currentGroup != null;

            btnGroupEdit.Sensitive = has;
            btnGroupDelete.Sensitive = has;
            btnGroupUp.Sensitive = has && definition.Groups.IndexOf(currentGroup) > 0;
            btnGroupDown.Sensitive = has && definition.Groups.IndexOf(currentGroup) < definition.Groups.Count - 1;
            btnOptionNew.Sensitive = has;

            RefreshOptions();
        }

        private void btnGroupNew_Clicked(object sender, EventArgs e)
        {
            // A new group starts at 1/1. It is added to the definition only after the dialog
            // returns Ok, so Cancel discards it.
            var group = new ComboGroup { MinSelect = 1, MaxSelect = 1 };

            // The dialog is disposed before the definition and grids are changed.
            using (var dialog = new EditComboGroupDialog(group))
            {
                if (dialog.Run() != Gtk.ResponseType.Ok)
                    return;
            }

            definition.Groups.Add(group);
            RefreshGroups(group);
        }

        private void btnGroupEdit_Clicked(object sender, EventArgs e)
        {
            var group = SelectedGroup;
            if (group == null)
                return;

            // The dialog edits the selected group in place and writes only on Ok, so Cancel leaves
            // it unchanged.
            using (var dialog = new EditComboGroupDialog(group))
            {
                if (dialog.Run() != Gtk.ResponseType.Ok)
                    return;
            }

            // Redraws the grid to show the new values and keeps the edited group selected.
            RefreshGroups(group);
        }

        private void btnGroupDelete_Clicked(object sender, EventArgs e)
        {
            var group = SelectedGroup;
            if (group == null)
                return;

            // Asks for confirmation first; any answer other than Yes keeps the group.
            if (MessageBox.ShowDialog(
                    Translator.GetString("Delete group"),
                    "Goods.png",
                    string.Format(Translator.GetString("Do you want to delete the group \"{0}\" and its options?"), group.Name),
                    "Question.png",
                    MessageButtons.YesNo) != Gtk.ResponseType.Yes)
                return;

            // The group's options are held in its own list, so they are removed together with it.
            // RefreshGroups then selects the first remaining group.
            definition.Groups.Remove(group);
            RefreshGroups();
        }

        /// <summary>
        /// Example: with [A, B, C] and B selected, delta -1 gives index 1 and target 0. RemoveAt(1)
        /// leaves [A, C], and Insert(0, B) gives [B, A, C]. A target outside the list leaves the
        /// order unchanged.
        /// </summary>
        private void MoveGroup(int delta)
        {
            var group = SelectedGroup;
            if (group == null)
                return;

            var index = definition.Groups.IndexOf(group);
            var target = index + delta;
            if (index < 0 || target < 0 || target >= definition.Groups.Count)
                return;

            definition.Groups.RemoveAt(index);
            definition.Groups.Insert(target, group);
            RefreshGroups(group);
        }

        #endregion

        #region Options

        /// <summary>
        /// Works like RefreshGroups, but for the options of currentGroup. When no group is selected
        /// the list is emptied.
        /// </summary>
        private void RefreshOptions(ComboOption select = null)
        {
            options.Clear();

            if (currentGroup != null)
                foreach (var option in currentGroup.Options)
                    options.Add(option);

            gridOptions.Model = new BindingListModel<ComboOption>(options, true);

            // Selects the given option when there is a group, otherwise the first row, or nothing
            // when the list is empty.
            var row = select != null && currentGroup != null ? currentGroup.Options.IndexOf(select) : (options.Count > 0 ? 0 : -1);
            if (row >= 0)
            {
                gridOptions.Selection.Clear();
                gridOptions.Selection.Select(row);
                gridOptions.FocusRow(row);
            }

            // These buttons depend only on whether the list has options, not on which row is
            // selected.
            var has = options.Count > 0;
            btnOptionEdit.Sensitive = has;
            btnOptionDelete.Sensitive = has;
            btnOptionUp.Sensitive = has;
            btnOptionDown.Sensitive = has;
        }

        private ComboOption SelectedOption
        {
            get
            {
                var row = SelectedRow(gridOptions);
                return row >= 0 && row < options.Count ? options[row] : null;
            }
        }

        private void btnOptionNew_Clicked(object sender, EventArgs e)
        {
            if (currentGroup == null)
                return;

            // The new option carries its group's id and a quantity of 1. It is added to the group
            // only after the dialog returns Ok.
            var option = new ComboOption { GroupId = currentGroup.Id, Quantity = 1 };

            // Passes the combo item so the dialog can refuse it as an option.
            using (var dialog = new EditComboOptionDialog(option, item))
            {
                if (dialog.Run() != Gtk.ResponseType.Ok)
                    return;
            }

            currentGroup.Options.Add(option);
            RefreshOptions(option);
        }

        private void btnOptionEdit_Clicked(object sender, EventArgs e)
        {
            var option = SelectedOption;
            if (option == null)
                return;

            // Edits the option in place; Cancel leaves it unchanged.
            using (var dialog = new EditComboOptionDialog(option, item))
            {
                if (dialog.Run() != Gtk.ResponseType.Ok)
                    return;
            }

            RefreshOptions(option);
        }

        /// <summary>
        /// Deletes without asking and then selects the first remaining option.
        /// </summary>
        private void btnOptionDelete_Clicked(object sender, EventArgs e)
        {
            var option = SelectedOption;
            if (option == null || currentGroup == null)
                return;

            currentGroup.Options.Remove(option);
            RefreshOptions();
        }

        /// <summary>
        /// Moves the option one place within currentGroup.Options, with the same bounds as
        /// MoveGroup.
        /// </summary>
        private void MoveOption(int delta)
        {
            var option = SelectedOption;
            if (option == null || currentGroup == null)
                return;

            var index = currentGroup.Options.IndexOf(option);
            var target = index + delta;
            if (index < 0 || target < 0 || target >= currentGroup.Options.Count)
                return;

            currentGroup.Options.RemoveAt(index);
            currentGroup.Options.Insert(target, option);
            RefreshOptions(option);
        }

        #endregion
    }

    #region Dialogs

    /// <summary>
    /// An option group: its name and the minimum and maximum selection.
    /// </summary>
    public class EditComboGroupDialog : MessageBox
    {
        private readonly ComboGroup group;
        private readonly Entry txtName;
        private readonly SpinButton spnMin;
        private readonly SpinButton spnMax;
        private readonly CheckButton chkHidden;

        /// <summary>
        /// Builds a grid with a name entry, minimum and maximum spin buttons and a hidden flag, and
        /// packs it into the message box's content area with Ok and Cancel buttons.
        /// </summary>
        public EditComboGroupDialog(ComboGroup group) : base(Translator.GetString("Option group"), "Goods.png", Translator.GetString("The customer chooses in this group:"), string.Empty)
        {
            this.group = group;

            var grid = new Gtk.Grid { ColumnSpacing = 8, RowSpacing = 6 };

            grid.Attach(new Label(Translator.GetString("Name:")) { Xalign = 1 }, 0, 0, 1, 1);
            txtName = new Entry { Text = group.Name ?? string.Empty, Hexpand = true, PlaceholderText = Translator.GetString("Choose a drink") };
            grid.Attach(txtName, 1, 0, 1, 1);

            grid.Attach(new Label(Translator.GetString("Minimum:")) { Xalign = 1 }, 0, 1, 1, 1);
            // The minimum ranges from 0 to 20, and the maximum from 1 to 20.
            spnMin = new SpinButton(0, 20, 1) { Value = group.MinSelect, Halign = Align.Start };
            grid.Attach(spnMin, 1, 1, 1, 1);

            grid.Attach(new Label(Translator.GetString("Maximum:")) { Xalign = 1 }, 0, 2, 1, 1);
            // A stored maximum below 1 is shown as 1.
            spnMax = new SpinButton(1, 20, 1) { Value = Math.Max(1, group.MaxSelect), Halign = Align.Start };
            grid.Attach(spnMax, 1, 2, 1, 1);

            chkHidden = new CheckButton
            {
                Label = Translator.GetString("Hidden: the fixed part of the menu, taken on its own (one option)"),
                Active = group.Hidden
            };
            grid.Attach(chkHidden, 0, 3, 2, 1);

            grid.Show();
            BoxPacking.PackStartClassic(vboContents, grid, false, true, 5);

            algDialogMessage.MarginBottom = 0;
            Buttons = MessageButtons.OkCancel;
        }

        /// <summary>
        /// Shows the dialog again after each invalid Ok. Any other response is returned unchanged,
        /// and the group is written only on the valid Ok path, so Cancel never changes it.
        /// </summary>
        public override ResponseType Run()
        {
            while (true)
            {
                var response = base.Run();
                if (response != ResponseType.Ok)
                    return response;

                var name = txtName.Text.Trim();
                if (name.Length == 0)
                {
                    MessageError.ShowDialog(Translator.GetString("Every option group needs a name."), ErrorSeverity.Warning);
                    continue;
                }

                // Compares the values of the two spin buttons as they are shown, before the hidden
                // flag is applied.
                if (spnMin.ValueAsInt > spnMax.ValueAsInt)
                {
                    MessageError.ShowDialog(Translator.GetString("The minimum cannot be above the maximum."), ErrorSeverity.Warning);
                    continue;
                }

                group.Name = name;
                // A hidden group is always stored as 1/1, whatever the spins show. For example,
                // spins at 0 and 3 with Hidden checked store Min 1 and Max 1.
                group.MinSelect = chkHidden.Active ? 1 : spnMin.ValueAsInt;
                group.MaxSelect = chkHidden.Active ? 1 : spnMax.ValueAsInt;
                group.Hidden = chkHidden.Active;
                return response;
            }
        }
    }

    /// <summary>
    /// An option: the catalog item, its price mode, and, if it surcharges, its amount.
    /// </summary>
    public class EditComboOptionDialog : MessageBox
    {
        private readonly ComboOption option;
        private readonly Item combo;
        private readonly Label lblItem;
        private readonly ComboBox cboMode;
        private readonly SpinButton spnSurcharge;
        private readonly SpinButton spnQuantity;
        private readonly CheckButton chkDefault;
        /// <summary>
        /// The chosen catalog item. It starts as the option's current item and is written to
        /// option.ItemId only on Ok.
        /// </summary>
        private Item picked;

        public EditComboOptionDialog(ComboOption option, Item combo) : base(Translator.GetString("Option"), "Goods.png", Translator.GetString("An item of the catalog, chosen inside the combo:"), string.Empty)
        {
            this.option = option;
            this.combo = combo;
            picked = option.Item;

            var grid = new Gtk.Grid { ColumnSpacing = 8, RowSpacing = 6 };

            grid.Attach(new Label(Translator.GetString("Item:")) { Xalign = 1 }, 0, 0, 1, 1);
            var boxItem = new Box(Orientation.Horizontal, 4) { Hexpand = true };
            lblItem = new Label { Xalign = 0, Hexpand = true, Ellipsize = Pango.EllipsizeMode.End };
            boxItem.Append(lblItem);
            var btnPick = new Gtk.Button { Label = Translator.GetString("Choose..."), Name = "btnComboOptionItem" };
            btnPick.Clicked += (o, e) => PickItem();
            boxItem.Append(btnPick);
            grid.Attach(boxItem, 1, 0, 1, 1);

            grid.Attach(new Label(Translator.GetString("Price:")) { Xalign = 1 }, 0, 1, 1, 1);
            cboMode = new ComboBox();
            // Each price mode is keyed by its enum value, and the option's current mode is
            // preselected.
            cboMode.Load(new[]
            {
                new KeyValuePair<int, string>((int)ComboPriceMode.Included, Translator.GetString("Included in the combo")),
                new KeyValuePair<int, string>((int)ComboPriceMode.Surcharge, Translator.GetString("Surcharge")),
                new KeyValuePair<int, string>((int)ComboPriceMode.CatalogPrice, Translator.GetString("Catalog price"))
            }, "Key", "Value", (int)option.PriceMode);
            // Switching the mode turns the surcharge field on or off.
            cboMode.Changed += (o, e) => RefreshSurcharge();
            grid.Attach(cboMode, 1, 1, 1, 1);

            grid.Attach(new Label(Translator.GetString("Surcharge:")) { Xalign = 1 }, 0, 2, 1, 1);
            // Accepts from 0 to 100000 in steps of 0.1, with two decimals.
            spnSurcharge = new SpinButton(0, 100000, 0.1) { Digits = 2, Value = option.Surcharge, Halign = Align.Start };
            grid.Attach(spnSurcharge, 1, 2, 1, 1);

            grid.Attach(new Label(Translator.GetString("Quantity per combo:")) { Xalign = 1 }, 0, 3, 1, 1);
            // The minimum of 0.001 keeps the dialog from producing a zero quantity; a stored
            // quantity of zero or less is shown as 1.
            spnQuantity = new SpinButton(0.001, 1000, 1) { Digits = 3, Value = option.Quantity > 0 ? option.Quantity : 1, Halign = Align.Start };
            grid.Attach(spnQuantity, 1, 3, 1, 1);

            chkDefault = new CheckButton { Label = Translator.GetString("Pre-selected on the screen"), Active = option.IsDefault };
            grid.Attach(chkDefault, 0, 4, 2, 1);

            grid.Show();
            BoxPacking.PackStartClassic(vboContents, grid, false, true, 5);

            algDialogMessage.MarginBottom = 0;
            Buttons = MessageButtons.OkCancel;
            // Sets the item label and the surcharge field's state for the starting values.
            RefreshItem();
            RefreshSurcharge();
        }

        /// <summary>
        /// Takes the first item selected in the chooser. Cancel or an empty selection keeps the
        /// previous choice.
        /// </summary>
        private void PickItem()
        {
            using (var dialog = new ChooseEditItem(true))
            {
                if (dialog.Run() != ResponseType.Ok || dialog.SelectedItems.Length == 0)
                    return;

                picked = dialog.SelectedItems[0];
            }

            RefreshItem();
        }

        private void RefreshItem() => lblItem.Text = picked != null ? picked.Name : Translator.GetString("(none)");

        /// <summary>
        /// The surcharge can be edited only while the Surcharge mode is selected.
        /// </summary>
        private void RefreshSurcharge() => spnSurcharge.Sensitive = cboMode.GetSelectedValue() is int mode && mode == (int)ComboPriceMode.Surcharge;

        /// <summary>
        /// Loops like the group dialog. It requires a picked item that is neither the combo itself,
        /// when a combo was given, nor any item the combo cache reports as a combo.
        /// </summary>
        public override ResponseType Run()
        {
            while (true)
            {
                var response = base.Run();
                if (response != ResponseType.Ok)
                    return response;

                if (picked == null)
                {
                    MessageError.ShowDialog(Translator.GetString("Choose the item of the option."), ErrorSeverity.Warning);
                    continue;
                }

                if (combo != null && picked.Id == combo.Id)
                {
                    MessageError.ShowDialog(Translator.GetString("A combo cannot offer itself as an option."), ErrorSeverity.Warning);
                    continue;
                }

                if (ComboDefinition.Cache.IsCombo(picked.Id))
                {
                    MessageError.ShowDialog(string.Format(Translator.GetString("\"{0}\" is a combo: a combo cannot be an option of another."), picked.Name), ErrorSeverity.Warning);
                    continue;
                }

                option.ItemId = picked.Id;
                // When the combo box returns no int value, the mode is stored as the enum value 0.
                option.PriceMode = (ComboPriceMode)(cboMode.GetSelectedValue() is int mode ? mode : 0);
                // Modes other than Surcharge store 0. For example, Included with 1.50 in the field
                // stores a surcharge of 0.
                option.Surcharge = option.PriceMode == ComboPriceMode.Surcharge ? spnSurcharge.Value : 0;
                option.Quantity = spnQuantity.Value;
                option.IsDefault = chkDefault.Active;
                return response;
            }
        }
    }

    #endregion
}
