namespace Warehouse.Data.SQL;

/// <summary>One column of a select: its expression (with its alias) and whether the result hides it.</summary>
public class SelectColumnInfo
{
    public SelectColumnInfo(string expression)
    {
        Expression = expression;
    }

    public string Expression { get; }

    public bool IsHidden { get; set; }
}
