/*
 * Mono.Addins extension that adds a payments entry to the main menu and a matching tree of
 * permissions. Initialize builds the menu item and hooks its activation to open the processor
 * chooser dialog. It inserts the item after an existing menu entry and registers a restriction
 * node with the same key after the same anchor. Every child permission is restricted for Operator
 * by default, and the last one for Manager as well.
 */
using Mono.Addins;
using System;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Presentation;

[Extension("/Warehouse/Presentation/Menu")]
internal sealed class PaymentsMenuLauncher : IMenuLauncher
{
    FrmMain mainWindow;

    public void Initialize(FrmMain mainWindow)
    {
        // This resource key is reused as the key of the top restriction node below.
        var menu = PresentationDomain.OSIntegration.CreateMenuItem(ResourceStrings.GetLocalizedString(1533562517),
            () => Translator.GetString(ResourceStrings.GetLocalizedString(1533559994)))
            .SetLocalImage(ResourceStrings.GetLocalizedString(1533562269))
            .SetBigToolbarLocalImage(ResourceStrings.GetLocalizedString(1533562187))
            .SetSearchProvider(new PaymentProcessorSearchProvider());
        menu.Activated += HandleMenuActivated;

        this.mainWindow = mainWindow;

        // The anchor key used here is also the anchor for the restriction tree inserted next.
        this.mainWindow.MainMenu.InsertAfter(ResourceStrings.GetLocalizedString(1533559853), menu, false);

        // Seven child nodes, each with a resource key and a label in a lambda, so translation is
        // deferred until the text is needed.
        BusinessDomain.RestrictionTree.InsertAfter(ResourceStrings.GetLocalizedString(1533559853),
            new RestrictionNode(ResourceStrings.GetLocalizedString(1533562517),
                () => Translator.GetString(ResourceStrings.GetLocalizedString(1533559994)),
                new[]
                {
                    new RestrictionNode(ResourceStrings.GetLocalizedString(1533562161),
                        () => Translator.GetString(ResourceStrings.GetLocalizedString(1533562461), ResourceStrings.GetLocalizedString(1533559966)))
                        .RestrictByDefaultFor(new[] { BaseUserLevel.Operator }),
                    new RestrictionNode(ResourceStrings.GetLocalizedString(1533562606),
                        () => Translator.GetString(ResourceStrings.GetLocalizedString(1533561546)))
                        .RestrictByDefaultFor(new[] { BaseUserLevel.Operator }),
                    new RestrictionNode(ResourceStrings.GetLocalizedString(1533562564),
                        () => Translator.GetString(ResourceStrings.GetLocalizedString(1533559953)))
                        .RestrictByDefaultFor(new[] { BaseUserLevel.Operator }),
                    new RestrictionNode(ResourceStrings.GetLocalizedString(1533562557),
                        () => Translator.GetString(ResourceStrings.GetLocalizedString(1533559911)))
                        .RestrictByDefaultFor(new[] { BaseUserLevel.Operator }),
                    new RestrictionNode(ResourceStrings.GetLocalizedString(1533559863),
                        () => Translator.GetString(ResourceStrings.GetLocalizedString(1533559924)))
                        .RestrictByDefaultFor(new[] { BaseUserLevel.Operator }),
                    new RestrictionNode(ResourceStrings.GetLocalizedString(1533560303),
                        () => Translator.GetString(ResourceStrings.GetLocalizedString(1533559881)))
                        .RestrictByDefaultFor(new[] { BaseUserLevel.Operator }),
                    new RestrictionNode(ResourceStrings.GetLocalizedString(1533560263),
                        () => Translator.GetString(ResourceStrings.GetLocalizedString(1533559902)))
                        .RestrictByDefaultFor(new[] { BaseUserLevel.Operator, BaseUserLevel.Manager })
                }));
    }

    /// <summary>
    /// The chooser dialog is disposed as soon as Run returns.
    /// </summary>
    void HandleMenuActivated (object sender, EventArgs e)
    {
        using (var dlg = new PaymentProcessorChooseDialog (false))
            dlg.Run ();
    }
}
