/*
 * Builds a ribbon-style bar from the application's menu tree: a strip with a File menu button, one
 * button per tab, a search button, a collapse button and an optional close button, above a body
 * that scrolls sideways. BuildTabs turns the menu, the layout tables and the active page's
 * contextual groups into Tab objects that hold captioned Groups of Entries, each wrapping a menu
 * item or a RibbonCommand. RefreshTabButtons draws the strip, and the selected tab is drawn
 * through BuildBody and CreateButton, either into the body when expanded or into a popover when
 * collapsed. Menu rebuilds, contextual tab changes and one configuration property queue a single
 * idle Refresh. A change in command state only re-runs UpdateCommandButtons over the buttons
 * recorded for the visible body. The selected key, the expanded flag and the open popover together
 * decide which tab button is highlighted.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Gtk;
using Warehouse.AxisWidgets;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.OS;

namespace Warehouse.Presentation {
	/// <summary>
	/// The application bar: one strip that holds the menu tabs, the window buttons and
	/// the search field, with the featured controls in a body under the active tab.
	/// </summary>
	public class Ribbon {
		private const string HomeTab = "ribbonHome";
		private const string ContextualTab = "ribbonContext";
		private const string ToolbarMenuName = "mnuViewToolbar";
		private const string ExitMenuName = "mnuFileExit";
		private const int LargeIconSize = 26;
		private const int SmallIconSize = 16;
		private const int SmallButtonsPerColumn = 3;

		private readonly MenuItemCollectionBase menu;
		private readonly Box root;
		private readonly Box strip;
		private readonly Box tabsBox;
		private readonly MenuButton fileButton;
		private readonly Button collapseButton;
		private readonly Button closeButton;
		private readonly ScrolledWindow bodyScroll;
		/// <summary>
		/// Maps each tab key to its strip button; it is cleared and refilled on every
		/// RefreshTabButtons so it matches tabs.
		/// </summary>
		private readonly Dictionary<string, Button> tabButtons = new Dictionary<string, Button>();
		/// <summary>
		/// The last result of BuildTabs; FillBody and OnTabClicked look tabs up here by key.
		/// </summary>
		private List<Tab> tabs = new List<Tab>();
		private WbpBase page;
		/// <summary>
		/// Key of the active tab; Refresh replaces it with the first tab's key, or null when there
		/// are no tabs, if no tab has this key.
		/// </summary>
		private string selected = HomeTab;
		private bool expanded = true;
		/// <summary>
		/// True while an idle Refresh is pending, so a burst of events schedules only one.
		/// </summary>
		private bool refreshQueued;
		/// <summary>
		/// Only set while collapsed and a tab's panel is open; popoverTab holds the key of the tab
		/// that opened it.
		/// </summary>
		private Popover popover;
		private string popoverTab;
		/// <summary>
		/// Command buttons of the body now drawn, with the command each one reflects; every new
		/// body clears it, so stale buttons are not updated.
		/// </summary>
		private readonly List<KeyValuePair<RibbonCommand, Button>> commandButtons = new List<KeyValuePair<RibbonCommand, Button>>();
		/// <summary>
		/// Set while UpdateCommandButton changes a button's state, so the Clicked handler of a
		/// command button does not run the command during that update.
		/// </summary>
		private bool updatingCommands;

		public Widget Widget { get { return root; } }

		public Ribbon (MenuItemCollectionBase menu, Action openPalette)
		{
			this.menu = menu;
			root = new Box (Orientation.Vertical, 0);
			root.AddCssClass ("axis-ribbon");

			strip = new Box (Orientation.Horizontal, 2);
			strip.AddCssClass ("axis-ribbon-strip");
			root.Append (strip);
			fileButton = new MenuButton ();
			fileButton.AddCssClass ("axis-ribbon-file");
			strip.Append (fileButton);
			tabsBox = new Box (Orientation.Horizontal, 2);
			strip.Append (tabsBox);
			// An expanding spacer pushes the search, collapse and close buttons to the right end
			// of the strip.
			strip.Append (new Box (Orientation.Horizontal, 0) { Hexpand = true });
			// Reuses the favourites bar's search button and swaps its CSS class for the ribbon's.
			Button search = FavoritesBar.CreateSearchButton (menu, openPalette);
			search.RemoveCssClass ("axis-toolbar-search");
			search.AddCssClass ("axis-ribbon-search");
			search.Valign = Align.Center;
			strip.Append (search);
			collapseButton = new Button { Valign = Align.Center };
			collapseButton.AddCssClass ("axis-ribbon-collapse");
			// The button does not set Expanded itself; it activates the toolbar menu item, when
			// present, and leaves the response to that item's handler.
			collapseButton.Clicked += delegate {
				MenuItemBase item = menu.FindMenuItem (ToolbarMenuName, true);
				if (item != null) {
					FavoritesBar.Activate (item);
				}
			};
			strip.Append (collapseButton);
			// On macOS the close button has no icon of its own, a different CSS class and sits at
			// the start of the strip; elsewhere it shows an x icon at the end.
			bool compactChrome = PlatformHelper.Platform == PlatformTypes.MacOS;
			closeButton = new Button { Valign = Align.Center, Visible = false, TooltipText = Translator.GetString ("Exit") };
			closeButton.AddCssClass (compactChrome ? "axis-ribbon-close-mac" : "axis-ribbon-close");
			if (!compactChrome) {
				closeButton.Child = TablerIcons.Image ("x", AppStyle.Hex (AppStyle.Palette.ChromeInk), SmallIconSize);
			}
			closeButton.Clicked += delegate {
				MenuItemBase item = menu.FindMenuItem (ExitMenuName, true);
				if (item != null) {
					FavoritesBar.Activate (item);
				}
			};
			if (compactChrome) {
				strip.Prepend (closeButton);
			} else {
				strip.Append (closeButton);
			}

			// Only horizontal scrolling is allowed, and the natural height is passed up so the
			// body is as tall as its buttons.
			bodyScroll = new ScrolledWindow {
				HscrollbarPolicy = PolicyType.Automatic,
				VscrollbarPolicy = PolicyType.Never,
				PropagateNaturalHeight = true
			};
			bodyScroll.AddCssClass ("axis-ribbon-body");
			root.Append (bodyScroll);

			// Only a GtkMenuItemCollection exposes Rebuilt; with any other menu type, a rebuild
			// does not refresh the ribbon.
			if (menu is GtkMenuItemCollection gtkMenu) {
				gtkMenu.Rebuilt += delegate { QueueRefresh (); };
			}
			RibbonContextualTabs.Changed += delegate { QueueRefresh (); };
			// Command state changes update the existing buttons in place instead of rebuilding the
			// tabs.
			RibbonContextualTabs.CommandsChanged += delegate { UpdateCommandButtons (); };
			BusinessDomain.AppConfiguration.PropertyChanged += delegate (object sender, PropertyChangedEventArgs args) {
				// The property is matched by its exact name string as it stands.
				if (args.PropertyName == "UseClasicIntefaceTheme") {
					QueueRefresh ();
				}
			};
			// The first build is synchronous, so the ribbon has its controls before it is first
			// shown.
			Refresh ();
		}

		/// <summary>
		/// When expanded the buttons are drawn in the strip under the active tab; collapsed,
		/// clicking a tab opens those buttons in a panel under the tab instead.
		/// </summary>
		public bool Expanded {
			get { return expanded; }
			// Any open panel is closed first. Collapsing only hides the body, and expanding
			// rebuilds it for the selected tab.
			set {
				expanded = value;
				popover?.Popdown ();
				bodyScroll.Visible = expanded;
				UpdateCollapseButton ();
				UpdateTabButtons ();
				if (expanded) {
					FillBody ();
				}
			}
		}

		/// <summary>
		/// The close button runs the Exit menu item.
		/// </summary>
		public bool ShowCloseButton {
			get { return closeButton.Visible; }
			set { closeButton.Visible = value; }
		}

		/// <summary>
		/// The active page decides which contextual tabs are shown. A page with contextual
		/// tabs selects the first of them; without them, a selected contextual tab falls
		/// back to the home tab.
		/// </summary>
		public void SetPage (WbpBase activePage)
		{
			// Passing the same page again still counts as a change of selection when a
			// non-contextual tab is selected.
			bool sameDocument = ReferenceEquals (page, activePage);
			page = activePage;
			if (RibbonContextualTabs.For (page) != null) {
				// Expanded, a new page or a non-contextual selection jumps to the first contextual
				// tab; collapsed, the selection is kept so no panel appears. For example, with
				// page A active and Home selected, SetPage(A) selects "ribbonContext0", while with
				// "ribbonContext1" selected it keeps that tab.
				if (expanded && (!sameDocument || !IsContextual (selected))) {
					selected = ContextualTab + "0";
				}
			} else if (IsContextual (selected)) {
				selected = HomeTab;
			}
			// The key chosen here may name a tab that is not built yet; the queued Refresh builds
			// the tabs and falls back to the first one if it is still missing.
			QueueRefresh ();
		}

		private static bool IsContextual (string key) { return key != null && key.StartsWith (ContextualTab, StringComparison.Ordinal); }

		/// <summary>
		/// The menu fires several rebuild and visibility events in quick succession; the
		/// controls are rebuilt once on the next idle pass, after the menu has settled.
		/// </summary>
		public void QueueRefresh ()
		{
			if (refreshQueued) {
				return;
			}
			refreshQueued = true;
			// Returning false removes the idle source, so it runs once; the flag is cleared before
			// Refresh, so a request made during Refresh queues a new pass.
			GLib.Idle.Add (() => {
				refreshQueued = false;
				Refresh ();
				return false;
			});
		}

		public void Refresh ()
		{
			tabs = BuildTabs ();
			// The selected tab may vanish when its menu is hidden or the page changes; the first
			// tab, normally Home, then takes its place.
			if (tabs.All (t => t.Key != selected)) {
				selected = tabs.Count > 0 ? tabs [0].Key : null;
			}
			RefreshFileButton ();
			RefreshTabButtons ();
			UpdateCollapseButton ();
			if (expanded) {
				FillBody ();
			} else if (popover != null && popoverTab != null) {
				popover.Popdown ();
			}
		}

		private List<Tab> BuildTabs ()
		{
			List<Tab> all = new List<Tab> ();
			// Home opens with one group of large buttons: the points of sale followed by the
			// layout's featured names. FindMenuItem may return null for a name, and AddGroup skips
			// those.
			Tab home = new Tab { Key = HomeTab, Title = Translator.GetString ("Home") };
			AddGroup (home, RibbonLayout.GetGroupCaption ("mnuOperTradeObject"),
				PointsOfSale ().Concat (RibbonLayout.HomeFeatured.Select (n => menu.FindMenuItem (n, true))),
				allLarge: true);
			foreach (RibbonContextGroup group in RibbonLayout.HomeGroups ()) {
				AddGroup (home, group.Caption (), group.MenuNames.Select (n => menu.FindMenuItem (n, true)), false);
			}
			all.Add (home);

			/* Menus merged into a tab that already exists add their groups to it
			 * instead of opening a tab of their own. */
			Dictionary<string, Tab> tabs = new Dictionary<string, Tab> ();
			foreach (MenuItemBase topMenu in menu) {
				// The File menu is left out because fileButton serves it.
				if (topMenu.IsSeparator || !topMenu.Visible || topMenu.Name == "mnuFile" || topMenu.SubItems.Count == 0) {
					continue;
				}
				// A merge only takes place when the target tab was made earlier in menu order;
				// otherwise the menu opens a tab of its own. Merged groups fall back to the merged
				// menu's label as caption.
				if (RibbonLayout.MergedMenus.TryGetValue (topMenu.Name, out string merged) && tabs.TryGetValue (merged, out Tab shared)) {
					AddMenuGroups (shared, topMenu.SubItems, Label (topMenu), all);
					continue;
				}
				Tab tab = new Tab { Key = topMenu.Name, Title = Label (topMenu) };
				all.Add (tab);
				tabs [topMenu.Name] = tab;
				AddMenuGroups (tab, topMenu.SubItems, tab.Title, all);
			}

			// Contextual groups with the same title share one tab, and tabs are keyed by creation
			// order: the first title gets "ribbonContext0", the second "ribbonContext1". A group
			// without its own title uses the page title.
			RibbonContextGroup[] contextual = RibbonContextualTabs.For (page);
			if (contextual != null) {
				List<Tab> contextualTabs = new List<Tab> ();
				foreach (RibbonContextGroup group in contextual) {
					string title = group.Tab?.Invoke () ?? page.PageTitle;
					Tab tab = contextualTabs.FirstOrDefault (t => t.Title == title);
					if (tab == null) {
						tab = new Tab { Key = ContextualTab + contextualTabs.Count, Title = title, Contextual = true };
						contextualTabs.Add (tab);
					}
					AddGroup (tab, group.Caption (), group.MenuNames.Select (n => menu.FindMenuItem (n, true)), false);
					AddCommands (tab, group.Caption (), group.Commands);
				}
				all.AddRange (contextualTabs);
			}
			// Tabs left without groups are dropped, so a menu whose items are all hidden or
			// unhandled gets no tab button; Home itself can vanish this way.
			all.RemoveAll (t => t.Groups.Count == 0);
			return all;
		}

		private IEnumerable<MenuItemBase> PointsOfSale ()
		{
			// Items are yielded lazily, from the Operations submenu between the trade object
			// separator and the next separator. For [A, trade object separator, B, C, separator,
			// D] the result is B, C, and with no later separator it runs to the end.
			MenuItemBase operations = menu.FindMenuItem ("mnuOperations", true);
			if (operations == null) {
				yield break;
			}
			bool inside = false;
			foreach (MenuItemBase item in operations.SubItems) {
				if (item.IsSeparator) {
					if (inside) {
						yield break;
					}
					inside = item.Name == "mnuTradeObjectSeparator";
					continue;
				}
				if (inside) {
					yield return item;
				}
			}
		}

		/// <summary>
		/// Items that are null or fail IsAvailable are skipped, and a group left empty is not added
		/// to the tab.
		/// </summary>
		private static void AddGroup (Tab tab, string caption, IEnumerable<MenuItemBase> items, bool allLarge)
		{
			Group group = new Group { Caption = caption };
			foreach (MenuItemBase item in items) {
				if (item == null || !IsAvailable (item)) {
					continue;
				}
				RibbonHint hint = RibbonLayout.GetHint (item.Name);
				group.Entries.Add (new Entry {
					Item = item,
					Large = allLarge || (hint?.Large ?? false),
					Dropdown = item.SubItems.Count > 0
				});
			}
			if (group.Entries.Count > 0) {
				tab.Groups.Add (group);
			}
		}

		private static void AddCommands (Tab tab, string caption, IList<RibbonCommand> commands)
		{
			if (commands == null || commands.Count == 0) {
				return;
			}
			// The last group with the same caption is reused, normally the one AddGroup just made
			// for the same contextual group, so menu items and commands share one group.
			Group group = tab.Groups.LastOrDefault (g => g.Caption == caption);
			if (group == null) {
				group = new Group { Caption = caption };
				tab.Groups.Add (group);
			}
			foreach (RibbonCommand command in commands) {
				group.Entries.Add (new Entry {
					Command = command,
					Large = command.Large,
					Dropdown = command.Items?.Count > 0
				});
			}
		}

		/// <summary>
		/// Plain items collect into a group captioned by the layout, by the submenu they
		/// open or by the fallback caption; a separator starts a new group. A promoted
		/// menu becomes a tab of its own, and a menu marked inline becomes a group of its
		/// own whose buttons are its subitems. Items after the trade object separator
		/// form a group of large buttons.
		/// </summary>
		private static void AddMenuGroups (Tab tab, MenuItemCollectionBase items, string fallbackCaption, List<Tab> allTabs)
		{
			// A null group means the next shown item starts a new group; a separator, a promoted
			// menu and an inline menu each reset it.
			Group group = null;
			bool afterSeparator = false;
			foreach (MenuItemBase item in items) {
				if (item.IsSeparator) {
					group = null;
					// The large-button mode set by the trade object separator lasts until the next
					// separator.
					afterSeparator = item.Name == "mnuTradeObjectSeparator";
				} else if (IsShown (item)) {
					// Items whose names start with the window list prefix are never placed on the
					// ribbon.
					if (item.Name != null && item.Name.StartsWith ("mnuWindowList", StringComparison.Ordinal)) {
						continue;
					}
					bool subMenu = item.SubItems.Count > 0;

					if (subMenu && RibbonLayout.PromotedMenus.Contains (item.Name)) {
						Tab promoted = new Tab { Key = item.Name, Title = Label (item) };
						// The promoted tab is appended to the list after the tab that holds it,
						// and its own submenus are walked the same way.
						allTabs.Add (promoted);
						AddMenuGroups (promoted, item.SubItems, promoted.Title, allTabs);
						group = null;
						continue;
					}
					RibbonHint hint = RibbonLayout.GetHint (item.Name);
					if (subMenu && hint?.Inline == true) {
						Group own = new Group { Caption = Label (item) };
						foreach (MenuItemBase sub in item.SubItems) {
							if (sub.IsSeparator || !IsShown (sub)) {
								continue;
							}
							own.Entries.Add (new Entry {
								Item = sub,
								Large = RibbonLayout.GetHint (sub.Name)?.Large ?? false,
								Dropdown = sub.SubItems.Count > 0
							});
						}
						if (own.Entries.Count > 0) {
							tab.Groups.Add (own);
						}
						group = null;
						continue;
					}
					if (group == null) {
						// Caption order: the trade object caption after that separator; otherwise
						// the layout caption for the item's name; failing that, the item's label
						// if it opens a submenu, or the fallback caption. A plain item with no
						// layout caption on tab "Stock" gets "Stock".
						group = new Group {
							Caption = afterSeparator
								? RibbonLayout.GetGroupCaption ("mnuOperTradeObject")
								: RibbonLayout.GetGroupCaption (item.Name) ?? (subMenu ? Label (item) : fallbackCaption)
						};
						tab.Groups.Add (group);
					}
					group.Entries.Add (new Entry {
						Item = item,
						Large = afterSeparator || (hint?.Large ?? false),
						Dropdown = subMenu
					});
				}
			}
		}

		private static bool IsShown (MenuItemBase item)
		{
			// A submenu counts as shown when any descendant leaf is shown, checked recursively; a
			// leaf needs a visible item with an activation handler.
			if (item.IsSeparator || !item.Visible) {
				return false;
			}
			if (item.SubItems.Count > 0) {
				return item.SubItems.Any (IsShown);
			}
			return item.HasActivatedHandler;
		}

		private static bool IsAvailable (MenuItemBase item)
		{
			// Checks each menu item reached by following Parent twice, up to the top. A hidden one
			// hides the item, because IsShown only looks downward.
			for (MenuItemBase menu = item.Parent?.Parent; menu != null; menu = menu.Parent?.Parent) {
				if (!menu.Visible) {
					return false;
				}
			}
			return IsShown (item);
		}

		private static string Label (MenuItemBase item) { return item.GetToolbarText (true); }

		private void RefreshFileButton ()
		{
			MenuItemBase item = menu.FindMenuItem ("mnuFile", true);
			// The dropdown is fed straight from the File submenu's GLib menu model; without that
			// model the button stays hidden.
			GLib.Menu model = (item?.SubItems as GtkMenuItemCollection)?.Model;
			fileButton.Visible = item != null && IsShown (item) && model != null;
			if (!fileButton.Visible) {
				return;
			}
			fileButton.Label = Label (item);
			fileButton.MenuModel = model;
		}

		private void RefreshTabButtons ()
		{
			Widget current;
			// Every refresh removes all tab buttons and creates them again; key is copied per tab
			// so each click handler keeps its own tab.
			while ((current = tabsBox.FirstChild) != null) {
				tabsBox.Remove (current);
			}
			tabButtons.Clear ();
			foreach (Tab tab in tabs) {
				string key = tab.Key;
				Button button = new Button { Label = tab.Title };
				button.AddCssClass ("axis-ribbon-tab");
				if (tab.Contextual) {
					button.AddCssClass ("axis-ribbon-context");
				}
				button.Clicked += delegate { OnTabClicked (key, button); };
				tabsBox.Append (button);
				tabButtons [key] = button;
			}
			UpdateTabButtons ();
		}

		private void UpdateTabButtons ()
		{
			foreach (KeyValuePair<string, Button> pair in tabButtons) {
				// Collapsed, a tab is highlighted only while its own panel is open.
				bool on = pair.Key == selected && (expanded || popoverTab == pair.Key);
				if (on) {
					pair.Value.AddCssClass ("axis-ribbon-tab-on");
				} else {
					pair.Value.RemoveCssClass ("axis-ribbon-tab-on");
				}
			}
		}

		/// <summary>
		/// Collapsing keeps the strip and hides the buttons.
		/// </summary>
		private void UpdateCollapseButton ()
		{
			collapseButton.Child = TablerIcons.Image (
				expanded ? "chevron-up" : "chevron-down", AppStyle.Hex (AppStyle.Palette.ChromeInk), SmallIconSize);
			collapseButton.TooltipText = expanded
				? Translator.GetString ("Collapse the ribbon")
				: Translator.GetString ("Pin the ribbon");
		}

		private void OnTabClicked (string key, Button button)
		{
			// Expanded, a click just switches the body to that tab.
			if (expanded) {
				selected = key;
				UpdateTabButtons ();
				FillBody ();
				return;
			}
			// A second click on the tab whose panel is open only closes it, so the tab button
			// toggles its panel.
			bool alreadyOpen = popover != null && popoverTab == key;
			popover?.Popdown ();
			if (alreadyOpen) {
				return;
			}
			selected = key;
			Tab tab = tabs.FirstOrDefault (t => t.Key == key);
			if (tab == null) {
				return;
			}
			Popover pop = new Popover { HasArrow = false, Position = PositionType.Bottom };
			pop.AddCssClass ("axis-ribbon-popover");
			// Only the panel's command buttons are tracked from here, since the panel's body
			// replaces them.
			commandButtons.Clear ();
			// Any button in the panel closes it after its click.
			pop.Child = BuildBody (tab, () => pop.Popdown ());
			pop.Parent = button;
			pop.Closed += delegate {
				// Only the current panel clears the shared state, so a previous panel that closes
				// late does not wipe a panel opened after it.
				if (ReferenceEquals (popover, pop)) {
					popover = null;
					popoverTab = null;
					UpdateTabButtons ();
				}
				// Unparenting is deferred to an idle pass so the popover is not detached while its
				// own Closed signal is running.
				GLib.Idle.Add (() => {
					pop.Unparent ();
					return false;
				});
			};
			popover = pop;
			popoverTab = key;
			UpdateTabButtons ();
			pop.Popup ();
		}

		private void FillBody ()
		{
			commandButtons.Clear ();
			Tab tab = tabs.FirstOrDefault (t => t.Key == selected);
			// The old body is replaced as a whole; with no matching tab the body is left empty.
			bodyScroll.Child = tab == null ? null : BuildBody (tab, null);
		}

		private Widget BuildBody (Tab tab, Action afterClick)
		{
			Box groups = new Box (Orientation.Horizontal, 0);
			groups.AddCssClass ("axis-ribbon-groups");
			foreach (Group group in tab.Groups) {
				Box column = new Box (Orientation.Vertical, 0);
				column.AddCssClass ("axis-ribbon-group");
				Box rows = new Box (Orientation.Horizontal, 2) { Vexpand = true, Valign = Align.Start };
				/* Large buttons stand a column of their own; the rest fill columns of
				 * three, so a group always reads as the same neat grid. */
				Box current = null;
				int small = 0;
				// Large entries come first whatever their menu order. S1, L1, S2, S3, S4 gives a
				// column for L1, a column with S1, S2, S3 and a column with S4.
				foreach (Entry entry in group.Entries.Where (e => e.Large).Concat (group.Entries.Where (e => !e.Large))) {
					if (entry.Large) {
						rows.Append (CreateButton (entry, true, afterClick));
						current = null;
						continue;
					}
					// A new column starts after every third small button, or after a large one.
					if (current == null || small == SmallButtonsPerColumn) {
						current = new Box (Orientation.Vertical, 0);
						rows.Append (current);
						small = 0;
					}
					current.Append (CreateButton (entry, false, afterClick));
					small++;
				}
				column.Append (rows);
				Label caption = new Label (group.Caption ?? string.Empty) { Halign = Align.Center };
				caption.AddCssClass ("axis-ribbon-caption");
				column.Append (caption);
				groups.Append (column);
			}
			return groups;
		}

		/// <summary>
		/// Commands drive a document page rather than a menu item, so they need a
		/// button of their own kind. A checked command is a toggle button; one with
		/// subitems opens them from a dropdown.
		/// </summary>
		private Widget CreateButton (Entry entry, bool large, Action afterClick)
		{
			if (entry.Command != null) {
				return CreateCommandButton (entry, large, afterClick);
			}
			MenuItemBase item = entry.Item;
			Widget content = CreateContent (entry, large);
			string tooltip = Label (item);
			Widget button;
			// A dropdown takes its popup from the submenu's GLib model and gets neither the
			// right-click menu nor the closing action.
			if (entry.Dropdown) {
				button = new MenuButton {
					MenuModel = (item.SubItems as GtkMenuItemCollection)?.Model,
					Child = content,
					TooltipText = tooltip
				};
			} else {
				Button plain = item.IsCheckItem ? new ToggleButton () : new Button ();
				plain.Child = content;
				// Binding to the menu item's GTK action makes the click run that action, and the
				// action's enabled state governs the button.
				plain.ActionName = (item as GtkMenuItem)?.DetailedAction;
				string shortcut = CommandPalette.GetShortcutLabel (item);
				// A shortcut label is appended to the tooltip after two spaces.
				plain.TooltipText = string.IsNullOrEmpty (shortcut) ? tooltip : tooltip + "  " + shortcut;
				if (afterClick != null) {
					plain.Clicked += delegate { afterClick (); };
				}
				/* A right click offers to pin the item to the quick access bar. */
				GestureClick alt = new GestureClick { Button = 3 };
				alt.Pressed += delegate { ShowQuickAccessMenu (plain, item); };
				plain.AddController (alt);
				button = plain;
			}
			button.AddCssClass (large ? "axis-ribbon-large" : "axis-ribbon-small");
			return button;
		}

		private Widget CreateContent (Entry entry, bool large)
		{
			AxisWebPalette palette = AppStyle.Palette;
			// Large buttons use the link colour and the large icon size; small ones use the muted
			// ink colour and the small icon size.
			string color = AppStyle.Hex (large ? palette.Link : palette.InkMuted);
			int size = large ? LargeIconSize : SmallIconSize;
			Widget icon = entry.Command != null
				? TablerIcons.Image (entry.Command.Icon ?? "point", color, size)
				: CreateIcon (entry.Item, entry.Dropdown, color, size);
			string text = entry.Command != null ? entry.Command.Caption () : Label (entry.Item);
			if (large) {
				Box column = new Box (Orientation.Vertical, 2);
				column.Append (icon);
				// Large captions wrap to at most two centered lines of about ten characters, then
				// end in an ellipsis.
				Label caption = new Label (text) {
					Wrap = true,
					Justify = Justification.Center,
					MaxWidthChars = 10,
					Lines = 2,
					Ellipsize = Pango.EllipsizeMode.End
				};
				column.Append (caption);
				if (entry.Dropdown) {
					column.Append (TablerIcons.Image ("chevron-down", color, 10));
				}
				return column;
			}
			Box row = new Box (Orientation.Horizontal, 6);
			row.Append (icon);
			row.Append (new Label (text) {
				Xalign = 0,
				MaxWidthChars = LargeIconSize,
				Ellipsize = Pango.EllipsizeMode.End
			});
			if (entry.Dropdown) {
				row.Append (TablerIcons.Image ("chevron-down", color, 12));
			}
			return row;
		}

		private Widget CreateCommandButton (Entry entry, bool large, Action afterClick)
		{
			RibbonCommand command = entry.Command;
			Widget content = CreateContent (entry, large);
			string tooltip = command.Caption ();
			Widget button;
			if (entry.Dropdown) {
				// A command with subitems gets its own popover of small buttons; each runs its
				// subcommand on the active page and is tracked in commandButtons so its enabled
				// state follows the page.
				Box menuRows = new Box (Orientation.Vertical, 0);
				menuRows.AddCssClass ("axis-ribbon-groups");
				MenuButton menu = new MenuButton {
					Child = content,
					TooltipText = tooltip,
					Name = command.Name
				};
				Popover pop = new Popover { Child = menuRows, HasArrow = false };
				foreach (RibbonCommand item in command.Items) {
					Widget sub = CreateContent (new Entry { Command = item }, false);
					Button subButton = new Button {
						Child = sub,
						TooltipText = item.Caption (),
						Name = item.Name
					};
					subButton.AddCssClass ("axis-ribbon-small");
					RibbonCommand captured = item;
					subButton.Clicked += delegate {
						// The subcommand popover closes first, then the outer panel when one is
						// open, and only then the command runs.
						pop.Popdown ();
						afterClick?.Invoke ();
						if (page != null) {
							captured.Run?.Invoke (page);
						}
					};
					menuRows.Append (subButton);
					commandButtons.Add (new KeyValuePair<RibbonCommand, Button> (item, subButton));
				}
				menu.Popover = pop;
				button = menu;
			} else {
				// A command with a Checked value is drawn as a toggle so its state can be shown.
				Button ordinary = command.Checked != null ? new ToggleButton () : new Button ();
				ordinary.Child = content;
				ordinary.Name = command.Name;
				ordinary.TooltipText = string.IsNullOrEmpty (command.Shortcut) ? tooltip : tooltip + "  " + command.Shortcut;
				ordinary.Clicked += delegate {
					// Clicks raised during UpdateCommandButton are ignored, so updating a toggle
					// does not run its command.
					if (updatingCommands) {
						return;
					}
					afterClick?.Invoke ();
					if (page != null) {
						command.Run?.Invoke (page);
					}
					// After a run, every tracked button is updated, since one command can change
					// whether others are enabled or checked.
					UpdateCommandButtons ();
				};
				commandButtons.Add (new KeyValuePair<RibbonCommand, Button> (command, ordinary));
				button = ordinary;
			}
			button.AddCssClass (large ? "axis-ribbon-large" : "axis-ribbon-small");
			// The new button's enabled and checked state is set from the current page as soon as
			// it is created.
			UpdateCommandButton (command, button as Button);
			return button;
		}

		private void UpdateCommandButtons ()
		{
			foreach (KeyValuePair<RibbonCommand, Button> pair in commandButtons) {
				UpdateCommandButton (pair.Key, pair.Value);
			}
		}

		private void UpdateCommandButton (RibbonCommand command, Button button)
		{
			if (button == null) {
				return;
			}
			// The try/finally resets the flag even when IsEnabled or IsChecked throws, so later
			// clicks are not ignored for good.
			updatingCommands = true;
			try {
				button.Sensitive = command.IsEnabled (page);
				if (button is ToggleButton toggle) {
					toggle.Active = command.IsChecked (page);
				}
			} finally {
				updatingCommands = false;
			}
		}

		/// <summary>The same icon the palette, the favourites bar and the quick access bar show.</summary>
		public static Widget CreateIcon (MenuItemBase item, int size)
		{
			// The public form uses the link colour and treats any item with subitems as a
			// dropdown.
			return CreateIcon (item, item.SubItems.Count > 0, AppStyle.Hex (AppStyle.Palette.Link), size);
		}

		private static Widget CreateIcon (MenuItemBase item, bool dropdown, string color, int size)
		{
			// A layout hint's icon comes first; without one, a submenu shows "list", an item
			// anywhere under the Reports menu shows "report-analytics" and any other item shows
			// "point".
			string name = RibbonLayout.GetHint (item.Name)?.Icon;
			if (name == null) {
				name = dropdown ? "list" : IsReport (item) ? "report-analytics" : "point";
			}
			return TablerIcons.Image (name, color, size);
		}

		private static bool IsReport (MenuItemBase item)
		{
			// The same two-step Parent walk as IsAvailable; a match at any level counts.
			for (MenuItemBase menu = item.Parent?.Parent; menu != null; menu = menu.Parent?.Parent) {
				if (menu.Name == "mnuReports") {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// A right click on a button offers to pin it to the quick access bar.
		/// </summary>
		private static void ShowQuickAccessMenu (Button button, MenuItemBase item)
		{
			// Pinning is offered only when a data access provider exists and the logged user is
			// saved.
			if (BusinessDomain.DataAccessProvider == null || BusinessDomain.LoggedUser?.IsSaved != true) {
				return;
			}
			// The label follows the current pin state, and TogglePin flips that state.
			bool pinned = FavoritesBar.IsPinned (item);
			Button entry = new Button {
				Label = pinned ? Translator.GetString ("Remove from the quick access bar") : Translator.GetString ("Add to the quick access bar"),
				HasFrame = false
			};
			Popover menuPopover = new Popover { Child = entry, HasArrow = false };
			entry.Clicked += delegate {
				menuPopover.Popdown ();
				FavoritesBar.TogglePin (item);
			};
			menuPopover.Parent = button;
			// As with the tab panel, the popover is unparented on an idle pass after it closes.
			menuPopover.Closed += delegate {
				GLib.Idle.Add (() => {
					menuPopover.Unparent ();
					return false;
				});
			};
			menuPopover.Popup ();
		}

		/// <summary>
		/// One entry of a tab: a menu item, or a command the active document page
		/// performs.
		/// </summary>
		private class Entry {
			/// <summary>
			/// Each Entry built here sets either Item or Command, not both; CreateButton tests
			/// Command first.
			/// </summary>
			public MenuItemBase Item;
			public RibbonCommand Command;
			///<summary>Large entries are laid out as large buttons</summary>
			public bool Large;
			///<summary>Entries with subitems open them from a dropdown</summary>
			public bool Dropdown;
		}

		/// <summary>
		/// A captioned group of entries as it is placed on a tab.
		/// </summary>
		private class Group {
			/// <summary>
			/// May be null, in which case BuildBody shows an empty caption.
			/// </summary>
			public string Caption;
			public readonly List<Entry> Entries = new List<Entry> ();
		}

		/// <summary>
		/// Key is the home key, a top-level or promoted menu name, or the contextual prefix plus an
		/// index; Contextual adds a separate CSS class to the tab button.
		/// </summary>
		private class Tab {
			public string Key;
			public string Title;
			public bool Contextual;
			public readonly List<Group> Groups = new List<Group> ();
		}
	}
}
