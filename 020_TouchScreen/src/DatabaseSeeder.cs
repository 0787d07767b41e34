#pragma warning disable

partial class DatabaseSeeder

{
    /// <summary>
    /// Standard starter records; only declared here, filled nowhere in this part.
    /// </summary>
    static readonly Warehouse.TouchScreen.Entity[] StandardEntities;
    /// <summary>
    /// Alternate starter records, kept apart from the standard set.
    /// </summary>
    static readonly Warehouse.TouchScreen.Entity[] AlternateEntities;
    public DatabaseSeeder()
    {
    }
}
