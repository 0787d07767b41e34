/*
 * Tracks the current table and id of a walk over records, along with a finished flag and a
 * starting tick count. SaveLastState copies the current pair into the Last fields, and
 * RollbackLastState copies it back, so a caller can undo an advance that failed.
 */
namespace Warehouse.Sync.Common;

public class EnumerationCursor
{
    private string _currentTable;
    private string _currentId;
    private bool _finished;
    private long _initialTickCount;

    private string _lastTable;
    private string _lastId;


    public EnumerationCursor()
    {
    }

    public string CurrentTable
    {
        get => _currentTable;
        set => _currentTable = value;
    }

    public string CurrentId
    {
        get => _currentId;
        set => _currentId = value;
    }

    public bool Finished
    {
        get => _finished;
        set => _finished = value;
    }

    public long InitialTickCount
    {
        get => _initialTickCount;
        set => _initialTickCount = value;
    }

    public string LastTable
    {
        get => _lastTable;
        set => _lastTable = value;
    }

    public string LastId
    {
        get => _lastId;
        set => _lastId = value;
    }

    public void SaveLastState()
    {
        this.LastTable = this.CurrentTable;
        this.LastId = this.CurrentId;
    }

    /// <summary>
    /// If SaveLastState was never called, both current values are reset to null.
    /// </summary>
    public void RollbackLastState()
    {
        this.CurrentTable = this.LastTable;
        this.CurrentId = this.LastId;
    }
}
