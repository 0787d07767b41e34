/*
 * Extends the base entity fields with a DatabaseName key, the same string EntityCache queries by.
 */
namespace Warehouse.TouchScreen
{
	using Warehouse.Widgets;

	public class EntityFields : EntityBaseFields 
	{
		public const string DatabaseName = "DatabaseName";
	}
}
