// The namespace the date filters and chart settings import; nothing of it is called yet.
namespace Warehouse.Data.DateTimeExtensions;
