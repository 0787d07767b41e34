namespace Warehouse.Data;

/// <summary>
/// A thread's open transaction, handed to a worker thread so that its statements run in the
/// same transaction while the first thread waits.
/// </summary>
public sealed class TransactionContext
{
    private readonly object state;

    private TransactionContext(object state)
    {
        this.state = state;
    }

    /// <summary>The calling thread's transaction with the provider, or null outside one.</summary>
    public static TransactionContext GetCurrent(DataProvider provider)
    {
        object state = provider.GetTransactionState();
        return state == null ? null : new TransactionContext(state);
    }

    /// <summary>Makes the calling thread work in the context given, or in none with null.</summary>
    public static void SetCurrent(TransactionContext context, DataProvider provider)
    {
        provider.SetTransactionState(context?.state);
    }
}
