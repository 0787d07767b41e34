/*
 * Checkpoint states as lowercase string constants rather than an enum, compared as text.
 */
namespace Warehouse.Business.Checkpoint
{
    public static class CheckpointStatus
    {
        public const string Pending = "pending";
        public const string Partial = "partial";
        public const string Exited = "exited";
        public const string Incident = "incident";
    }
}
