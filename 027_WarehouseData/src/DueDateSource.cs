/*
 * Where a due date comes from; None is the value 3.
 */
namespace Warehouse.Data;

public enum DueDateSource { Document = 0, Contract = 1, Partner = 2, None = 3 }
