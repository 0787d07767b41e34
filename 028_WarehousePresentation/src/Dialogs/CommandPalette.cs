/*
 * Builds a modal GTK dialog that finds and picks menu actions by typing part of their name or the
 * submenus that hold them. When the form is set up, the menu tree is walked once into a flat list
 * of Command records, each carrying its label, a breadcrumb of parent submenus, a shortcut and
 * accent-free lowercase search text. Refresh rebuilds the list box on every search change: an
 * empty query shows recent items and then all actions, and any other query shows matches ranked by
 * Score. rowCommands and pinButtons link each action row to its command and star button, and both
 * are cleared whenever the rows are rebuilt. Choosing an enabled row stores its item in Selected
 * and answers Ok, while Remember keeps the recent names in the application configuration.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Gtk;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation.OS;

namespace Warehouse.Presentation.Dialogs;

public class CommandPalette : DialogBase
{
    /// <summary>
    /// A menu item with this name is skipped when commands are collected, so the palette's own
    /// entry never shows up in its list.
    /// </summary>
    public const string MenuItemName = "mnuViewCommandPalette";
    /// <summary>
    /// Remember trims the stored recent list to this many names.
    /// </summary>
    private const int MaxRecent = 6;
    /// <summary>
    /// Caps only the search results; the empty-query view lists every command.
    /// </summary>
    private const int MaxResults = 60;

    private readonly MenuItemCollectionBase menu;
    /// <summary>
    /// Filled once by LoadCommands; every Refresh reads it without walking the menu again.
    /// </summary>
    private readonly List<Command> commands = [];
    /// <summary>
    /// Holds only action rows. Header rows are never added, which is how FirstSelectable and Choose
    /// tell them apart.
    /// </summary>
    private readonly Dictionary<Gtk.ListBoxRow, Command> rowCommands = [];
    private readonly Dictionary<Gtk.ListBoxRow, Gtk.Button> pinButtons = [];

    private Gtk.Dialog dlgCommandPalette;
    private Gtk.SearchEntry txtSearch;
    private Gtk.ListBox lstResults;
    private Gtk.ScrolledWindow scwResults;
    private Gtk.Label lblEmpty;
    private Gtk.Label lblHint;

    public CommandPalette(MenuItemCollectionBase menu)
    {
        this.menu = menu;
        Initialize();
    }

    public override Gtk.Dialog DialogControl => this.dlgCommandPalette;
    protected override bool SaveDialogSettings => false;
    /// <summary>
    /// Set only by Choose, just before the dialog answers Ok, so it stays null after Esc.
    /// </summary>
    public MenuItemBase Selected { get; private set; }

    protected override void InitializeForm()
    {
        this.dlgCommandPalette = new Gtk.Dialog
        {
            Modal = true,
            TransientFor = PresentationDomain.MainForm?.Window,
            DefaultWidth = 620,
            DefaultHeight = 460
        };

        Gtk.Box box = new(Orientation.Vertical, 8)
        {
            MarginTop = 12,
            MarginBottom = 12,
            MarginStart = 12,
            MarginEnd = 12,
            Vexpand = true
        };

        this.txtSearch = new Gtk.SearchEntry { Name = "txtSearch", Hexpand = true };
        // Each change of the text clears and rebuilds the whole result list.
        this.txtSearch.SearchChanged += (_, _) => this.Refresh();
        box.Append(this.txtSearch);

        // A single click activates a row, which goes through the same Choose path as Enter.
        this.lstResults = new Gtk.ListBox { SelectionMode = Gtk.SelectionMode.Browse, ActivateOnSingleClick = true };
        this.lstResults.ListRowActivated += (_, args) => this.Choose(args.Row);
        this.scwResults = new Gtk.ScrolledWindow { Child = this.lstResults, Vexpand = true, HscrollbarPolicy = Gtk.PolicyType.Never };
        box.Append(this.scwResults);

        this.lblEmpty = new Gtk.Label { Visible = false, Vexpand = true, Valign = Gtk.Align.Center };
        this.lblEmpty.AddCssClass("axis-muted");
        box.Append(this.lblEmpty);

        this.lblHint = new Gtk.Label { Xalign = 0 };
        this.lblHint.AddCssClass("axis-muted");
        box.Append(this.lblHint);

        this.dlgCommandPalette.ContentArea.Append(box);

        // The capture phase lets OnKeyPressed see arrows, Enter and Esc before the focused search
        // entry handles them.
        Gtk.EventControllerKey keys = new() { PropagationPhase = Gtk.PropagationPhase.Capture };
        keys.KeyPressed += this.OnKeyPressed;
        this.dlgCommandPalette.AddController(keys);

        base.InitializeForm();
        this.InitializeFormStrings();

        // This must run after every widget exists, because Refresh fills lstResults and switches
        // scwResults and lblEmpty.
        this.LoadCommands();
        this.Refresh();
        this.txtSearch.GrabFocus();
    }

    protected override void InitializeFormStrings()
    {
        this.dlgCommandPalette.Title = Translator.GetString("Search Actions");
        this.txtSearch.PlaceholderText = Translator.GetString("Type the name of a window, report or action");
        this.lblEmpty.SetText(Translator.GetString("No actions match the search"));
        string key = PlatformHelper.Platform == PlatformTypes.macOS ? "⌘P" : "Ctrl+P";
        this.lblHint.SetText(string.Format(Translator.GetString("Enter opens it, {0} or the star pins it to the bar, Esc closes"), key));
    }

    private void LoadCommands()
    {
        this.commands.Clear();
        // The empty list works as a stack of enclosing submenu labels, shared by every level of
        // the recursion.
        this.AddCommands(this.menu, new List<string>());
    }

    private void AddCommands(IEnumerable<MenuItemBase> items, List<string> path)
    {
        foreach (MenuItemBase item in items)
        {
            if (item.IsSeparator || !item.Visible || item.Name == MenuItemName)
                continue;

            string label = item.GetToolbarText(true);
            if (string.IsNullOrWhiteSpace(label))
                continue;

            // Keeps the flattened order depth-first. For example, an action inside Reports and
            // then Sales is added with the path "Reports › Sales".
            if (item.SubItems.Count > 0)
            {
                //A submenu isn't a command: it is listed recursively.
                path.Add(label);
                this.AddCommands(item.SubItems, path);
                // Popping the label restores the path before the next sibling is processed.
                path.RemoveAt(path.Count - 1);
                continue;
            }

            // A leaf with no activation handler would do nothing when chosen, so it is left out.
            if (!item.HasActivatedHandler)
                continue;

            string breadcrumb = string.Join(" › ", path);
            this.commands.Add(new Command
            {
                Item = item,
                Text = label,
                Path = breadcrumb,
                Shortcut = GetShortcutLabel(item),
                SearchText = Normalize(label),
                SearchPath = Normalize(breadcrumb),
                Enabled = item.Enabled && item.GloballyEnabled
            });
        }
    }

    /// <summary>
    /// Legible shortcut for an item ("F4", "Ctrl+F3"). Only GTK menu items
    /// expose one.
    /// </summary>
    public static string GetShortcutLabel(MenuItemBase item)
    {
        // Only GtkMenuItem carries an accelerator string; any other item gets a null shortcut.
        string accel = (item as GtkMenuItem)?.AccelLabel;
        if (string.IsNullOrEmpty(accel))
            return null;

        Gtk.Accelerator.Parse(accel, out uint key, out Gdk.ModifierType modifiers);
        // A key of 0 means the string did not parse, so the row shows no shortcut at all.
        return key == 0 ? null : Gtk.Accelerator.GetLabel(key, modifiers);
    }

    /// <summary>
    /// Lowercased and with the accents removed ("configuración" matches
    /// "configuracion"), so searches do not depend on typing accents.
    /// </summary>
    private static string Normalize(string value)
    {
        if (string.IsNullOrEmpty(value))
            return string.Empty;

        StringBuilder builder = new(value.Length);
        // Form D splits an accented letter into its base letter plus a combining mark, and the
        // loop drops those marks.
        string decomposed = value.Normalize(NormalizationForm.FormD);
        for (int index = 0; index < decomposed.Length; index++)
        {
            char character = decomposed[index];
            if (CharUnicodeInfo.GetUnicodeCategory(character) != UnicodeCategory.NonSpacingMark)
            {
                builder.Append(char.ToLowerInvariant(character));
            }
        }

        return builder.ToString();
    }

    /// <summary>Lower is better. All the words must be found: by name or by path.</summary>
    private static int Score(Command command, string query, string[] words)
    {
        foreach (string word in words)
        {
            // Each word may match either the name or the breadcrumb. For example, "sales total"
            // finds "Total" placed under a "Sales" submenu.
            if (!command.SearchText.Contains(word) && !command.SearchPath.Contains(word))
                return -1;
        }

        if (command.SearchText.StartsWith(query, StringComparison.Ordinal))
            return 0;
        if (command.SearchText.StartsWith(words[0], StringComparison.Ordinal))
            return 1;
        if (command.SearchText.Contains(" " + words[0]))
            return 2;
        // A score of 3 means the first word sits mid-word in the name; 4 means it matched only
        // through the path.
        return command.SearchText.Contains(words[0]) ? 3 : 4;
    }

    /// <summary>
    /// The list is stored as comma-separated item names, and empty pieces are dropped.
    /// </summary>
    private static List<string> GetRecentNames() =>
        string.IsNullOrEmpty(BusinessDomain.AppConfiguration.CommandPaletteRecent)
            ? []
            : [.. BusinessDomain.AppConfiguration.CommandPaletteRecent.Split(',', StringSplitOptions.RemoveEmptyEntries)];

    public static void Remember(MenuItemBase item)
    {
        if (string.IsNullOrEmpty(item?.Name))
            return;

        // Moves the name to the front without duplicating it. For example, remembering b with
        // "a,b,c" stored gives "b,a,c", and a seventh name pushes out the oldest one.
        List<string> names = GetRecentNames();
        names.Remove(item.Name);
        names.Insert(0, item.Name);
        if (names.Count > MaxRecent)
            names.RemoveRange(MaxRecent, names.Count - MaxRecent);

        BusinessDomain.AppConfiguration.CommandPaletteRecent = string.Join(",", names);
        BusinessDomain.AppConfiguration.Save(false);
    }

    private void Refresh()
    {
        // Rows are removed from index 0 until the list reports none left.
        while (this.lstResults.GetRowAtIndex(0) is { } row)
            this.lstResults.Remove(row);
        // The maps are cleared together with the rows, so lookups never hit a removed row.
        this.rowCommands.Clear();
        this.pinButtons.Clear();

        // The query is normalized like the search text, so case and accents are ignored. A null or
        // blank text takes the empty-query branch.
        string query = Normalize(this.txtSearch.Text?.Trim());
        if (query.Length == 0)
        {
            // Recent names with no loaded command are dropped, for example a hidden item or one
            // without a handler. The stored order is kept.
            List<Command> recent = GetRecentNames()
                .Select(name => this.commands.FirstOrDefault(c => c.Item.Name == name))
                .Where(c => c != null)
                .ToList();

            if (recent.Count > 0)
            {
                this.AddHeader(Translator.GetString("Recent"));
                foreach (Command command in recent)
                    this.AddRow(command);

                this.AddHeader(Translator.GetString("All actions"));
            }

            // All actions still includes the recent ones, so those items appear twice, each on its
            // own row.
            foreach (Command command in this.commands)
                this.AddRow(command);
        }
        else
        {
            // The query is trimmed and not empty, so there is at least one word and words[0] in
            // Score is always present.
            string[] words = query.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Results are ordered by score, then enabled before disabled, then by name in the
            // current culture ignoring case. Only the first MaxResults are kept.
            IEnumerable<Command> results = this.commands
                .Select(c => new { Command = c, Score = Score(c, query, words) })
                .Where(c => c.Score >= 0)
                .OrderBy(c => c.Score)
                .ThenBy(c => c.Command.Enabled ? 0 : 1)
                .ThenBy(c => c.Command.Text, StringComparer.CurrentCultureIgnoreCase)
                .Take(MaxResults)
                .Select(c => c.Command);

            foreach (Command command in results)
                this.AddRow(command);
        }

        bool empty = this.rowCommands.Count == 0;
        this.scwResults.Visible = !empty;
        this.lblEmpty.Visible = empty;
        // Scrolls back to the top and selects the first selectable row; if there is none,
        // SelectRow does nothing.
        this.scwResults.Vadjustment.Value = 0;
        this.SelectRow(this.FirstSelectable(0, 1));
    }

    private void AddHeader(string text)
    {
        Gtk.Label label = new(text) { Xalign = 0, MarginTop = 6, MarginStart = 8, MarginBottom = 2 };
        label.AddCssClass("axis-caption");
        // Headers can't be selected, activated or focused, and they are kept out of rowCommands.
        this.lstResults.Append(new Gtk.ListBoxRow
        {
            Child = label,
            Selectable = false,
            Activatable = false,
            CanFocus = false
        });
    }

    private void AddRow(Command command)
    {
        Gtk.Box row = new(Orientation.Horizontal, 10)
        {
            MarginTop = 6,
            MarginBottom = 6,
            MarginStart = 8,
            MarginEnd = 8
        };

        Gtk.Widget icon = command.Item.GetImage(16);
        // A 16-pixel empty box stands in for a missing icon so the labels stay aligned.
        row.Append(icon ?? new Gtk.Box(Orientation.Horizontal, 0) { WidthRequest = 16 });

        row.Append(new Gtk.Label(command.Text) { Xalign = 0, Hexpand = true, Ellipsize = Pango.EllipsizeMode.End });

        if (!string.IsNullOrEmpty(command.Path))
        {
            Gtk.Label breadcrumb = new(command.Path) { Xalign = 1, Ellipsize = Pango.EllipsizeMode.Start, MaxWidthChars = 32 };
            breadcrumb.AddCssClass("axis-muted");
            row.Append(breadcrumb);
        }

        if (!string.IsNullOrEmpty(command.Shortcut))
        {
            Gtk.Label shortcut = new(command.Shortcut);
            shortcut.AddCssClass("axis-muted");
            row.Append(shortcut);
        }

        Gtk.Button pin = new() { HasFrame = false, CanFocus = false };
        UpdatePinButton(pin, command.Item);
        // Clicking the star toggles the pin for this item and refreshes every row that shows it.
        pin.Clicked += (_, _) => this.TogglePin(command.Item);
        row.Append(pin);

        // An insensitive row is skipped by FirstSelectable and refused by Choose.
        Gtk.ListBoxRow listRow = new() { Child = row, Sensitive = command.Enabled, CanFocus = false };
        if (!command.Enabled)
            listRow.TooltipText = Translator.GetString("Not available now");

        this.lstResults.Append(listRow);
        this.rowCommands[listRow] = command;
        this.pinButtons[listRow] = pin;
    }

    private static void UpdatePinButton(Gtk.Button pin, MenuItemBase item)
    {
        bool pinned = FavoritesBar.IsPinned(item);
        pin.Label = pinned ? "★" : "☆";
        pin.TooltipText = pinned ? Translator.GetString("Remove from the bar") : Translator.GetString("Pin to the bar");
    }

    private void TogglePin(MenuItemBase item)
    {
        FavoritesBar.TogglePin(item);
        // One item can appear in both the Recent and All actions sections, so every row whose item
        // is the same object gets its star updated.
        foreach (KeyValuePair<Gtk.ListBoxRow, Gtk.Button> entry in this.pinButtons)
        {
            if (ReferenceEquals(this.rowCommands[entry.Key].Item, item))
                UpdatePinButton(entry.Value, item);
        }
    }

    private void TogglePinSelected()
    {
        if (this.lstResults.SelectedRow is { } row && this.rowCommands.TryGetValue(row, out Command command))
            this.TogglePin(command.Item);
    }

    /// <summary>First selectable row from the given position looking forward (step = 1) or backward (step = -1).</summary>
    private Gtk.ListBoxRow FirstSelectable(int from, int step)
    {
        // The loop ends when the index goes below 0 or GetRowAtIndex runs past the end and returns
        // null. For example, starting at 0 with a header there returns row 1.
        for (int index = from; index >= 0; index += step)
        {
            if (this.lstResults.GetRowAtIndex(index) is not { } row)
                return null;

            if (row.Selectable && row.Sensitive && this.rowCommands.ContainsKey(row))
                return row;
        }

        return null;
    }

    private void SelectRow(Gtk.ListBoxRow row)
    {
        if (row == null)
            return;

        this.lstResults.SelectRow(row);

        //Keep the selection on screen.
        if (!row.TranslateCoordinates(this.lstResults, 0, 0, out _, out double y))
            return;

        Gtk.Adjustment adjustment = this.scwResults.Vadjustment;
        int height = row.Height;
        // Scrolls only as far as needed: up to the row's top, or down until its bottom fits the
        // page.
        if (y < adjustment.Value)
            adjustment.Value = y;
        else if (y + height > adjustment.Value + adjustment.PageSize)
            adjustment.Value = y + height - adjustment.PageSize;
    }

    private void MoveSelection(int step)
    {
        Gtk.ListBoxRow current = this.lstResults.SelectedRow;
        // With nothing selected the search starts at row 0. If nothing selectable lies that way,
        // the current selection stays.
        int from = current == null ? 0 : current.Index + step;
        Gtk.ListBoxRow next = this.FirstSelectable(from, step);
        if (next != null)
            this.SelectRow(next);
    }

    private void Choose(Gtk.ListBoxRow row)
    {
        // Null rows, headers and disabled commands are ignored, and the dialog stays open.
        if (row == null || !this.rowCommands.TryGetValue(row, out Command command) || !command.Enabled)
            return;

        this.Selected = command.Item;
        this.dlgCommandPalette.Respond(Gtk.ResponseType.Ok);
    }

    private void OnKeyPressed(object o, Gtk.KeyPressedArgs args)
    {
        // Handled keys end with RetVal set to true. Unlisted keys return early, so typing still
        // reaches the search entry.
        switch ((Gdk.Key)(int)args.Keyval)
        {
            case Gdk.Key.Escape:
                this.dlgCommandPalette.Respond(Gtk.ResponseType.Cancel);
                break;
            case Gdk.Key.Return:
            case Gdk.Key.KP_Enter:
            case Gdk.Key.ISO_Enter:
                this.Choose(this.lstResults.SelectedRow);
                break;
            case Gdk.Key.Down:
            case Gdk.Key.KP_Down:
                this.MoveSelection(1);
                break;
            case Gdk.Key.Up:
            case Gdk.Key.KP_Up:
                this.MoveSelection(-1);
                break;
            case Gdk.Key.Page_Down:
                // Moves up to eight selectable rows; the steps past the end change nothing.
                for (int index = 0; index < 8; index++)
                    this.MoveSelection(1);
                break;
            case Gdk.Key.Page_Up:
                for (int index = 0; index < 8; index++)
                    this.MoveSelection(-1);
                break;
            case Gdk.Key.p:
            case Gdk.Key.P:
                // Without Ctrl or Meta, p is ordinary text for the search entry.
                if ((args.State & (Gdk.ModifierType.ControlMask | Gdk.ModifierType.MetaMask)) == 0)
                    return;
                this.TogglePinSelected();
                break;
            default:
                return;
        }

        args.RetVal = true;
    }

    /// <summary>
    /// The search strings are normalized once when commands are loaded, so Score only compares
    /// strings on each keystroke.
    /// </summary>
    private class Command
    {
        public MenuItemBase Item;
        public string Text;
        public string Path;
        public string Shortcut;
        public string SearchText;
        public string SearchPath;
        public bool Enabled;
    }
}
