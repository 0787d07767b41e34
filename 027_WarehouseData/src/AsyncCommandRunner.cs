namespace Warehouse.Data;

/// <summary>Runs commands one after another on a background thread; a new one starts once the one before has ended.</summary>
public class AsyncCommandRunner
{
    private Task last = Task.CompletedTask;

    public void StartAsyncCommand(Action command)
    {
        lock (this)
            last = last.ContinueWith(_ => command(), TaskScheduler.Default);
    }

    /// <summary>Waits for the commands started so far, at most the milliseconds given (-1: without limit); false when they still run.</summary>
    public bool WaitAsyncCommandFinished(int timeout)
    {
        Task running;
        lock (this)
            running = last;
        return running.Wait(timeout) || running.IsCompleted;
    }
}
