namespace Warehouse.Data;

/// <summary>
/// Runs a copy's background commands (a read of the next rows while the last ones are written)
/// one after another; disposing it waits for those still running.
/// </summary>
public sealed class AsyncDataHelper : AsyncCommandRunner, IDisposable
{
    /// <summary>Waits, without limit, for the commands started so far.</summary>
    public void WaitAsyncCommandFinished() => WaitAsyncCommandFinished(-1);

    public void Dispose() => WaitAsyncCommandFinished();
}
