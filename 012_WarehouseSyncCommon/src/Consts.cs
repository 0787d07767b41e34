namespace Warehouse.Sync.Common
{
    /// <summary>
    /// Names shared by the synchronized tables.
    /// </summary>
    public static class Consts
    {
        /// <summary>The ending of a log table's name: the log of the Sync table is SyncLog.</summary>
        public const string ExtLog = "Log";
    }
}
