/*
 * Holds the database column names, each prefixed "Ent", that EntityBase passes to its DbColumn
 * attributes; they must be constants to appear in attribute arguments.
 */
using Warehouse.Business;
using Warehouse.Business.Entities;

namespace Warehouse.Widgets {
	public class EntityBaseFields : XmlEntityFields {
		public const string EntityId = "EntEntityId";
		public const string ParentEntityId = "EntParentEntityId";
		public const string Type = "EntType";
		public const string Name = "EntName";
		public const string X = "EntX";
		public const string Y = "EntY";
		public const string Width = "EntWidth";
		public const string Height = "EntHeight";
		public const string Order = "EntOrder";
		public const string Icon = "EntIcon";
		public const string Color = "EntColor";
	}
}
