/*
 * Builds two groups of main-window menu entries around custom reports and the report designer.
 * ReinitializeReportsStructure rebuilds a Reports entry in three parallel trees (the main menu,
 * the restriction tree and the reports tree) from stored CustomReport records, recursing into
 * groups so each level matches across the trees. ExtendViewMenu and then ExtendWindowMenu add a
 * Report menu of check items and a New window item; both must have run before any page change or
 * restrictions reload, since the handlers touch every item. Static fields share the main form,
 * those items, the current designer page and a loading flag among all handlers.
 */
using System;
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Reporting;
using Warehouse.Component.WorkBook;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.OS;

namespace Warehouse.ReportDesigner {
    public static class MenuIntegration {

        /// <summary>
        /// Stored by ExtendViewMenu; ExtendWindowMenu and the event handlers read it, so it stays
        /// null until that call.
        /// </summary>
        private static FrmMain mainForm;
        private static MenuItemBase reportMenu;
        private static MenuItemBase viewValuesWithoutUnitsItem;
        private static MenuItemBase viewOriginalValuesItem;
        private static MenuItemBase alwaysConvertToReportingCurrencyItem;
        private static MenuItemBase fillDocumentsWithRelatedItem;
        private static MenuItemBase viewTotalsItem;
        private static MenuItemBase newWindowItem;
        /// <summary>
        /// The designer page the check items currently control; it is reset on each page change and
        /// filled lazily by ExecuteReportMenuCommand when still null.
        /// </summary>
        private static ReportDesignerPage reportView;
        /// <summary>
        /// True while WorkBook_CurrentPageChanged copies panel visibility into the check items.
        /// During that time ExecuteReportMenuCommand ignores any Activated events those assignments
        /// raise instead of pushing the same values back into the page.
        /// </summary>
        private static bool loading;

        /// <summary>
        /// Can be called repeatedly. For each of the three trees it reuses and empties the existing
        /// ReportsMenu node, or creates one and inserts it after a fixed anchor, so a rebuild never
        /// duplicates entries. The local mainForm comes from PresentationDomain rather than the
        /// static field, and nothing happens until a main form exists.
        /// </summary>
        public static void ReinitializeReportsStructure() {
            FrmMain mainForm = PresentationDomain.MainForm;
            if (mainForm == null) return;

            // One caption delegate serves both the menu item and the restriction node, so both
            // show the same translated text each time it is evaluated.
            Func<string> caption = () => Translator.GetString("Reports");

            MenuItemCollectionBase mainMenu = mainForm.MainMenu;
            OSIntegration osIntegration = PresentationDomain.OSIntegration;

            MenuItemBase reportsMenu = mainMenu.FindMenuItem("ReportsMenu", true);

            if (reportsMenu == null) {
                reportsMenu = osIntegration.CreateMenuItem("ReportsMenu", caption);
                mainMenu.InsertAfter("mnuTools", reportsMenu);
            }
            else {
                reportsMenu.SubItems.Clear();
            }

            RestrictionNode reportsRestrictionsNode = BusinessDomain.RestrictionTree.FindNode("ReportsMenu");

            if (reportsRestrictionsNode == null) {
                reportsRestrictionsNode = new RestrictionNode("ReportsMenu", caption);
                BusinessDomain.RestrictionTree.InsertAfter("mnuTools", new RestrictionNode[] { reportsRestrictionsNode });
            }
            else {
                reportsRestrictionsNode.Children.Clear();
            }

            ReportEntryNode reportsTreeNode = PresentationDomain.ReportsTree.FindNode(node => node.Name == "ReportsMenu");

            if (reportsTreeNode == null) {
                reportsTreeNode = new ReportEntryNode("ReportsMenu", null);
                PresentationDomain.ReportsTree.InsertAfter("mnuReports", new ReportEntryNode[] { reportsTreeNode });
            }
            else {
                reportsTreeNode.Children.Clear();
            }

            // Id 1 is the root group; only at that level does ExtendReportsMenu add the separator
            // and the Items query entry.
            ExtendReportsMenu(1, reportsMenu, reportsRestrictionsNode, reportsTreeNode);

            // Refreshing last lets the main form apply restrictions to every node added above.
            mainForm.RefreshRestrictions();
        }

        /// <summary>
        /// Reads all custom reports on each call, keeps those whose GroupId matches and sorts them
        /// by name. Groups recurse through AddCustomReport. For example, with reports A and B and
        /// group G holding report C, the root gets A, B and G, and G's submenu gets C.
        /// </summary>
        private static void ExtendReportsMenu(long parentId, MenuItemBase parentMenu, RestrictionNode parentRestrictionsNode, ReportEntryNode parentTreeNode) {

            var reports = CustomReport.GetAll().Where(x => x.GroupId == parentId).OrderBy(x => x.Name).ToList();

            foreach (CustomReport customReport in reports) {
                AddCustomReport(customReport, parentMenu, parentRestrictionsNode, parentTreeNode);
            }

            // Nested groups stop here, so the fixed entries below appear once, at the root.
            if (parentId != 1) return;

            OSIntegration osIntegration = PresentationDomain.OSIntegration;

            // The separator divides custom reports from the Items entry, so it is skipped when the
            // root has no reports.
            if (reports.Count > 0) {
                parentMenu.SubItems.Add(osIntegration.CreateSeparator(string.Empty));
            }

            var itemQueryMenu = osIntegration
                .CreateMenuItem("ItemsQueryMenu", () => Translator.GetString("Items"))
                .SetLocalImage("qry_items")
                .SetBigToolbarLocalImage("big_qry_items");

            // The dialog is disposed as soon as Run returns.
            itemQueryMenu.Activated += (sender, e) => {
                using (var dialog = new ReportChooseDialog()) {
                    dialog.Run();
                }
            };
            parentMenu.SubItems.Add(itemQueryMenu);

            // The Items entry gets a restriction node with three child restrictions of its own,
            // one per button action.
            parentRestrictionsNode.Children.Add(
                new RestrictionNode("ItemsQueryMenu", () => Translator.GetString("Items"),
                new RestrictionNode[] {
                    new RestrictionNode("RegisterNewButton", () => Translator.GetString("Registration", "Save")),
                    new RestrictionNode("ChangeQuantityButton", () => Translator.GetString("Edit")),
                    new RestrictionNode("DeleteQuantityButton", () => Translator.GetString("Removal"))
            })
            );

            parentRestrictionsNode.RestrictByDefaultFor(new BaseUserLevel[1]);
        }

        /// <summary>
        /// The restriction name derived from the report id is the shared key for the menu item, the
        /// restriction node and the reports tree node, tying the three trees together.
        /// </summary>
        private static void AddCustomReport(CustomReport customReport, MenuItemBase parentMenu, RestrictionNode parentRestrictionsNode, ReportEntryNode parentTreeNode) {
            string reportRestrictionName = CustomReport.GetRestrictionName(customReport.Id);
            // The caption closure reads Name and EntityType each time it is evaluated, and it adds
            // a fixed suffix only for reports, not for groups.
            Func<string> caption = () => customReport.Name + (customReport.EntityType == CustomReportEntityType.Report ? " ‚Ä¶" : "");

            OSIntegration osIntegration = PresentationDomain.OSIntegration;

            var reportMenu = osIntegration
                .CreateMenuItem(reportRestrictionName, caption)
                .SetToolbarImage("rep_menu")
                .SetBigToolbarImage("big_rep_menu");

            parentMenu.SubItems.Add(reportMenu);
            var reportRestrictionsNode = new RestrictionNode(reportRestrictionName, caption);
            parentRestrictionsNode.Children.Add(reportRestrictionsNode);

            ReportEntryNode reportTreeNode;

            // An entry that is not a report gets a tree node with no query and no click handler. A
            // report opens through PresentationDomain.CreateReport, and its tree node carries the
            // report id along with the CustomReportQuery type.
            if (customReport.EntityType != CustomReportEntityType.Report) {
                reportTreeNode = new ReportEntryNode(reportRestrictionName, null);
            }
            else {
                reportMenu.Activated += (sender, e) => PresentationDomain.CreateReport(sender);
                reportTreeNode = new ReportEntryNode(reportRestrictionName, new object[] { customReport.Id }, typeof(CustomReportQuery));
            }

            parentTreeNode.Children.Add(reportTreeNode);

            // Only groups recurse, passing their own id so their children land in this submenu and
            // in these nodes.
            if (customReport.EntityType == CustomReportEntityType.Group) {
                ExtendReportsMenu(customReport.Id, reportMenu, reportRestrictionsNode, reportTreeNode);
            }
        }

        /// <summary>
        /// The optional form argument overrides PresentationDomain.MainForm and is stored for the
        /// other members. Each check item added here toggles one designer panel, as mapped by its
        /// Activated handler below.
        /// </summary>
        public static void ExtendViewMenu(FrmMain mainForm = null) {
            MenuIntegration.mainForm = mainForm ?? PresentationDomain.MainForm;
            OSIntegration osIntegration = PresentationDomain.OSIntegration;

            reportMenu = osIntegration
                .CreateMenuItem("Report", () => Translator.GetString("Report"))
                .DisableForToolbar();

            MenuIntegration.mainForm.MainMenu.InsertBefore("mnuHelp", reportMenu, true);

            MenuItemCollectionBase reportSubMenu = reportMenu.SubItems;

            viewValuesWithoutUnitsItem = osIntegration
                .CreateCheckMenuItem("ViewOriginalValuesItem", () => Translator.GetString("View values without units"));
            reportSubMenu.Add(viewValuesWithoutUnitsItem, true).Activated += ViewValuesWithoutUnitsItem_Activated;

            viewOriginalValuesItem = osIntegration
                .CreateCheckMenuItem("ViewWithoutUnitsItem", () => Translator.GetString("View original values"));
            reportSubMenu.Add(viewOriginalValuesItem, true).Activated += ViewOriginalValuesItem_Activated;

            alwaysConvertToReportingCurrencyItem = osIntegration
                .CreateCheckMenuItem("AlwaysConvertToReportingCurrencyItem", () => Translator.GetString("Always convert to reporting currency"));
            reportSubMenu.Add(alwaysConvertToReportingCurrencyItem, true).Activated += AlwaysConvertToReportingCurrencyItem_Activated;

            fillDocumentsWithRelatedItem = osIntegration
                .CreateCheckMenuItem("FillWithJoinedData", () => Translator.GetString("Fill with joined data"));
            reportSubMenu.Add(fillDocumentsWithRelatedItem, true).Activated += FillDocumentsWithRelatedItem_Activated;

            viewTotalsItem = osIntegration
                .CreateCheckMenuItem("ViewTotalsItem", () => Translator.GetString("View totals"));
            reportSubMenu.Add(viewTotalsItem, true).Activated += ViewTotalsItem_Activated;

            // These subscriptions keep the Report menu shown and in step with whichever workbook
            // page is current.
            MenuIntegration.mainForm.RestrictionsReloaded += FrmMain_RestrictionsReloaded;
            MenuIntegration.mainForm.WorkBook.CurrentPageChanged += WorkBook_CurrentPageChanged;
        }


        /// <summary>
        /// Uses the static mainForm, so ExtendViewMenu must run first. The handler casts the
        /// current page to ReportDesignerPage, and ToggleReportMenu shows this item only while the
        /// current page is one.
        /// </summary>
        public static void ExtendWindowMenu() {

            newWindowItem = PresentationDomain.OSIntegration
                .CreateMenuItem("NewWindowItem", () => Translator.GetString("New window"))
                .DisableForToolbar();

            mainForm.MainMenu.InsertAfter("Window", newWindowItem, true);

            newWindowItem.Activated += (sender, e) => {
                ((ReportDesignerPage)mainForm.WorkBook.CurrentPage).ResetDockLayout();
            };
        }

        /// <summary>
        /// Each handler receives its own check item as sender, so ExecuteReportMenuCommand reads
        /// that item's state for the panel named here: Results, AvailableFields, Selected, Preview
        /// and Workflow in turn.
        /// </summary>
        private static void ViewValuesWithoutUnitsItem_Activated(object sender, EventArgs e) {
            ExecuteReportMenuCommand(sender, ReportDesignerPage.PanelKind.Results);
        }

        private static void ViewOriginalValuesItem_Activated(object sender, EventArgs e) {
            ExecuteReportMenuCommand(sender, ReportDesignerPage.PanelKind.AvailableFields);
        }

        private static void AlwaysConvertToReportingCurrencyItem_Activated(object sender, EventArgs e) {
            ExecuteReportMenuCommand(sender, ReportDesignerPage.PanelKind.Selected);
        }

        private static void FillDocumentsWithRelatedItem_Activated(object sender, EventArgs e) {
            ExecuteReportMenuCommand(sender, ReportDesignerPage.PanelKind.Preview);
        }

        private static void ViewTotalsItem_Activated(object sender, EventArgs e) {
            ExecuteReportMenuCommand(sender, ReportDesignerPage.PanelKind.Workflow);
        }

        /// <summary>
        /// Falls back to the current page when no designer page is cached. It does nothing outside
        /// a designer page or while loading; otherwise it shows the panel when the item is checked
        /// and hides it when unchecked.
        /// </summary>
        private static void ExecuteReportMenuCommand(object sender, ReportDesignerPage.PanelKind panel) {
            reportView = reportView ?? (PresentationDomain.MainForm.WorkBook.CurrentPage as ReportDesignerPage);
            if (reportView == null || loading) return;

            MenuItemBase menuItem = (MenuItemBase)sender;
            reportView.SetPanelVisible(panel, menuItem.Active);
        }

        /// <summary>
        /// After restrictions reload, reapplies the show-or-restrict state that matches the current
        /// page.
        /// </summary>
        private static void FrmMain_RestrictionsReloaded(object sender, EventArgs e) {
            ToggleReportMenu(mainForm.WorkBook.CurrentPage is ReportDesignerPage);
        }

        /// <summary>
        /// Order matters here. The outgoing designer page saves its dock visibility before
        /// reportView is replaced, then the incoming page restores its own, and the check items
        /// copy its panel states under the loading flag. Leaving for any other page clears
        /// reportView and hides the menu.
        /// </summary>
        private static void WorkBook_CurrentPageChanged(object sender, CurrentPageChangedArgs e) {
            reportView = e.PreviousPage as ReportDesignerPage;
            if (reportView != null) reportView.SaveDockVisibility();

            reportView = mainForm.WorkBook.CurrentPage as ReportDesignerPage;
            ToggleReportMenu(reportView != null);
            if (reportView == null) return;

            loading = true;

            reportView.RestoreDockVisibility();

            viewValuesWithoutUnitsItem.Active = reportView.IsPanelVisible(ReportDesignerPage.PanelKind.Results);
            viewOriginalValuesItem.Active = reportView.IsPanelVisible(ReportDesignerPage.PanelKind.AvailableFields);
            alwaysConvertToReportingCurrencyItem.Active = reportView.IsPanelVisible(ReportDesignerPage.PanelKind.Selected);
            fillDocumentsWithRelatedItem.Active = reportView.IsPanelVisible(ReportDesignerPage.PanelKind.Preview);
            viewTotalsItem.Active = reportView.IsPanelVisible(ReportDesignerPage.PanelKind.Workflow);

            loading = false;

            // Removing the handler before adding it leaves the page with a single subscription
            // even when it becomes current again.
            reportView.RemoveDockVisibilityHandler(ReportView_PanelVisibilityChanged);
            reportView.AddDockVisibilityHandler(ReportView_PanelVisibilityChanged);
        }

        /// <summary>
        /// Shown items become Allowed and hidden ones Restricted, so all seven items change
        /// together; every item field must already be set.
        /// </summary>
        private static void ToggleReportMenu(bool visible) {
            reportMenu.Visible = visible;
            viewValuesWithoutUnitsItem.Visible = visible;
            viewOriginalValuesItem.Visible = visible;
            alwaysConvertToReportingCurrencyItem.Visible = visible;
            fillDocumentsWithRelatedItem.Visible = visible;
            viewTotalsItem.Visible = visible;
            newWindowItem.Visible = visible;
            UserRestrictionState restrictionState = visible ? UserRestrictionState.Allowed : UserRestrictionState.Restricted;

            reportMenu.SetRestrictionForAll(restrictionState);
            viewValuesWithoutUnitsItem.SetRestrictionForAll(restrictionState);
            viewOriginalValuesItem.SetRestrictionForAll(restrictionState);
            alwaysConvertToReportingCurrencyItem.SetRestrictionForAll(restrictionState);
            fillDocumentsWithRelatedItem.SetRestrictionForAll(restrictionState);
            viewTotalsItem.SetRestrictionForAll(restrictionState);
            newWindowItem.SetRestrictionForAll(restrictionState);
        }

        /// <summary>
        /// Works as the reverse of ExecuteReportMenuCommand: a panel shown or hidden inside the
        /// page updates the check state of its menu item, using the same panel-to-item mapping.
        /// Other panel kinds are ignored.
        /// </summary>
        private static void ReportView_PanelVisibilityChanged(object sender, ReportDesignerPage.ViewVisibilityEventArgs e) {
            switch (e.GetView()) {
                case ReportDesignerPage.PanelKind.Results:
                    viewValuesWithoutUnitsItem.Active = e.IsVisible();
                    break;
                case ReportDesignerPage.PanelKind.AvailableFields:
                    viewOriginalValuesItem.Active = e.IsVisible();
                    break;
                case ReportDesignerPage.PanelKind.Selected:
                    alwaysConvertToReportingCurrencyItem.Active = e.IsVisible();
                    break;
                case ReportDesignerPage.PanelKind.Preview:
                    fillDocumentsWithRelatedItem.Active = e.IsVisible();
                    break;
                case ReportDesignerPage.PanelKind.Workflow:
                    viewTotalsItem.Active = e.IsVisible();
                    break;
            }
        }
    }
}
