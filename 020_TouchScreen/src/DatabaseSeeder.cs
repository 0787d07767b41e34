#pragma warning disable

partial class DatabaseSeeder

{
    /// <summary>
    /// Standard starter records, filled by the static constructor in DatabaseSeeder.StarterEntities.cs.
    /// </summary>
    static readonly Warehouse.TouchScreen.Entity[] StandardEntities;
    /// <summary>
    /// Alternate starter records, kept apart from the standard set.
    /// </summary>
    static readonly Warehouse.TouchScreen.Entity[] AlternateEntities;
    /// <summary>The start of the key an entity's icon is kept under as an attachment (TouchScreenEntityButton looks such icons up).</summary>
    public const string AttachmentMarker = "attachment:";
    /// <summary>
    /// The type of the layout's entities whose icon files are kept with their item (IconSaveCustomizer): of
    /// the entities DbCreated hands on (boxes, mini buttons, horizontal boxes), the one that is a button.
    /// </summary>
    protected const string AttachmentTypeCode = "MiniButton";

    public DatabaseSeeder()
    {
    }
}
