namespace Warehouse.Business.Hr;

using Warehouse.Data;
using Warehouse.Data.Model;

/// <summary>
/// One leave type the company can grant. A leave is always one of these — see
/// <see cref="Leave.LeaveTypeId"/>.
/// </summary>
public class LeaveType
{
    /// <summary>
    /// An Id of -1 marks a leave type not yet saved.
    /// </summary>
    private long id = -1;

    [DbColumn(DataField.HrLeaveTypeId)]
    public long Id { get => id; set => id = value; }

    [DbColumn(DataField.HrLeaveTypeCode, 50)]
    public string Code { get; set; } = string.Empty;

    [DbColumn(DataField.HrLeaveTypeName, 255)]
    public string Name { get; set; } = string.Empty;

    [DbColumn(DataField.HrLeaveTypeIsPaid)]
    public bool IsPaid { get; set; } = true;

    [DbColumn(DataField.HrLeaveTypeCountsAsVacation)]
    public bool CountsAsVacation { get; set; }

    [DbColumn(DataField.HrLeaveTypeIsActive)]
    public bool IsActive { get; set; } = true;

    /// <summary>
    /// The data provider chooses between insert and update for this leave type.
    /// </summary>
    public LeaveType CommitChanges()
    {
        BusinessDomain.DataAccessProvider.AddUpdateHrLeaveType(this);
        return this;
    }

    public static LazyListModel<LeaveType> GetAll()
        => BusinessDomain.DataAccessProvider.GetAllHrLeaveTypes<LeaveType>();

    /// <summary>May this leave type be deleted?</summary>
    public static DeletePermission RequestDelete(long id)
        => BusinessDomain.DataAccessProvider.CanDeleteHrLeaveType(id);

    /// <summary>
    /// Deletes a leave type — check <see cref="RequestDelete(long)"/> first.
    /// </summary>
    public static void Delete(long id)
        => BusinessDomain.DataAccessProvider.DeleteHrLeaveType(id);
}
