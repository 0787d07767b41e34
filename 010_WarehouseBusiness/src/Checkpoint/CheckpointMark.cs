namespace Warehouse.Business.Checkpoint;

/// <summary>
/// One mark left on a sale at the exit: its status (exited, partial or incident), who left it
/// and when, the note, and on a partial exit what left.
/// </summary>
public sealed class CheckpointMark
{
    public string Status { get; set; } = string.Empty;
    public string User { get; set; } = string.Empty;
    public DateTime At { get; set; }
    public string Note { get; set; } = string.Empty;
    public List<CheckpointExitLine> Lines { get; set; } = new();
}
