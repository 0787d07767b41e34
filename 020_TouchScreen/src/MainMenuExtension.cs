/*
 * Adds the touch-screen sale, mobile sale, price checker and parser-loading items to the main
 * menu, along with two report items and their restriction nodes. Initialize must run first,
 * because it stores the main form that the activation handlers and the RestrictionsReloaded
 * handler read. On each restriction reload, the two sale items are restricted when a required cash
 * receipt printer or external display is missing. RebuildReportMenus is a static method that
 * removes the custom end-of-day report items from the Reports menu and its restriction node, then
 * rebuilds them from the stored reports.
 */
using System;
using System.Data;
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Reporting;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.OS;
using Warehouse.TouchScreen;
using Warehouse.TouchScreen.Dialogs;
using Warehouse.Widgets;

[Mono.Addins.Extension("/Warehouse/Presentation/Menu")]
sealed class MainMenuExtension : IMenuLauncher {

    /// <summary>
    /// This field is set in Initialize and read by the instance handlers, so they depend on
    /// Initialize having run.
    /// </summary>
    FrmMain main;

    public MainMenuExtension() {
    }

    public void Initialize(FrmMain main) {
        var os = PresentationDomain.OSIntegration;

        var menuItem = os.CreateMenuItem("NewTouchScreenSale", () => Translator.GetString("Touch Screen Sale"))
            .SetLocalImage("TouchScreenSale.png").SetBigToolbarLocalImage("TouchScreenSale.png");
        // Activating the sale item opens a RestaurantOrderPage as a new page of the main form.
        menuItem.Activated += MenuItemActivated;

        this.main = main;

        // The sale item goes after "Executions" when that menu exists, otherwise after the
        // Operations menu; the same anchor is passed to the restriction tree later.
        var insertAfter = this.main.MainMenu.FindMenuItem("Executions", true) != null? "Executions" : "mnuOperations";
        this.main.MainMenu.InsertAfter(insertAfter, menuItem);

        menuItem = os.CreateMenuItem("NewMobileSale",
                        () => Translator.GetString("Mobile Sale")).SetLocalImage("TouchScreenSale.png").SetBigToolbarLocalImage("TouchScreenSale.png");
        menuItem.Activated += (_, __) => {
            this.main.AddNewPage(new KioskStartPage());
        };
        // Anchoring on "NewTouchScreenSale" requires the sale item to be inserted first.
        this.main.MainMenu.InsertAfter("NewTouchScreenSale", menuItem);

        menuItem = os.CreateMenuItem("PriceChecker", () => Translator.GetString("Price Checker")).SetImage("PriceChecker.png");
        menuItem.Activated += (_, __) => {
            // The dialog is disposed as soon as Run returns.
            using (var dialog = new PriceChecker()) {
                dialog.Run();
            }
        };
        this.main.MainMenu.InsertAfter("NewMobileSale", menuItem);

        // OnActivated hands the clicked item to PresentationDomain.CreateReport.
        var cashDrawerMenuItem = os.CreateMenuItem("OpenCashDrawer", () => Translator.GetString("Open cash drawer")).SetToolbarImage("TouchScreenRun.png").OnActivated(OnActivated);
        this.main.MainMenu.InsertAfter("mnuRepLast", cashDrawerMenuItem, true);

        // This entry links the cash drawer item's name to BusinessDateSalesByPersonsReport in the
        // reports tree.
        PresentationDomain.ReportsTree.InsertAfter("mnuRepSalesByPointsOfSale",
            new ReportEntryNode(cashDrawerMenuItem.Name, typeof(BusinessDateSalesByPersonsReport)));

        var displayReceiptMenuItem = os.CreateMenuItem("OpenDisplayReceipt", () => Translator.GetString("Open display receipt")).SetToolbarImage("TouchScreenRun.png").OnActivated(OnActivated);
        this.main.MainMenu.InsertAfter("mnuRepLast", displayReceiptMenuItem, true);

        PresentationDomain.ReportsTree.InsertAfter("mnuRepSalesByPointsOfSale",
            new ReportEntryNode(displayReceiptMenuItem.Name, typeof(OrderReportQuery)));

        // The restriction nodes use the same anchor as the sale items in the menu.
        TouchScreenConfiguration.AddRestrictionNodes(insertAfter);

        string prependTo;
        // The lowercase name is used when that item is found; otherwise the capitalized name is
        // assumed without checking.
        if (this.main.MainMenu.FindMenuItem("windowsMenuItem", true) != null) {
            prependTo = "windowsMenuItem";
        } else {
            prependTo = "WindowsMenuItem";
        }

        menuItem = os.CreateMenuItem("DataFromParser", () => Translator.GetString("Load sales from parser file")).SetLocalImage("FileSystem.png").SetBigToolbarLocalImage("FileSystemBig.png");

        // Activating the parser item opens a KitchenDisplayPage.
        menuItem.Activated += MenuItemActivated2;
        this.main.MainMenu.InsertAfter(prependTo, menuItem);
        this.main.MainMenu.InsertAfter(prependTo, os.CreateSeparator(string.Empty));
        TouchScreenConfiguration.AddSecondaryRestrictionNodes(prependTo);

        this.main.RestrictionsReloaded += MainRestrictionsReloaded;
    }

    private void OnActivated(object sender, EventArgs e) {
        PresentationDomain.CreateReport(sender);
    }

    private void MainRestrictionsReloaded(object sender, EventArgs e) {
        var deviceManager = BusinessDomain.DeviceManager;
        var workflowManager = BusinessDomain.WorkflowManager;
        // If the printer is not optional and is disconnected, the result is Restricted no matter
        // what the display state is. If both devices are optional, the result is Allowed.
        var requiredDevice = (!workflowManager.AllowSaleWithoutCashReceiptPrinter && !deviceManager.CashReceiptPrinterConnected) || (!workflowManager.AllowSaleWithoutDisplay && !deviceManager.ExternalDisplayConnected) ? UserRestrictionState.Restricted : UserRestrictionState.Allowed;

        // This lookup has no null check, unlike the other one, so the sale menu item added in
        // Initialize must exist.
        this.main.MainMenu.FindMenuItem("NewTouchScreenSale", true).SetRestrictionForAll(requiredDevice);
        // The null-conditional lets this line pass when the mobile sale item is absent.
        this.main.MainMenu.FindMenuItem("NewMobileSale", true)?.SetRestrictionForAll(requiredDevice);
    }

    /// <summary>
    /// Removes the custom report items between the fixed entries and "newCustomMeasure", then
    /// rebuilds them from the database in both the Reports menu and its restriction node.
    /// </summary>
    public static void RebuildReportMenus() {
        var main = PresentationDomain.MainForm;
        // When there is no main form yet, nothing is rebuilt.
        if (main == null) {
            return;
        }

        var measuresMenuItem = main.MainMenu.FindMenuItem("mnuReports", true);

        // The start is one before the first report item, taking in the separator ahead of the
        // reports; without reports it falls back to just after "OpenCashDrawer".
        var first = measuresMenuItem.SubItems.IndexOf(x => x.Name.StartsWith(CustomEndOfDayReport.RESTRICTION_NAME_PREFIX)) - 1;
        if (first < 0) {
            // If OpenCashDrawer is also missing, IndexOf returns -1 and first becomes 0. If no
            // report item exists, IndexOf returns -1 and first becomes -2, which triggers this
            // fallback.
            first = measuresMenuItem.SubItems.IndexOf(x => x.Name == "OpenCashDrawer") + 1;
        }
        var last = measuresMenuItem.SubItems.LastIndexOf(x => x.Name == "newCustomMeasure");

        // Example: a separator at 4, reports at 5 to 7 and "newCustomMeasure" at 9 give first = 4
        // and last = 9. Indices 9 down to 4 are then removed, going backwards so that the lower
        // indices stay valid.
        if (first >= 0 && last > first) {
            for (var i = last; i >= first; --i) {
                measuresMenuItem.SubItems.RemoveAt(i);
            }
        }

        var measures = BusinessDomain.RestrictionTree.FindNode("mnuReports");

        var firstRestrictionIndex = measures.Children.IndexOf(x => x.Name.StartsWith(CustomEndOfDayReport.RESTRICTION_NAME_PREFIX));
        // The restriction tree has no separators, so here the first report node itself is the
        // start.
        if (firstRestrictionIndex <= 0) {
            // A report node at index 0 also lands here, because the test is <= 0.
            firstRestrictionIndex = measures.Children.IndexOf(x => x.Name == "OpenCashDrawer") + 1;
        }
        var lastRestrictionIndex = measures.Children.LastIndexOf(x => x.Name == "newCustomMeasure");

        // Without reports and separators "newCustomMeasure" itself is the first node to remove.
        if (firstRestrictionIndex >= 0 && lastRestrictionIndex >= firstRestrictionIndex) {
            for (var i = lastRestrictionIndex; i >= firstRestrictionIndex; --i) {
                measures.Children.RemoveAt(i);
            }
        }

        // The rebuilt items are appended, so they land at the end of the menu and of the node's
        // children.
        MakeCustomMeasuresMenu(measuresMenuItem, measures);

        var currentUserId = BusinessDomain.LoggedInUser.Id;

        // Restrictions are reapplied for the logged-in user so the newly added items get their
        // states.
        measuresMenuItem.ApplyRestriction(currentUserId);

        // Shortcuts are refreshed so the replaced items are bound again.
        main.RefreshMenuShortcuts();
    }

    private static void MakeCustomMeasuresMenu(MenuItemBase menuItem, RestrictionNode restrictions) {
        var os = PresentationDomain.OSIntegration;

        // Reports appear in name order.
        var reports = CustomEndOfDayReport.GetAll().OrderBy(x => x.Name).ToList();

        // This separator only exists when there are reports, which is why removal starts one item
        // before the first report.
        if (reports.Count > 0) {
            menuItem.SubItems.Add(os.CreateSeparator(string.Empty));
        }

        foreach (var report in reports) {
            CreateReportMenuShortcut(report, menuItem, restrictions);
        }

        // The trailing separator and the "New..." item are always added, even when there are no
        // reports.
        menuItem.SubItems.Add(os.CreateSeparator(string.Empty));

        menuItem.SubItems.Add(os.CreateMenuItem("newCustomMeasure", () => Translator.GetString("&New...")).SetImage("ActionAdd.png").SetBigToolbarImage("Add.png").OnActivated(EditMeasureActivated));

        // The "New..." node has three child permissions: editing the list, reordering it and
        // sending reports to distribution.
        restrictions.Children.Add(new RestrictionNode("newCustomMeasure", () => Translator.GetString("&New..."), new[] {
                new RestrictionNode("editMeasures", () => Translator.GetString("Allow editing existing measures list")),
                new RestrictionNode("ordinalNumberOfMeasureInEdit", () => Translator.GetString("Allow changing measures order")),
                new RestrictionNode("sendMeasuresToDistributionCenter", () => Translator.GetString("Allow sending reports to distribution"))
            }));

        // The menu's own node is restricted for operators unless granted: on the Reports menu
        // this hides the whole menu from them.
        restrictions.RestrictByDefaultFor(BaseUserLevel.Operator);
    }

    private static void CreateReportMenuShortcut(CustomEndOfDayReport item, MenuItemBase menuItem, RestrictionNode restrictions) {
        // The menu item name is built from the report id, and ExecuteMeasureActivated parses the
        // id back out of that name.
        var shortcutName = CustomEndOfDayReport.GetRestrictionName(item.Id);
        menuItem.SubItems.Add(PresentationDomain.OSIntegration.CreateMenuItem(shortcutName, () => item.Name + "...")
            .SetImage("TouchScreenRun.png").SetBigToolbarImage("TouchScreenRunBig.png").OnActivated(ExecuteMeasureActivated));
        restrictions.Children.Add(new RestrictionNode(shortcutName, () => item.Name + "..."));
    }

    private static void EditMeasureActivated(object sender, EventArgs e) {
        using (var dialog = new CustomEndOfDayReportChooser()) {
            dialog.Run();
        }
    }

    private static void ExecuteMeasureActivated(object sender, EventArgs e) {
        // When no report matches the parsed id, the null-conditional skips Execute.
        CustomEndOfDayReport.GetById(CustomEndOfDayReport.GetIdFromRestrictionName(((MenuItemBase) sender).Name))?.Execute();
    }

    private void MenuItemActivated(object sender, EventArgs e) {
        main.AddNewPage(new RestaurantOrderPage());
    }

    private void MenuItemActivated2(object sender, EventArgs e) {
        main.AddNewPage(new KitchenDisplayPage());
    }
}
