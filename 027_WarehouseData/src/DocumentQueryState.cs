namespace Warehouse.Data;

/// <summary>The last query a document list was opened with, kept under its class name for the next time it opens.</summary>
public static class DocumentQueryState
{
    private static readonly Dictionary<string, DataQuery> queries = new();

    public static bool TryGetByClass(string className, out DataQuery query)
    {
        lock (queries)
            return queries.TryGetValue(className, out query);
    }

    public static void SetByClass(string className, DataQuery query)
    {
        lock (queries)
            queries[className] = query;
    }
}
