namespace Warehouse.Data
{
    /// <summary>What a new database is made for: the full program with its basic data, or a thin client.</summary>
    public enum CreateDatabaseType
    {
        WithBasicInformation,
        ThinClient,
        /// <summary>Only the schema, for the data a database copy brings.</summary>
        DatabasesAndUsers
    }
}
