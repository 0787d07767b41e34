namespace Warehouse.Data;

/// <summary>How a condition joins the conditions before it.</summary>
public enum ConditionCombineLogic
{
    And,
    Or,
    Nand,
    Nor
}
