namespace Warehouse.Data;

/// <summary>
/// Keeps a provider's statements on the master server while an entity is edited and saved. The
/// providers here talk to one server, which is the master, so the scope only marks the span.
/// </summary>
public sealed class DbMasterScope : IDisposable
{
    public DbMasterScope(DataProvider provider)
    {
        Provider = provider;
    }

    public DataProvider Provider { get; }

    public void Dispose()
    {
    }
}
