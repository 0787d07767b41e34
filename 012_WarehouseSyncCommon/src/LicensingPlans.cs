namespace Warehouse.Sync.Common
{
    /// <summary>
    /// The names of the licensing plans a cloud group can be on.
    /// </summary>
    public static class LicensingPlans
    {
        public const string Free = "Free";
    }
}
