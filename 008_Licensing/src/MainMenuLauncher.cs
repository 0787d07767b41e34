/*
 * Adds a Licenses menu item to the main menu, and clicking it opens the licensing info dialog and
 * waits for it to close. The item is placed before the first of help_info, toolsmenu or tools that
 * exists. If none of them exists, it goes before window, followed by a separator.
 */
using System;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Presentation;
using Res = Warehouse.Business.Resources.LicensingTexts;

[Extension("/Warehouse/Presentation/Menu")]
internal sealed class LicensingMainMenuLauncher : IMenuLauncher
{
    private FrmMain _mainForm;

    public void Initialize(FrmMain mainForm)
    {
        _mainForm = mainForm;

        var platform = PresentationDomain.OSIntegration;

        var platformMenuItem = platform.CreateMenuItem(Res.Licenses, () => Translator.GetString(Res.ViewDetailsAboutYourLicences))
                                       .SetLocalImage("licence.png");
        platformMenuItem.Activated += MenuItemLicenceOnClick;

        if (_mainForm.MainMenu.FindMenuItem("help_info", true) != null)
        {
            _mainForm.MainMenu.InsertBefore("help_info", platformMenuItem, true);
        }
        else if (_mainForm.MainMenu.FindMenuItem("toolsmenu", true) != null)
        {
            _mainForm.MainMenu.InsertBefore("toolsmenu", platformMenuItem, true);
        }
        else if (_mainForm.MainMenu.FindMenuItem("tools", true) != null)
        {
            _mainForm.MainMenu.InsertBefore("tools", platformMenuItem, true);
        }
        else
        {
            _mainForm.MainMenu.InsertBefore("window", platformMenuItem, true);
            _mainForm.MainMenu.InsertBefore("window", platform.CreateSeparator(string.Empty), false);
        }
    }

    private static void MenuItemLicenceOnClick(object sender, EventArgs eventArgs)
    {
        // The using block disposes the dialog once Run returns.
        using (var dlg = new LicensingInfoDialog())
            dlg.Run();
    }
}
