namespace Warehouse.Data;

public static class CollectionExtensions
{
    /// <summary>The index of the first item that matches, or -1.</summary>
    public static int IndexOf<T>(this IList<T> list, Func<T, bool> match)
    {
        for (int i = 0; i < list.Count; i++)
            if (match(list[i]))
                return i;
        return -1;
    }

    /// <summary>The key of the first entry holding the value, or the key type's default.</summary>
    public static TKey GetKey<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TValue value) =>
        dictionary.FirstOrDefault(pair => EqualityComparer<TValue>.Default.Equals(pair.Value, value)).Key;
}
