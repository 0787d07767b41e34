namespace Warehouse.Data;

/// <summary>
/// The transaction a thread works in: GetCurrent takes the calling thread's (null when it is in
/// none), and SetCurrent puts one on the calling thread (null takes it off), so work handed to
/// another thread reads and writes in the same transaction.
/// </summary>
public sealed class TransactionContext
{
    private readonly object state;

    private TransactionContext(object state)
    {
        this.state = state;
    }

    public static TransactionContext GetCurrent(DataProvider provider)
    {
        object state = provider?.GetThreadTransaction();
        return state == null ? null : new TransactionContext(state);
    }

    public static void SetCurrent(TransactionContext context, DataProvider provider)
    {
        provider?.SetThreadTransaction(context?.state);
    }
}
