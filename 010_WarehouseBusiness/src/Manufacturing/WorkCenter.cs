using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.Business.Manufacturing;

/// <summary>
/// A work centre (a station / production line) on the shop floor: its working
/// capacity per day plus its per-hour cost and overhead rates.
/// </summary>
public class WorkCenter {
    /// <summary>
    /// Minus one marks a centre that has not been stored yet.
    /// </summary>
    private long id = -1;

    [DbColumn(DataField.ManufacturingWorkCenterId)]
    public long Id { get => id; set => id = value; }

    [DbColumn(DataField.ManufacturingWorkCenterCode, 50)]
    public string Code { get; set; } = string.Empty;

    [DbColumn(DataField.ManufacturingWorkCenterName, 255)]
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// The scheduler treats zero or a negative value as 8 hours a day.
    /// </summary>
    [DbColumn(DataField.ManufacturingWorkCenterCapacityHoursPerDay)]
    public double CapacityHoursPerDay { get; set; }

    [DbColumn(DataField.ManufacturingWorkCenterCostPerHour)]
    public double CostPerHour { get; set; }

    [DbColumn(DataField.ManufacturingWorkCenterOverheadPerHour)]
    public double OverheadPerHour { get; set; }

    /// <summary>
    /// New centres start active.
    /// </summary>
    [DbColumn(DataField.ManufacturingWorkCenterActive)]
    public bool IsActive { get; set; } = true;

    public WorkCenter CommitChanges() {
        BusinessDomain.DataAccessProvider.AddUpdateMfgWorkCenter(this);
        return this;
    }

    public static LazyListModel<WorkCenter> GetAll() {
        return BusinessDomain.DataAccessProvider.GetAllMfgWorkCenters<WorkCenter>();
    }

    /// <summary>Whether the centre may be deleted.</summary>
    public static DeletePermission RequestDelete(long id) {
        return BusinessDomain.DataAccessProvider.CanDeleteMfgWorkCenter(id);
    }

    public static void Delete(long id) {
        BusinessDomain.DataAccessProvider.DeleteMfgWorkCenter(id);
    }
}
