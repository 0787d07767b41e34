namespace Warehouse.Data;
