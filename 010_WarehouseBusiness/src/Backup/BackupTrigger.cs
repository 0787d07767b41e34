/*
 * Names the causes that start a backup as fixed lowercase strings, so they are stored and compared
 * as text rather than as enum values.
 */
namespace Warehouse.Business.Backup
{
    public static class BackupTrigger
    {
        public const string Manual = "manual";
        public const string Scheduled = "scheduled";
        public const string PreUpgrade = "pre-upgrade";
        public const string PreRestore = "pre-restore";
    }
}
