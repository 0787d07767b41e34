using System;
using System.Threading;

/// <summary>Stopping a worker thread that did not end by itself.</summary>
internal static class ThreadExtensions
{
    /// <summary>Aborts the thread where the runtime can; a thread that cannot be aborted is left to end.</summary>
    public static void TryAbort(this Thread thread)
    {
        try
        {
            thread.Abort();
        }
        catch (PlatformNotSupportedException)
        {
        }
        catch (ThreadStateException)
        {
        }
    }
}
