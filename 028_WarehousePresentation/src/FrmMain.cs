using System;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Component.WorkBook;
using Warehouse.Data;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.OS;
using Warehouse.Presentation.Widgets;

namespace Warehouse.Presentation
{
	/// <summary>
	/// The main window: the main menu, which the add-ins at /Warehouse/Presentation/Menu extend,
	/// the work book holding the open pages and the status bar.
	/// </summary>
	public partial class FrmMain
	{
		readonly Window frmMain;

		/// <summary>The main window's accelerators, which the pages' buttons take their shortcuts from.</summary>
		public static AccelGroup AccelGroup { get; } = new AccelGroup ();
		readonly MenuBar mnbMain = new MenuBar ();
		readonly MenuItemCollectionBase mainMenu;
		readonly WorkBook workBook = new WorkBook ();
		readonly List<IStatusWidget> statusWidgets = new List<IStatusWidget> ();

		/// <summary>Raised after the menus were shown or hidden by the logged user's restrictions.</summary>
		public event EventHandler RestrictionsReloaded;
		/// <summary>For the add-ins that show the menus' commands or texts elsewhere (025's search overview); StringsInitialized follows RefreshTranslations.</summary>
		public event EventHandler MenuShortcutsRefreshed;
		public event EventHandler StringsInitialized;
		public event EventHandler ShowHiddenSetupCardsRequested;

		public Window Window
		{
			get { return frmMain; }
		}

		public MenuItemCollectionBase MainMenu
		{
			get { return mainMenu; }
		}

		/// <summary>The buttons of the main toolbar (see <see cref="ToolItemCollection"/>).</summary>
		public ToolItemCollection MainToolbar { get; } = new ToolItemCollection ();

		public WorkBook WorkBook
		{
			get { return workBook; }
		}

		/// <summary>Closes every page of the work book (PresentationDomain.ForceCloseAllPages); true once none is left.</summary>
		public bool CloseAllPages (bool force)
		{
			PresentationDomain.ForceCloseAllPages (force);
			return workBook.PagesCount == 0;
		}

		/// <summary>
		/// Closes every page once the user agrees, told <paramref name="reason"/> (no question with no
		/// page open); false when the user refuses or a page stays.
		/// </summary>
		public bool CloseAllPages (string reason)
		{
			if (workBook.PagesCount > 0 && Message.ShowDialog (Translator.GetString ("Close all pages"), null, reason, "Icons.Question32.png", MessageButtons.OKCancel) != ResponseType.Ok)
				return false;
			return CloseAllPages (false);
		}

		public FrmMain ()
		{
			frmMain = new Window (DataHelper.ProductFullName) { Name = "frmMain" };
			frmMain.AddAccelGroup (AccelGroup);
			frmMain.SetDefaultSize (1000, 700);
			frmMain.Icon = FormHelper.LoadImage ("Icons.AppMain32.png").Pixbuf;
			frmMain.DeleteEvent += (o, args) => Application.Quit ();
			frmMain.KeyPressEvent += frmMain_KeyPressEvent;

			mainMenu = new MenuItemCollectionBase (mnbMain);
			OSIntegration os = PresentationDomain.OSIntegration;
			MenuItemBase exit = os.CreateMenuItem ("mnuFileExit", () => Translator.GetString ("E_xit")).SetImage ("Exit.png");
			exit.Activated += (sender, e) => Application.Quit ();
			mainMenu.Add (os.CreateMenuItem ("mnuFile", () => Translator.GetString ("_File"), exit));
			// The lists open from the Edit menu items their buttons' restrictions are named after
			// (mnuEditGoodsbtnNew ...).
			mainMenu.Add (os.CreateMenuItem ("mnuEdit", () => Translator.GetString ("_Edit"),
				ListMenuItem ("mnuEditGoods", () => Translator.GetString ("_Items"), () => new ChooseEditGoods ()),
				ListMenuItem ("mnuEditPartners", () => Translator.GetString ("_Partners"), () => new ChooseEditPartner (false, string.Empty)),
				ListMenuItem ("mnuEditObjects", () => Translator.GetString ("_Locations"), () => new ChooseEditPOS (false, string.Empty)),
				ListMenuItem ("mnuEditUsers", () => Translator.GetString ("_Users"), () => new ChooseEditUser (false, string.Empty)),
				ListMenuItem ("mnuEditIncomeExpenseTypes", () => Translator.GetString ("Income and expense _types"), () => new ChooseEditCashbookType ()),
				ListMenuItem ("mnuEditProekt", () => Translator.GetString ("P_rojects"), () => new ChooseEditProekt ()),
				ListMenuItem ("mnuEditKassa", () => Translator.GetString ("_Cash registers"), () => new ChooseEditKassa ()),
				ListMenuItem ("mnuEditPOSterm", () => Translator.GetString ("POS _terminals"), () => new ChooseEditPOSterm ()),
				ListMenuItem ("mnuEditOperPOS", () => Translator.GetString ("POS _operators"), () => new ChooseEditOperPOS ()),
				ListMenuItem ("mnuEditInfKart", () => Translator.GetString ("C_ards"), () => new ChooseEditInfKart ()),
				ListMenuItem ("mnuEditDevices", () => Translator.GetString ("Devices"), () => new ChooseEditDevice ())));
			// The operations open their pages; each item has a restriction node of its name under the
			// menu's node (registered once for the program).
			RestrictionNode operations = BusinessDomain.RestrictionTree.FindNode ("mnuOperations");
			if (operations == null)
				BusinessDomain.RestrictionTree.Nodes.Add (operations = new RestrictionNode ("mnuOperations", () => Translator.GetString ("Operations")));
			mainMenu.Add (os.CreateMenuItem ("mnuOperations", () => Translator.GetString ("_Operations"),
				PageMenuItem (operations, "mnuOperSales", () => Translator.GetString ("_Sale"), () => new WbpSale ()),
				PageMenuItem (operations, "mnuOperDeliveries", () => Translator.GetString ("_Purchase"), () => new WbpPurchase ()),
				PageMenuItem (operations, "mnuOperProduction", () => Translator.GetString ("P_roduction"), () => new WbpProduction ()),
				PageMenuItem (operations, "mnuOperTransfer", () => Translator.GetString ("_Transfer"), () => new WbpTransfer ()),
				PageMenuItem (operations, "mnuEditAdminRevision", () => Translator.GetString ("Stock-_taking"), () => new WbpStockTaking ())));
			mainMenu.Add (os.CreateMenuItem ("mnuReports", () => Translator.GetString ("_Reports"), os.CreateSeparator ("mnuRepLast")));
			MenuItemBase setup = os.CreateMenuItem ("mnuToolsSetup", () => Translator.GetString ("_Settings..."));
			setup.Activated += (sender, e) => PresentationDomain.ShowSettings ();
			mainMenu.Add (os.CreateMenuItem ("mnuTools", () => Translator.GetString ("_Tools"), setup));
			mainMenu.Add (os.CreateMenuItem ("mnuHelp", () => Translator.GetString ("_Help")));

			VBox vbox = new VBox ();
			vbox.PackStart (mnbMain, false, true, 0);
			vbox.PackStart (workBook, true, true, 0);
			// The status bar: the add-ins' widgets at /Warehouse/Presentation/StatusWidget by their order.
			HBox statusBar = new HBox (false, 4);
			foreach (IStatusWidget status in PresentationDomain.GetAddins<IStatusWidget> ("/Warehouse/Presentation/StatusWidget").OrderBy (w => w.Order))
				PresentationDomain.RunAddin (() => {
					statusBar.PackStart (status.Widget, false, false, 0);
					status.Refresh (true);
					statusWidgets.Add (status);
				});
			vbox.PackEnd (statusBar, false, true, 0);
			frmMain.Add (vbox);
			vbox.ShowAll ();
		}

		static MenuItemBase ListMenuItem (string name, Func<string> text, Func<DialogBase> list)
		{
			MenuItemBase item = PresentationDomain.OSIntegration.CreateMenuItem (name, text);
			item.Activated += (sender, e) => {
				using (DialogBase dialog = list ())
					dialog.Run ();
			};
			return item;
		}

		MenuItemBase PageMenuItem (RestrictionNode menu, string name, Func<string> text, Func<WbpBase> page)
		{
			if (menu.FindNode (name) == null)
				menu.Children.Add (new RestrictionNode (name, () => text ().Replace ("_", string.Empty)));
			MenuItemBase item = PresentationDomain.OSIntegration.CreateMenuItem (name, text);
			item.Activated += (sender, e) => AddNewPage (page ());
			return item;
		}

		public void Show ()
		{
			// Items whose parents gained sub-items only after the menu was made get their menus now.
			foreach (MenuItemBase item in mainMenu)
				item.SubItems.Attach ();
			mainMenu.RefreshText ();
			RefreshRestrictions ();
			frmMain.Show ();

			// The page a setup purpose chose to start with (StartupPageClass) opens when it can be made.
			string startup = BusinessDomain.AppConfiguration.StartupPageClass;
			Type page = string.IsNullOrEmpty (startup) ? null : typeof (WbpBase).Assembly.GetType (startup);
			// A page that fails while it is made is logged, and the main window goes on without it.
			if (page != null && typeof (WbpBase).IsAssignableFrom (page) && !page.IsAbstract && page.GetConstructor (Type.EmptyTypes) != null)
				try {
					AddNewPage ((WbpBase) Activator.CreateInstance (page));
				} catch (System.Reflection.TargetInvocationException ex) {
					ErrorHandling.LogException (ex.InnerException);
				}
		}

		/// <summary>
		/// Opens <paramref name="page"/> in the work book; a page that refuses to open (it throws
		/// WorkPageAddException) tells the user why; whether it was opened.
		/// </summary>
		public bool AddNewPage (WbpBase page, bool select = true)
		{
			try {
				workBook.AddPage (page, select);
				return true;
			} catch (WorkPageAddException ex) {
				MessageError.ShowDialog (ex.Message, ErrorSeverity.Warning);
				return false;
			}
		}

		/// <summary>Tells the listeners (<see cref="MenuShortcutsRefreshed"/>) that menu items were added or replaced.</summary>
		public void RefreshMenuShortcuts ()
		{
			MenuShortcutsRefreshed?.Invoke (this, EventArgs.Empty);
		}

		/// <summary>Has the status bar's widgets show the state of the database the program is on now.</summary>
		public void RefreshStatusBar ()
		{
			foreach (IStatusWidget status in statusWidgets)
				PresentationDomain.RunAddin (() => status.Refresh (false));
		}

		/// <summary>Shows only the menu items the logged user may use.</summary>
		public void RefreshRestrictions ()
		{
			RefreshRestrictions (mainMenu);
			RestrictionsReloaded?.Invoke (this, EventArgs.Empty);
		}

		static void RefreshRestrictions (MenuItemCollectionBase items)
		{
			foreach (MenuItemBase item in items) {
				if (!item.IsSeparator)
					item.Visible = BusinessDomain.RestrictionTree.HasAccess (item.Name);
				RefreshRestrictions (item.SubItems);
			}
		}

		/// <summary>
		/// Hands the key presses that nothing in the window handled to the current page, unless the
		/// focus is inside that page, which gets them itself.
		/// </summary>
		void frmMain_KeyPressEvent (object o, KeyPressEventArgs args)
		{
			if (workBook.CurrentPage is WbpBase page && !(frmMain.Focus?.IsAncestor (page) ?? false))
				page.OnOuterKeyPressed (o, args);
		}

		/// <summary>
		/// Reloads the translation catalogs and shows the menus in the texts they now give.
		/// </summary>
		public void RefreshTranslations ()
		{
			Translator.ReloadCatalogs ();
			mainMenu.RefreshText ();
			StringsInitialized?.Invoke (this, EventArgs.Empty);
		}
	}
}
