#pragma warning disable

partial class DatabaseSeeder

{
    /// <summary>
    /// Standard starter records, filled by the static constructor in DatabaseSeeder.2.cs.
    /// </summary>
    static readonly Warehouse.TouchScreen.Entity[] StandardEntities;
    /// <summary>
    /// Alternate starter records, kept apart from the standard set.
    /// </summary>
    static readonly Warehouse.TouchScreen.Entity[] AlternateEntities;
    /// <summary>The start of the key an entity's icon is kept under as an attachment (TouchScreenEntityButton looks such icons up).</summary>
    public const string AttachmentMarker = "attachment:";

    public DatabaseSeeder()
    {
    }
}
