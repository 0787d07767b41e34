/*
 * Shows a workbook page with a grid of tiles described by a loaded DashboardConfig. Each tile is
 * either a report that loads into a visualizer and can reload on a timer, or a button that runs a
 * main menu command. Every change goes through the same path: update config.Tiles or
 * config.Columns, save the config, then call Rebuild. Rebuild stops and discards all tile widgets
 * and places new ones from the configuration. Tiles call back into the page through a right-click
 * popover for edit, move and remove.
 */
using System;
using System.Collections.Generic;
using Gtk;
using Pango;
using Warehouse.Business;
using Warehouse.Business.Reporting;
using Warehouse.Component;
using Warehouse.Component.WorkBook;
using Warehouse.Data;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.OS;
using Warehouse.Presentation.Visualization;

namespace Warehouse.Presentation.Dashboard
{
/// <summary>
/// Tile widgets are never updated in place; after any change, Rebuild throws them away and creates
/// new ones from config.
/// </summary>
public class WbpDashboard : WbpBase
{
    /// <summary>
    /// Height of one row unit for a report tile; Rebuild multiplies it by the tile's row span.
    /// </summary>
    private const int TileHeight = 300;
    /// <summary>
    /// Height of one row unit for a shortcut tile, used the same way as TileHeight.
    /// </summary>
    private const int ShortcutHeight = 110;
    private readonly DashboardConfig config;
    private readonly Gtk.Grid grid;
    private readonly ComboBoxText cboColumns;
    private readonly Label lblEmpty;
    /// <summary>
    /// The live tile widgets currently attached to the grid; Rebuild and OnPageClose must stop
    /// every one so that no refresh timer outlives its widget.
    /// </summary>
    private readonly System.Collections.Generic.List<TileBase> tiles = new System.Collections.Generic.List<TileBase>();

    public WbpDashboard()
    {
        // Loaded once per page; each later change is written back at once with config.Save.
        config = DashboardConfig.Load();

        var pageBox = new Box(Orientation.Vertical, 4);

        // Toolbar.
        var toolbar = new Box(Orientation.Horizontal, 4)
        {
            MarginStart = 6,
            MarginEnd = 6,
            MarginTop = 6
        };
        toolbar.Append(ToolButton("Add.png", Translator.GetString("Add tile"), (o, e) => AddTile()));
        toolbar.Append(ToolButton("Refresh.png", Translator.GetString("Refresh all"), (o, e) => RefreshAll()));
        toolbar.Append(new Separator(Orientation.Vertical));
        toolbar.Append(new Label { Text = Translator.GetString("Columns") });
        cboColumns = new ComboBoxText { Name = "cboDashboardColumns" };
        for (int i = 1; i <= 4; i++) {
            cboColumns.AppendText(i.ToString());
        }
        // The combo offers 1 to 4 columns at indexes 0 to 3, so the index is the column count
        // minus one.
        cboColumns.Active = config.Columns - 1;
        cboColumns.Changed += delegate {
            // Active is below zero when nothing is selected; picking the count already in use does
            // nothing, which avoids a save and a rebuild.
            if (cboColumns.Active < 0 || cboColumns.Active + 1 == config.Columns) {
                return;
            }
            config.Columns = cboColumns.Active + 1;
            config.Save();
            Rebuild();
        };
        toolbar.Append(cboColumns);
        var spacer = new Box(Orientation.Horizontal, 0) { Hexpand = true };
        toolbar.Append(spacer);
        toolbar.Append(ToolButton("Cancel.png", Translator.GetString("Close"), (o, e) => RequestClose()));
        pageBox.Append(toolbar);

        grid = new Gtk.Grid
        {
            RowSpacing = 8,
            ColumnSpacing = 8,
            ColumnHomogeneous = true,
            MarginStart = 8,
            MarginEnd = 8,
            MarginTop = 4,
            MarginBottom = 8
        };

        lblEmpty = new Label
        {
            Text = Translator.GetString("No tiles yet. Use \"Add tile\" to put a report or a shortcut here."),
            Vexpand = true,
            Hexpand = true
        };

        var scrolled = new ScrolledWindow
        {
            HscrollbarPolicy = PolicyType.Automatic,
            VscrollbarPolicy = PolicyType.Automatic,
            Vexpand = true,
            Child = grid
        };

        // The empty label and the scrolled grid sit side by side in the page box; Rebuild shows
        // the label only while the configuration has no tiles.
        pageBox.Append(lblEmpty);
        pageBox.Append(scrolled);
        Add(pageBox);
        pageBox.ShowAll();
    }

    /// <summary>
    /// Builds a toolbar button with a 20x20 image and a text label; the same text is reused as the
    /// tooltip.
    /// </summary>
    private static Button ToolButton(string icon, string text, EventHandler onClick)
    {
        var content = new Box(Orientation.Horizontal, 4);
        content.Append(FormHelper.LoadImage(icon, 20, 20));
        content.Append(new Label { Text = text });
        var button = new Button { Child = content, TooltipText = text };
        button.Clicked += onClick;
        return button;
    }

    /// <summary>
    /// Builds a frameless button from a themed icon name, which also becomes the widget name; it is
    /// internal so the nested tile classes can use it in their headers.
    /// </summary>
    internal static Button IconButton(string iconName, string tooltip, EventHandler onClick)
    {
        var button = new Button
        {
            Child = new Image { IconName = iconName, PixelSize = 16 },
            TooltipText = tooltip,
            HasFrame = false,
            Name = iconName
        };
        button.Clicked += onClick;
        return button;
    }

    /// <summary>
    /// Keeps one dashboard per workbook: if a dashboard page already exists it is brought to front;
    /// otherwise a new one is added.
    /// </summary>
    public static void Open()
    {
        var book = PresentationDomain.MainForm.WorkBook;
        for (int index = 0; index < book.PagesCount; index++) {
            var page = book.GetPageAt(index);
            if (page is WbpDashboard) {
                book.CurrentPage = page;
                return;
            }
        }
        PresentationDomain.MainForm.AddNewPage(new WbpDashboard());
    }

    public override string PageTitle
    {
        get { return Translator.GetString("Dashboard"); }
    }

    protected override string PageDescription
    {
        get { return "Dashboard"; }
    }

    protected override bool PersistGridsState
    {
        get { return false; }
    }

    /// <summary>
    /// Tiles are built when the page is added, not in the constructor, so their loading and timers
    /// start only once the page is in the workbook.
    /// </summary>
    public override void OnPageAdded()
    {
        base.OnPageAdded();
        Rebuild();
    }

    /// <summary>
    /// Stops the tile timers before the base class closes the page.
    /// </summary>
    protected override void OnPageClose()
    {
        foreach (var tile in tiles) {
            tile.Stop();
        }
        base.OnPageClose();
    }

    /// <summary>
    /// Builds a fresh set of tile widgets from config.Tiles, in list order, and starts them.
    /// </summary>
    private void Rebuild()
    {
        // Stop the running tiles and remove them.
        foreach (var tile in tiles) {
            tile.Stop();
            grid.Remove(tile);
        }
        tiles.Clear();

        lblEmpty.Visible = config.Tiles.Count == 0;

        // Guards against a stored column count of zero or below.
        int columns = System.Math.Max(1, config.Columns);
        // Best effort placement: put each tile in the first free spot, row by row. If a span can't fit in the
        // remaining space, push it to the next row.
        var occupied = new System.Collections.Generic.HashSet<(int column, int row)>();
        foreach (var tile in config.Tiles) {
            // The column span is clamped to between 1 and the column count, so a span of 3 in a
            // 2-column grid becomes 2. The row span is at least 1 and has no upper limit.
            int columnSpan = System.Math.Max(1, System.Math.Min(tile.ColumnSpan, columns));
            int rowSpan = System.Math.Max(1, tile.RowSpan);
            bool placed = false;
            // The row loop has no upper bound. It still ends because the span never exceeds the
            // column count, so any row below every occupied cell has room. For example, with 2
            // columns and tiles A (1x1), B (2x1) and C (1x1) in that order: A takes (0,0). B does
            // not fit in row 0 and lands in row 1. C then fills the gap at (1,0).
            for (int row = 0; !placed; row++) {
                for (int column = 0; column + columnSpan <= columns && !placed; column++) {
                    bool free = true;
                    // A spot counts as free only if every cell the span would cover is unused.
                    for (int c = column; c < column + columnSpan && free; c++) {
                        for (int r = row; r < row + rowSpan && free; r++) {
                            free = !occupied.Contains((c, r));
                        }
                    }
                    if (!free) {
                        continue;
                    }
                    for (int c = column; c < column + columnSpan; c++) {
                        for (int r = row; r < row + rowSpan; r++) {
                            occupied.Add((c, r));
                        }
                    }
                    TileBase widget;
                    if (tile.IsShortcut) {
                        widget = new ShortcutTile(this, tile);
                    } else {
                        widget = new TileWidget(this, tile);
                    }
                    int height = tile.IsShortcut ? ShortcutHeight : TileHeight;
                    // Sizes the tile to its row span plus the grid's 8-pixel row spacing between
                    // rows. For example, a report tile with row span 2 requests 300*2 + 8 = 608
                    // pixels.
                    widget.SetSizeRequest(-1, height * rowSpan + 8 * (rowSpan - 1));
                    grid.Attach(widget, column, row, columnSpan, rowSpan);
                    tiles.Add(widget);
                    placed = true;
                }
            }
        }
        grid.ShowAll();
        // Tiles are started only after all are attached and shown.
        foreach (var tile in tiles) {
            tile.Start();
        }
    }

    /// <summary>
    /// The new tile is added to the configuration only if the dialog ends with Ok; any other
    /// response discards it.
    /// </summary>
    private void AddTile()
    {
        var tile = new DashboardTile();
        using (var dialog = new DashboardTileDialog(tile)) {
            if ((int)dialog.Run() != (int)ResponseType.Ok) {
                return;
            }
        }
        config.Tiles.Add(tile);
        config.Save();
        Rebuild();
    }

    /// <summary>
    /// The dialog edits a clone, so a cancel leaves the stored tile unchanged. On Ok the clone
    /// replaces the original at its index. If the original is no longer in the list, the clone is
    /// dropped, but the config is still saved and the grid rebuilt.
    /// </summary>
    internal void EditTile(DashboardTile tile)
    {
        var copy = tile.Clone();
        using (var dialog = new DashboardTileDialog(copy)) {
            if ((int)dialog.Run() != (int)ResponseType.Ok) {
                return;
            }
        }
        int index = config.Tiles.IndexOf(tile);
        if (index >= 0) {
            config.Tiles[index] = copy;
        }
        config.Save();
        Rebuild();
    }

    /// <summary>
    /// Asks for confirmation first; only a Yes answer removes the tile.
    /// </summary>
    internal void RemoveTile(DashboardTile tile)
    {
        var answer = Message.ShowDialog(Translator.GetString("Dashboard"), string.Empty,
            string.Format(Translator.GetString("Remove the tile \"{0}\"?"), DisplayTitle(tile)),
            "Question.png", MessageButtons.YesNo);
        if ((int)answer != (int)ResponseType.Yes) {
            return;
        }
        config.Tiles.Remove(tile);
        config.Save();
        Rebuild();
    }

    /// <summary>
    /// Moves the tile by delta positions in config.Tiles, which sets the order in which Rebuild
    /// places tiles. A move that would leave the list is ignored; for example, from index 0 with
    /// delta -1 the target is -1, so nothing happens.
    /// </summary>
    internal void MoveTile(DashboardTile tile, int delta)
    {
        int from = config.Tiles.IndexOf(tile);
        int to = from + delta;
        if (from < 0 || to < 0 || to >= config.Tiles.Count) {
            return;
        }
        config.Tiles.RemoveAt(from);
        config.Tiles.Insert(to, tile);
        config.Save();
        Rebuild();
    }

    /// <summary>
    /// Reloads every tile immediately without touching their timers; shortcut tiles inherit the
    /// empty Load and do nothing.
    /// </summary>
    private void RefreshAll()
    {
        foreach (var tile in tiles) {
            tile.Load();
        }
    }

    /// <summary>
    /// Chooses a title in this order: the tile's own title, then for shortcuts only the menu item's
    /// toolbar text, then the menu name, then an empty string. Report tiles without a title get an
    /// empty string. A caller that already has the menu item can pass it to skip a second lookup.
    /// </summary>
    internal static string DisplayTitle(DashboardTile tile, MenuItemBase? item = null)
    {
        if (!string.IsNullOrWhiteSpace(tile.Title)) {
            return tile.Title;
        }
        if (!tile.IsShortcut) {
            return string.Empty;
        }
        item = item ?? PresentationDomain.MainForm.MainMenu.FindMenuItem(tile.MenuName, true);
        var text = item?.GetToolbarText(true);
        if (!string.IsNullOrWhiteSpace(text)) {
            return text;
        }
        return tile.MenuName ?? string.Empty;
    }

    /// <summary>
    /// The right click menu with the options shared by all the tiles types.
    /// </summary>
    private void ShowTileMenu(Gtk.Widget parent, DashboardTile tile)
    {
        var box = new Box(Orientation.Vertical, 2)
        {
            MarginTop = 4,
            MarginBottom = 4,
            MarginStart = 4,
            MarginEnd = 4
        };
        var popover = new Popover { Child = box, HasArrow = false };
        // Adds one popover button. Clicking it closes the popover before running the action,
        // because edit, move and remove all rebuild the grid and remove the tile the popover is
        // attached to.
        void Item(string text, bool enabled, Action action)
        {
            var button = new Button { Label = text, HasFrame = false, Sensitive = enabled };
            button.Clicked += delegate {
                popover.Popdown();
                action();
            };
            box.Append(button);
        }

        // Move back and Move forward are enabled only for positions where MoveTile would not
        // ignore the move.
        var index = config.Tiles.IndexOf(tile);
        Item(Translator.GetString("Edit"), true, delegate { EditTile(tile); });
        Item(Translator.GetString("Move back"), index > 0, delegate { MoveTile(tile, -1); });
        Item(Translator.GetString("Move forward"), index >= 0 && index < config.Tiles.Count - 1, delegate { MoveTile(tile, 1); });
        box.Append(new Separator(Orientation.Horizontal));
        Item(Translator.GetString("Remove"), true, delegate { RemoveTile(tile); });

        // The popover is attached to the tile it was opened from and is detached again once it
        // closes.
        popover.Parent = parent;
        popover.Closed += delegate { popover.Unparent(); };
        popover.Popup();
    }
    #region Tiles

    /// <summary>
    /// A tile, either a report or a shortcut to a command.
    /// </summary>
    private abstract class TileBase : Gtk.Frame
    {
        /// <summary>
        /// Defaults do nothing, so tiles without data or timers, such as shortcuts, need not
        /// override them.
        /// </summary>
        public virtual void Start() { }
        public virtual void Stop() { }
        public virtual void Load() { }
    }

    /// <summary>
    /// A shortcut to a command of the menu. Clicking it triggers the command as if it were selected from the menu.
    /// </summary>
    private class ShortcutTile : TileBase
    {
        private const int IconSize = 40;

        /// <summary>
        /// Looks up the menu item by name. The command counts as available only when the item
        /// exists and FavoritesBar allows it. The button is also sensitive only while the item is
        /// enabled both locally and globally. A click handler is attached only when the command is
        /// available.
        /// </summary>
        public ShortcutTile(WbpDashboard owner, DashboardTile tile)
        {
            var item = PresentationDomain.MainForm.MainMenu.FindMenuItem(tile.MenuName, true);
            var title = WbpDashboard.DisplayTitle(tile, item);
            var available = item != null && FavoritesBar.IsAvailable(item);

            var content = new Box(Orientation.Vertical, 6)
            {
                Valign = Align.Center,
                Halign = Align.Center,
                MarginTop = 8,
                MarginBottom = 8
            };
            var icon = CreateIcon(tile, item);
            if (icon != null) {
                content.Append(icon);
            }
            content.Append(new Label
            {
                Text = title,
                Wrap = true,
                Justify = Justification.Center,
                MaxWidthChars = 22,
                TooltipText = title
            });

            var button = new Button
            {
                Child = content,
                Hexpand = true,
                Vexpand = true,
                HasFrame = false,
                Name = "btnShortcut_" + tile.MenuName,
                Sensitive = available && item.Enabled && item.GloballyEnabled,
                TooltipText = (available ? title : string.Format(Translator.GetString("The command \"{0}\" is not available."), tile.MenuName))
                    + "\n" + Translator.GetString("Right click to edit, move or remove")
            };
            if (available) {
                button.Clicked += delegate { FavoritesBar.Activate(item); };
            }
            Child = button;

            // A secondary-button click (button 3) anywhere on the tile opens the shared tile menu.
            var click = new GestureClick { Button = (uint)3 };
            click.Pressed += delegate { owner.ShowTileMenu(this, tile); };
            AddController(click);
        }

        /// <summary>
        /// The tile's own icon when it has one, else the icon of the menu item it points to.
        /// </summary>
        private static Widget? CreateIcon(DashboardTile tile, MenuItemBase? item)
        {
            // An icon that fails to load is ignored, and the menu item's icon is used instead.
            if (!string.IsNullOrWhiteSpace(tile.Icon)) {
                try {
                    return FormHelper.LoadImage(tile.Icon, IconSize, IconSize);
                } catch (Exception) {
                }
            }
            if (item == null) {
                return new Image { IconName = "dialog-question-symbolic", PixelSize = IconSize };
            }
            // With the classic menu the item's own image is preferred. When that is missing, or
            // the classic menu is off, the ribbon icon is used.
            if (BusinessDomain.AppConfiguration.UseClassicMenu) {
                var image = item.GetImage(IconSize);
                if (image != null) {
                    return image;
                }
            }
            return Ribbon.CreateIcon(item, IconSize);
        }
    }

    /// <summary>
    /// A tile showing a report, with a little toolbar to refresh it and to open the report in its own page.
    /// </summary>
    private class TileWidget : TileBase
    {
        private readonly WbpDashboard owner;
        private readonly DashboardTile tile;
        private readonly Box content;
        private readonly Label lblUpdated;
        /// <summary>
        /// Created on the first successful load and reused by later loads; set back to null after a
        /// failure so the next success builds a new one in place of the error label.
        /// </summary>
        private DataQueryVisualizer? visualizer;
        /// <summary>
        /// Timeout source id; zero means no refresh timer is running.
        /// </summary>
        private uint timer;
        /// <summary>
        /// Keeps Load from running again while a load is already in progress.
        /// </summary>
        private bool loading;

        public TileWidget(WbpDashboard owner, DashboardTile tile)
        {
            this.owner = owner;
            this.tile = tile;

            var box = new Box(Orientation.Vertical, 0);

            var header = new Box(Orientation.Horizontal, 2)
            {
                MarginStart = 8,
                MarginEnd = 4,
                MarginTop = 4,
                MarginBottom = 2
            };
            // The title is escaped because it goes into Pango markup.
            var lblTitle = new Label
            {
                Markup = "<b>" + GLib.Markup.EscapeText(tile.Title) + "</b>",
                Xalign = 0f,
                Hexpand = true,
                Ellipsize = EllipsizeMode.End
            };
            lblTitle.TooltipText = tile.Title + "\n" + Translator.GetString("Right click to edit, move or remove");
            lblUpdated = new Label { Xalign = 1f, MarginEnd = 6 };
            lblUpdated.AddCssClass("axis-muted");
            header.Append(lblTitle);
            header.Append(lblUpdated);
            header.Append(IconButton("view-refresh-symbolic", Translator.GetString("Refresh"), delegate { Load(); }));
            header.Append(IconButton("document-open-symbolic", Translator.GetString("Open as report"), delegate { OpenAsReport(); }));
            var btnEdit = new Button
            {
                Child = FormHelper.LoadImage("Edit.png", 16, 16),
                TooltipText = Translator.GetString("Edit"),
                HasFrame = false,
                Name = "btnTileEdit"
            };
            btnEdit.Clicked += delegate { owner.EditTile(tile); };
            header.Append(btnEdit);
            box.Append(header);
            box.Append(new Separator(Orientation.Horizontal));

            // Holds exactly one child, either the visualizer or an error label, swapped by
            // ShowContent.
            content = new Box(Orientation.Vertical, 0) { Vexpand = true, Hexpand = true };
            box.Append(new ScrolledWindow
            {
                HscrollbarPolicy = PolicyType.Automatic,
                VscrollbarPolicy = PolicyType.Automatic,
                Hexpand = true,
                Vexpand = true,
                Child = content
            });

            Child = box;

            var click = new GestureClick { Button = (uint)3 };
            click.Pressed += delegate { owner.ShowTileMenu(this, tile); };
            AddController(click);
        }

        /// <summary>
        /// Loads once right away. When RefreshSeconds is positive, it reloads on a repeating timer;
        /// for example, 60 seconds gives a 60000 ms timeout. The callback returns true so it keeps
        /// firing until Stop removes it.
        /// </summary>
        public override void Start()
        {
            Load();
            if (tile.RefreshSeconds > 0) {
                timer = GLib.Timeout.Add((uint)(tile.RefreshSeconds * 1000), delegate {
                    Load();
                    return true;
                });
            }
        }

        /// <summary>
        /// Resetting the id to zero makes a second Stop call a no-op.
        /// </summary>
        public override void Stop()
        {
            if (timer != 0) {
                GLib.Source.Remove(timer);
                timer = 0;
            }
        }

        /// <summary>
        /// The query runs on the calling thread. On failure the exception is logged and its message
        /// replaces the tile content, and the error's full text goes in the label's tooltip.
        /// </summary>
        public override void Load()
        {
            if (loading) {
                return;
            }
            loading = true;
            try {
                DataQueryResult result = tile.Execute(out _);
                if (visualizer == null) {
                    // Falls back to a table when the tile's visualizer settings give no instance.
                    visualizer = tile.Visualizer.GetVisualizerInstance() ?? new TableVisualizer();
                    visualizer.Hexpand = true;
                    visualizer.Vexpand = true;
                    visualizer.Show();
                    ShowContent(visualizer);
                }
                visualizer.Initialize(result, tile.Visualizer, true);
                // Shows the time of the last successful load.
                lblUpdated.Text = BusinessDomain.Now.ToString("HH:mm:ss");
            } catch (Exception exception) {
                ErrorHandling.LogException(exception, ErrorSeverity.Medium);
                visualizer = null;
                ShowContent(new Label
                {
                    Text = exception.Message,
                    Wrap = true,
                    Justify = Justification.Center,
                    Vexpand = true,
                    TooltipText = exception.ToString()
                });
            } finally {
                loading = false;
            }
        }

        /// <summary>
        /// Removes every current child before adding the new widget, keeping the single-child rule
        /// of the content box.
        /// </summary>
        private void ShowContent(Widget widget)
        {
            while (content.FirstChild != null) {
                content.Remove(content.FirstChild);
            }
            content.Append(widget);
            widget.Show();
        }

        /// <summary>
        /// Opens the report in its own page.
        /// </summary>
        private void OpenAsReport()
        {
            // Runs the query again for the new page rather than reusing the tile's result. Errors
            // go to a message dialog here, not into the tile.
            try {
                DataQueryResult result = tile.Execute(out ReportQueryBase query);
                var page = new WbpReportResult(result)
                {
                    Title = tile.Title,
                    ReportTypeName = query.ReportTypeName,
                    ReportQuery = query
                };
                PresentationDomain.MainForm.AddNewPage(page);
            } catch (Exception exception) {
                ErrorHandling.LogException(exception, ErrorSeverity.Medium);
                MessageError.ShowDialog(exception.Message, ErrorSeverity.Medium, exception,
                    MessageButtons.OK);
            }
        }
    }
    #endregion
}
}
