/*
 * Registers, at program startup, the touch screen add-in's reactions to business domain lifecycle
 * events. Workstation initialization sets the entity database profile to the touch screen layout
 * profile and initializes the loyalty provider. A database change or a deinitialization resets the
 * active loyalty provider. Each database connection rebuilds the report menus and then refreshes
 * the main form restrictions.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Licensing;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.TouchScreen;
using Mono.Addins;

[Extension("/Warehouse/Presentation/StartUp")]
internal sealed class TouchScreenStartupLauncher : IStartupLauncher
{
    #region IStartupLauncher Members
    public void Launch(Action<string> errorHandler)
    {
        BusinessDomain.WorkstationInitialized += delegate
        {
            Entity.StaticEntity.DatabaseProfile = TouchScreenConfig.Addin.TouchScreenLayoutProfile;
            LoyaltyProvider.EnsureInitialized();
        };

        // The active loyalty provider is dropped before the database changes, and it is
        // initialized again on the next workstation initialization.
        BusinessDomain.ChangingDatabase += delegate { LoyaltyProvider.ResetActive(); };

        BusinessDomain.Deinitialized += delegate { LoyaltyProvider.ResetActive(); };

        void RebuildReportMenus()
        {
            MainMenuExtension.RebuildReportMenus();
            ComponentHelper.Invoke(() => PresentationDomain.RefreshMainFormRestrictions(true), false, false);
        }

        BusinessDomain.DatabaseConnected += delegate { RebuildReportMenus(); };
        // The program connects its first database before its main window exists: the report
        // menus of that one are made once the window shows.
        PresentationDomain.MainFormShown += delegate { RebuildReportMenus(); };
    }
    #endregion
}
