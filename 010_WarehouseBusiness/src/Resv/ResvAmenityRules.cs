namespace Warehouse.Business.Resv;
