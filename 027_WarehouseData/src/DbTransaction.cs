using System.Data;
using System.Reflection;

namespace Warehouse.Data;

/// <summary>
/// A unit of work on the provider: Complete commits it, disposing it without Complete rolls it
/// back and puts the objects it snapshot back as they were. Transactions opened inside another
/// join it, and the outermost one decides.
/// </summary>
public class DbTransaction : IDisposable
{
    private readonly DataProvider provider;
    private readonly List<KeyValuePair<object, Dictionary<FieldInfo, object>>> snapshots = new();
    private bool ended;

    public DbTransaction(DataProvider provider, IsolationLevel isolation = IsolationLevel.ReadCommitted)
    {
        this.provider = provider;
        provider.BeginTransaction(isolation);
    }

    /// <summary>
    /// Remembers the object's fields, to restore them when the transaction rolls back; with
    /// <paramref name="recursive"/> the objects in its lists are remembered too.
    /// </summary>
    public void SnapshotObject(object obj, bool recursive = true)
    {
        if (obj == null || snapshots.Any(s => ReferenceEquals(s.Key, obj)))
            return;

        var fields = new Dictionary<FieldInfo, object>();
        for (Type type = obj.GetType(); type != null && type != typeof(object); type = type.BaseType)
            foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                object value = field.GetValue(obj);
                fields[field] = value;
                if (recursive && value is System.Collections.IEnumerable items && value is not string)
                    foreach (object item in items)
                        if (item != null && !item.GetType().IsValueType && item is not string)
                            SnapshotObject(item, true);
            }
        snapshots.Add(new KeyValuePair<object, Dictionary<FieldInfo, object>>(obj, fields));
    }

    public void Complete()
    {
        if (ended)
            return;
        ended = true;
        if (!provider.EndTransaction(true))
            Restore();
    }

    public void Dispose()
    {
        if (ended)
            return;
        ended = true;
        provider.EndTransaction(false);
        Restore();
    }

    private void Restore()
    {
        foreach (var snapshot in snapshots)
            foreach (var field in snapshot.Value)
                if (!field.Key.IsInitOnly)
                    field.Key.SetValue(snapshot.Key, field.Value);
    }
}
