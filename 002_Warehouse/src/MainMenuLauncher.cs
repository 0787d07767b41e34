/*
 * Adds a Server VFD menu item to the main window and registers access restrictions for its
 * controls. During initialization, the item is built with its small and big toolbar icons and
 * wired to open a ServerChooseDialog. It is then placed under the sales outputs menu, or after the
 * system menu when that menu is not found. Restriction nodes are attached beneath the TZVFDServer
 * restriction node, each restricted by default for operator-level users.
 */
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.OS;

[Extension("/Warehouse/Presentation/Menu")]
internal sealed class ServerMainMenuLauncher : IMenuLauncher
{
    public void Initialize(FrmMain menu)
    {
        var tzvfdMenu = PresentationDomain.OSIntegration.CreateMenuItem(
            "TZVFDServer", () => Translator.GetString("Server VFD"),
            new MenuItemBase[] { }).SetLocalImage("servertzvfd16.png").SetBigToolbarLocalImage ("servertzvfd.png");
        // A new dialog is created on each activation and disposed once Run returns.
        tzvfdMenu.Activated += delegate
        {
            using (var dialog = new ServerChooseDialog(false))
                dialog.Run();
        };
        var previousMenuItem = menu.MainMenu.FindMenuItem("MenuSalesOutputs", true);
        if (previousMenuItem != null)
            previousMenuItem.SubItems.Add(tzvfdMenu, true);
        else
            menu.MainMenu.InsertAfter("MenuSystem", tzvfdMenu, true);
        var menuRestriction = BusinessDomain.RestrictionTree.FindNode("TZVFDServer");
        // The null-conditional skips adding child restrictions entirely when the tree has no
        // TZVFDServer node.
        menuRestriction?.Children.AddRange(new[]
        {
            new RestrictionNode ("ButtonTZVFDServeStart", () => Translator.GetString ("You\'re allowed to start VFD Server"), new RestrictionNode[] { })
                .RestrictByDefaultFor (BaseUserLevel.Operator),
            new RestrictionNode ("ButtonTZVFDServeAdd", () => Translator.GetString ("LicenseSelectorTree1_AddTitle"), new RestrictionNode[] { })
                .RestrictByDefaultFor (BaseUserLevel.Operator),
            new RestrictionNode ("ButtonTZVFDServeAdd", () => Translator.GetString ("MenuEditDisplaySettings_Title"), new RestrictionNode[] { })
                .RestrictByDefaultFor (BaseUserLevel.Operator),
            new RestrictionNode ("ButtonShowTZVFDServerLog", () => Translator.GetString ("TZVFDServeLogLink"), new RestrictionNode[] { })
                .RestrictByDefaultFor (BaseUserLevel.Operator)
        });
    }
}
