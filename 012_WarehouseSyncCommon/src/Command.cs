namespace Warehouse.Sync.Common
{
    /// <summary>The names of the values that a sync command hands back in its parameters.</summary>
    public static class Command
    {
        /// <summary>Whether the command ended in an error.</summary>
        public const string IsError = "is-error";
    }
}
