namespace Warehouse.Data;

public static class CollectionExtensions
{
    /// <summary>The key of the first entry holding the value, or the key type's default.</summary>
    public static TKey GetKey<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TValue value) =>
        dictionary.FirstOrDefault(pair => EqualityComparer<TValue>.Default.Equals(pair.Value, value)).Key;

    /// <summary>The first <paramref name="count"/> items without those equal to one of <paramref name="skip"/>.</summary>
    public static IEnumerable<T> Filter<T>(this IEnumerable<T> items, int count, T[] skip) =>
        items.Take(count).Where(item => !skip.Contains(item));

    /// <summary>Adds the items to the end of the list.</summary>
    public static void AddRange<T>(this IList<T> list, IEnumerable<T> items)
    {
        foreach (T item in items)
            list.Add(item);
    }
}
