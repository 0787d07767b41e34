/*
 * Shows a cancellable progress dialog while the base guard waits. CreateWaitToken opens the dialog
 * and returns it as the token, IsWaitActive pulses it on each check until any dialog response sets
 * the shared cancelled flag, and ReleaseWaitToken disposes it. The token must come from
 * CreateWaitToken, since the other two methods cast it to MessageProgress.
 */
using Gtk;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Presentation.Dialogs;

[Extension("/Warehouse/Business/Extend")]
internal sealed class MessageProgressExtender : SyncLocationGuard, IDataWorkflowExtenderAddin
{
    private bool cancelled;

    protected override void CreateWaitToken(out object token)
    {
        // Reset so a response from an earlier dialog doesn't end this new wait at once.
        cancelled = false;
        MessageProgress progress = new MessageProgress(
            Translator.GetString(StringResources.GetString(-1678087409)),
            Translator.GetString(StringResources.GetString(-1678087197)),
            StringResources.GetString(-1678076915),
            true);
        progress.Response += OnResponse;
        progress.Show();
        token = progress;
    }

    protected override bool IsWaitActive(object token)
    {
        if (cancelled)
            return false;

        ((MessageProgress)token).PulseCallback();
        return true;
    }

    protected override void ReleaseWaitToken(object token)
    {
        ((MessageProgress)token).Dispose();
    }

    private void OnResponse(object sender, ResponseArgs args)
    {
        cancelled = true;
    }
}
