/*
 * Tells a cost center from an area, numbered from 1.
 */
namespace Warehouse.Data;

public enum CostCenterKind { CostCenter = 1, Area = 2 }
