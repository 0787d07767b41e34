/*
 * Installs a logout action as the sync worker's active context when none is set; running it
 * defers, via a zero-delay timeout, closing all dialogs and pages, then changes user when the
 * logged-in user is saved.
 */
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Presentation;

internal sealed class LogoutRequest : ActionBase
{
    public static void EnsureInstalled()
    {
        if (SyncWorker.GetActiveContext() == null)
            SyncWorker.SetActiveContext(new LogoutRequest());
    }

    public override void Run()
    {
        ComponentHelper.SafeTimeout(CloseAndLogout, 0);
    }

    private static void CloseAndLogout()
    {
        ComponentHelper.CloseAllDialogs();
        PresentationDomain.ForceCloseAllPages(false);
        if (BusinessDomain.LoggedInUser.IsSaved) PresentationDomain.ChangeUser();
    }
}
