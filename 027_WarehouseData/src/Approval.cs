namespace Warehouse.Data {
    /// <summary>
    /// ApprovalAction has no Pending because it records a decision. ApprovalStatus starts at
    /// Pending (0).
    /// </summary>
    public enum ApprovalAction { Approved, Rejected, Cancelled }
    public enum ApprovalStatus { Pending, Approved, Rejected, Cancelled }
    public enum AssetMovementStatus { Pending, Approved, Rejected, Waiting = Pending, Applied = Approved }
}
