using System.Collections.Generic;
using Warehouse.Business;

namespace Warehouse.Presentation {

  // Per-command presentation hints, applied when a command is rendered on the
  // ribbon: an icon name and the size — large, or small inline.
  public class RibbonHint {
    public string Icon { get; set; }
    public bool Large { get; set; }
    public bool Inline { get; set; }
  }

  // The ribbon's layout: icons and sizes of the menu commands, group captions,
  // merged and promoted menus and the Home tab's groups.
  public static class RibbonLayout {

    // Commands featured on the Home tab.
    public static readonly string[] HomeFeatured = new string[] { "mnuEditLabelDesigner" };
    /// <summary>
    /// Key for the Home tab; the groups it shows come from HomeGroups.
    /// </summary>
    public const string HomeTab = "ribbonHome";

    public const string FileMenu = "mnuFile";

    /// <summary>
    /// Menu items whose names start with this are the window list entries.
    /// </summary>
    public const string WindowListPrefix = "mnuWindowList";

    // Separates the Point of sale group of mnuOperTradeObject from the per-type
    // shortcut items injected after it.
    public const string PointsOfSaleSeparator = "mnuTradeObjectSeparator";

    // Presentation hints keyed by menu item name.
    private static readonly Dictionary<string, RibbonHint> hints = new Dictionary<string, RibbonHint>();
    /// <summary>
    /// Key is the menu folded in, value the menu whose tab receives it, so mnuWindow commands land
    /// on the View tab and mnuHelp commands on the Tools tab.
    /// </summary>
    public static readonly Dictionary<string, string> MergedMenus = new Dictionary<string, string> {
      { "mnuWindow", "mnuView" },     // one View tab
      { "mnuHelp", "mnuTools" },      // one Tools tab
    };

    // Menus promoted to tabs of their own.
    public static readonly HashSet<string> PromotedMenus = new HashSet<string> {
      "mnuEditAdministrate",
    };

    // The ribbon group caption, looked up from the group's first command.
    private static readonly Dictionary<string, System.Func<string>> groupCaptions =
        new Dictionary<string, System.Func<string>> {
      { "mnuOperSales", () => Translator.GetString("Movements") },
      { "mnuOperTradeObject", () => Translator.GetString("Points of sale") },
      { "mnuEditPartners", () => Translator.GetString("Catalogs") },
      { "mnuEditDevices", () => Translator.GetString("Devices") },
      { "mnuEditRegObjects", () => Translator.GetString("Company") },
      { "mnuEditAdminTools", () => Translator.GetString("Control") },
      { "mnuViewCommandPalette", () => Translator.GetString("Search") },
      { "mnuViewToolbar", () => Translator.GetString("Show") },
      { "mnuRepSale", () => Translator.GetString("Operations") },
      { "mnuRepGoods", () => Translator.GetString("Analysis") },
      { "mnuToolsSetup", () => Translator.GetString("Configuration") },
    };

    /// <summary>
    /// Each Set call keys on the menu item name, and a name listed twice keeps only its last icon
    /// and size.
    /// </summary>
    static RibbonLayout() {
      // File: account and data modules on the left, file operations right.
      Set("mnuEditAdminUserChange", "logout"); Set("mnuFileOpenBase", "database");
      Set("mnuFileModules", "puzzle"); Set("mnuFileLoadSettings", "file-import");
      Set("mnuFileSaveSettings", "file-export"); Set("mnuFileExit", "power");
      // Operations: movements of goods and money. Primary commands are large;
      // secondary movements stay compact.
      Set("mnuOperSales", "shopping-cart", true); Set("mnuOperDeliveries", "truck", true);
      Set("mnuOperProduction", "building-factory-2");
      Set("mnuOperProductionComplexRecipes", "notes");
      Set("mnuOperTransfer", "transfer"); Set("mnuOperWaste", "trash");
      Set("mnuOperApprovals", "circle-check");
      // The fourth argument sets Inline; here the invoice command takes the small inline size
      // instead of large.
      Set("mnuOperInvoice", "file-invoice", false, true);
      Set("mnuOperInvoicePublish", "file-invoice"); Set("mnuOperInvoiceReceive", "file-download");
      Set("mnuOperInvoicePublishCancel", "file-x"); Set("mnuOperInvoiceReceiveCancel", "file-x");
      // Points of sale, cash logs and the rest of the operations menu.
      Set("mnuOperTradeObject", "cash-register", true);
      Set("resSTRetail", "building-store", true);
      Set("resSTRestaurant", "tools-kitchen-2", true); Set("resSTKiosk", "device-tablet", true); Set("mnuGym", "barbell", true);
      Set("mnuHotel", "bed", true); Set("mnuOrderAssistantList", "chef-hat", true); Set("mnuOperCashBook", "book-2");
      Set("mnuOperConsignation", "package-export");
      Set("mnuEditDocsConsignation", "package-export");
      Set("mnuEditPrintAgainConsignation", "package-export");
      Set("mnuRepConsignation", "package-export");
      Set("mnuOperManagement", "briefcase");
      Set("mnuEditDocsManagement", "briefcase");
      Set("mnuReprintAgainManagement", "briefcase");
      Set("mnuRepManagement", "briefcase");
      Set("mnuOperRefund", "receipt-refund"); Set("mnuOperPurchaseRefund", "truck-return");
      Set("mnuOperWriteOff", "file-minus"); Set("mnuOperManagementOffer", "file-text");
      Set("mnuOperManagementOrders", "shopping-bag"); Set("mnuOperManagementRequest", "truck-delivery");
      Set("mnuOperTransferOrder", "transfer"); Set("mnuOperDocTransform", "transform");
      Set("mnuEditAdminRevision", "clipboard-check"); Set("mnuOperProductionComplexProducing", "building-factory-2");
      Set("mnuGlobalProduction", "building-factory-2"); Set("mnuToRawMaterial", "recycle");
      Set("mnuAutoTransfer", "transfer"); Set("mnuDeleteHistory", "eraser");
      Set("mnuCloseOperations", "lock"); Set("mnuEditAdminRebuildStore", "refresh");
      Set("mnuRepareCost", "calculator"); Set("mnuBuildCostRecipe", "calculator");
      Set("mnuDeleteReplaceItem", "replace"); Set("mnuPrintServer", "printer");
      Set("mnuRepCashBook", "book-2");
      // Catalogs: nomenclatures and the parties.
      Set("mnuEditPartners", "users", true); Set("mnuEditGoods", "package", true); Set("mnuEditUsers", "user");
      Set("mnuEditObjects", "map-pin"); Set("mnuEditCurrencies", "currency-dollar");
      Set("mnuEditIncomeExpenseTypes", "arrows-exchange"); Set("mnuEditVATGroups", "percentage");
      Set("mnuEditLabelDesigner", "tag", true);
      // Devices: the peripherals, with customer screen and payment terminal beside them.
      Set("mnuEditDevices", "device-desktop", true);
      Set("mnuEditCustomerScreen", "screen-share");
      // Inline like the invoice command, so payments sit as a small item beside the device
      // commands.
      Set("mnuEditPayments", "credit-card", false, true);
      Set("mnuEditPaysPayments", "credit-card");
      Set("mnuEditPaymentTypes", "wallet");
      Set("mnuEditDocuments", "files", true); Set("mnuEditPrintAgain", "printer", true);
      // Company setup and administration tools.
      Set("mnuChooseShift", "clock-play");
      Set("mnuEditRegObjects", "building", true); Set("mnuEditAdminTools", "tags");
      Set("mnuEditAdminPriceChange", "tag");

      // A blank line above separates the large administration commands from the company and tools
      // entries.
      Set("mnuEditAdminPriceRules", "discount", true);
      Set("mnuEditAdminPermissions", "shield-lock", true);
      Set("mnuEditAdminRegisterCash", "cash");
      Set("mnuEditAdminFReports", "file-dollar");
      Set("mnuEditAdminPrintDuplicateOfLastReceipt", "copy");
      Set("mnuEditAdminDocumentNumbersPerLocation", "list-numbers");
      Set("mnuGateway", "world-www");
      Set("mnuExportImport", "file-spreadsheet");
      Set("mnuBackupRestore", "database");
      // View: window switching and display toggles; the command palette leads.
      Set("mnuViewCommandPalette", "search", true);
      Set("mnuViewToolbar", "layout-navbar"); Set("mnuViewShowTabs", "browser"); Set("mnuViewStatusbar", "layout-bottombar");
      Set("mnuViewFullScreen", "maximize"); Set("mnuViewHideTitleBar", "app-window");
      Set("mnuViewClassicMenu", "menu-2");
      Set("mnuWinowClose", "x"); Set("mnuWinowCloseAll", "layout-off");
      // Reports.
      Set("mnuRepSale", "chart-bar", true); Set("mnuRepDelivery", "chart-line", true);
      Set("mnuReportsProduction", "building-factory-2"); Set("mnuRepTransfer", "transfer");
      Set("mnuRepWaste", "trash"); Set("mnuRepRevision", "clipboard-list");
      Set("mnuReportsAllOperations", "list-details"); Set("mnuReportsAllDrafts", "file-pencil");
      Set("mnuRepLast", "history", true); Set("mnuRepDashboard", "layout-dashboard", true); Set("mnuRepCustom", "report-analytics", true); Set("mnuRepNomenclatures", "list", true);
      Set("mnuRepGoods", "box", true);
      Set("mnuRepPartners", "users", true); Set("mnuReportsObjectsSep1", "map-pin", true);
      Set("mnuRepPayments", "coin", true); Set("mnuRepDocuments", "files", true);
      Set("mnuRepAdministration", "shield", true);
      Set("mnuRepGoodsQtty", "box"); Set("mnuRepGoodsLessMinQtty", "alert-triangle");
      Set("mnuRepGoodsSale", "chart-bar");
      Set("mnuRepPartnersDebt", "coin"); Set("mnuRepTips", "coin");
      // Tools: configuration first, then shortcuts, activity and the help menu's
      // documentation and translations.
      Set("mnuToolsSetup", "settings", true);
      Set("mnuToolsKeyShortcuts", "keyboard");
      Set("mnuToolsQuickItems", "bolt");
      Set("mnuToolsCalendar", "calendar");
      Set("mnuHelpDocumentation", "book");
      Set("mnuHelpTranslations", "language");
      Set("mnuHelpAbout", "info-circle");
      Set("mnuFeedback", "message"); Set("mnuLicense", "shield-lock");
    }

    private static void Set(string name, string icon, bool large = false, bool inline = false) {
      // Later calls overwrite earlier ones for the same name, so a plugin calling SetHint after
      // the static constructor replaces the built-in icon and size, and resets Inline to false.
      hints[name] = new RibbonHint { Icon = icon, Large = large, Inline = inline };
    }

    // Lets a plugged-in menu item register its own ribbon icon.
    public static void SetHint(string menuName, string icon, bool large = false) {
      // Plugged-in items cannot request the inline size; Inline is always false here.
      Set(menuName, icon, large);
    }

    public static RibbonHint GetHint(string menuName) {
      // A null name, or a name never passed to Set, yields null rather than throwing, so callers
      // must handle a command with no hint.
      return menuName != null && hints.TryGetValue(menuName, out RibbonHint hint) ? hint : null;
    }

    public static string GetGroupCaption(string firstItemName) {
      // Captions are resolved on every call, not cached, so a language change shows up the next
      // time the ribbon asks; names without an entry give null.
      return firstItemName != null && groupCaptions.TryGetValue(firstItemName, out System.Func<string> f) ? f() : null;
    }

    // The Home tab's group rows: Movements, Catalogs and Reports.
    public static IEnumerable<RibbonContextGroup> HomeGroups() {
      // Each group is built anew on every enumeration because this is an iterator, so callers
      // enumerating twice get fresh objects.
      yield return new RibbonContextGroup(() => Translator.GetString("Movements"),
        "mnuOperSales", "mnuOperDeliveries", "mnuOperTransfer", "mnuOperWaste");
      yield return new RibbonContextGroup(() => Translator.GetString("Catalogs"),
        "mnuEditGoods", "mnuEditPartners", "mnuEditUsers");
      yield return new RibbonContextGroup(() => Translator.GetString("Reports"),
        "mnuRepSale", "mnuRepGoodsQtty", "mnuRepGoodsLessMinQtty", "mnuRepPartnersDebt");
    }
  }

  // A command list rendered as its own ribbon group, either by menu item names
  // or by self-contained commands.
  public class RibbonContextGroup {

    // Caption resolver, re-read with the active language.
    public System.Func<string> Caption { get; }

    // Commands by menu name, rendered in the given order.
    public IList<string> MenuNames { get; }

    // Commands rendered directly, with no menu item behind them.
    public IList<RibbonCommand> Commands { get; }

    // An explicit tab name.
    public System.Func<string> Tab { get; set; }

    /// <summary>
    /// Menu-name groups get an empty command list, never null, so renderers can iterate both lists
    /// without checks.
    /// </summary>
    public RibbonContextGroup(System.Func<string> caption, params string[] menuNames) {
      Caption = caption;
      MenuNames = menuNames;
      Commands = new RibbonCommand[0];
    }

    /// <summary>
    /// Command groups get an empty name list for the same reason; a group holds names or commands,
    /// never both through these constructors.
    /// </summary>
    public RibbonContextGroup(System.Func<string> caption, params RibbonCommand[] commands) {
      Caption = caption;
      MenuNames = new string[0];
      Commands = commands;
    }
  }

  // A self-contained command for a contextual ribbon group: icon, caption and
  // an action run against the page.
  public class RibbonCommand {
    public System.Func<string> Caption { get; }
    public string Icon { get; }
    /// <summary>
    /// Run receives the active page; the command holds no page of its own.
    /// </summary>
    public System.Action<WbpBase> Run { get; }

    // An automation name like a menu item's (<c>mnu…</c>).
    public string Name { get; set; }

    public bool Large { get; set; }
    // Keyboard accelerator label shown with the caption.
    public string Shortcut { get; set; }
    public System.Func<WbpBase, bool> Enabled { get; set; }
    public System.Func<WbpBase, bool> Checked { get; set; }

    // A drop-down of child commands.
    public IList<RibbonCommand> Items { get; set; }

    public RibbonCommand(System.Func<string> caption, string icon, System.Action<WbpBase> run) {
      Caption = caption;
      Icon = icon;
      Run = run;
    }

    public bool IsEnabled(WbpBase page) {
      // With no page every command is disabled; with a page and no Enabled predicate it is
      // enabled.
      return page != null && (Enabled == null || Enabled(page));
    }

    public bool IsChecked(WbpBase page) {
      // Unchecked unless both a page and a Checked predicate are present and the predicate returns
      // true.
      return page != null && Checked != null && Checked(page);
    }
  }

  // Which contextual ribbon groups page types contribute.
  public static class RibbonContextualTabs {

    private static readonly List<KeyValuePair<System.Type, RibbonContextGroup[]>> tabs =
      new List<KeyValuePair<System.Type, RibbonContextGroup[]>>();

    // Fired when a registration changes.
    public static event System.EventHandler Changed;

    public static event System.EventHandler CommandsChanged;

    /// <summary>
    /// Raised by callers to make the ribbon re-query enabled and checked states; unlike Changed it
    /// signals no registration change.
    /// </summary>
    public static void Update() { CommandsChanged?.Invoke(null, System.EventArgs.Empty); }

    // Registers the groups [pageType]'s windows contribute.
    public static void Register(System.Type pageType, params RibbonContextGroup[] groups) {
      // Registering a page type again replaces its groups rather than adding a second entry, and
      // moves it to the end of the search order.
      tabs.RemoveAll(t => t.Key == pageType);
      tabs.Add(new KeyValuePair<System.Type, RibbonContextGroup[]>(pageType, groups));
      // Handlers receive a null sender because the class is static.
      Changed?.Invoke(null, System.EventArgs.Empty);
    }

    // The registered groups of the tab matching [page], or null.
    public static RibbonContextGroup[] For(WbpBase page) {
      // A null page matches no registration.
      if (page == null) {
        return null;
      }

      foreach (var tab in tabs) {
        // The first registration whose type the page is an instance of wins, so a base type
        // registered before a subclass hides the subclass's groups; order of registration matters.
        if (tab.Key.IsInstanceOfType(page)) {
          return tab.Value;
        }
      }

      // Pages whose type matches no registration contribute no contextual groups.
      return null;
    }
  }
}
