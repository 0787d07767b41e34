/*
 * A tree node in the report designer's field catalog. Each node carries its database fields as its
 * value, plus an optional table, a parent link and the ColumnSettings that describe it as a report
 * column. The main constructor links children to their parent and derives default settings from
 * the first field: filter type and logic, aggregation, and which kinds of aggregation the field's
 * data type allows. Equality compares the field sequence and the table only. Clone copies the
 * subtree with freshly derived settings, keeping only user filterability and cloned static
 * filters.
 */
using System;
using System.Collections.Generic;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Data;

namespace Warehouse.ReportDesigner
{
	[Serializable]
	internal sealed class FieldNode : TreeNodeBase<FieldNode, DbField[]>
	{
		private DbTable? table;

		private FieldNode parent;
		private FieldsSource parentSource;
		private ColumnSettings settings;

		public FieldNode()
			: this(DataFilterLabel.ItemOID, (DbField) DataField.ItemId) // Required for XML serialization
		{
		}

		public FieldNode(DataFilterLabel label, params DbField[] fields)
			: this(label, GetColumnName(fields), fields)
		{
		}

		public FieldNode(DataFilterLabel label, DbTable dbTable, params DbField[] fields)
			: this(label, GetColumnName(fields), fields, dbTable)
		{
		}

		public FieldNode(DataFilterLabel label, string label2, params DbField[] fields)
			: this(label, label2, fields, default(DbTable?))
		{
		}

		public FieldNode(string label, DbTable dbTable, params FieldNode[] children)
			: this(DataFilterLabel.ItemOID, label, null, dbTable, children)
		{
		}

		/// <summary>
		/// Every other constructor chains to this one.
		/// </summary>
		public FieldNode(DataFilterLabel label, string label2, DbField[] fields, DbTable? dbTable, params FieldNode[] childrenFields)
			: base(label2, fields, childrenFields)
		{
			table = dbTable;

			foreach (var child in childrenFields)
				child.parent = this;

			settings = new ColumnSettings
			{
				Visibility = VisibilityType.SelectableAndVisible,
				UserFilterable = true,
				UserOrderable = true
			};

			// A node without fields, such as a grouping node, gets an empty Fields array and none
			// of the type-derived settings, so its label, filter and aggregation settings stay at
			// their defaults.
			if (fields == null || fields.Length == 0)
			{
				settings.Fields = new DbField[0];
				return;
			}

			// The first entry of each list is the default, and only fields[0] decides the type,
			// logic, aggregation and data type, even for a node with several fields.
			settings.Type = ReportFieldCatalog.GetFilterTypesFor(fields[0])[0];
			settings.Logic = ReportFieldCatalog.GetFilterLogicsFor(settings.Type)[0];
			settings.Label = label;
			settings.Fields = fields;
			settings.Aggregation = BusinessDomain.DataAccessProvider.GetSqlHelper().GetAggregationType(fields[0]);
			// Set whenever the SQL helper reports an aggregation for the field.
			settings.ConstantAggregation = settings.Aggregation != AggregationType.None;

			var type = ReportProvider.GetDataFieldType(fields[0]);

			// numeric types are summable
			if (type == DataType.Int8
				|| type == DataType.Int16
				|| type == DataType.Int32
				|| type == DataType.Int64
				|| type == DataType.UInt8
				|| type == DataType.Double
				|| type == DataType.Money)
				settings.AllowNumericAggregation = true;

			// comparable types
			switch (type)
			{
				case DataType.Date:
				case DataType.Time:
				case DataType.TimeSpan:
				case DataType.Quantity:
				case DataType.Price:
				case DataType.Percent:
				case DataType.DateTime:
				case DataType.ZonedDateTime:
				case DataType.UtcDateTime:
				case DataType.Money:
					settings.AllowIdentityAggregation = true;
					break;
			}

			// identically comparable types
			switch (type)
			{
				case DataType.Boolean:
				case DataType.Guid:
				case DataType.Char:
				case DataType.Int8:
				case DataType.Int16:
				case DataType.Int32:
				case DataType.Int64:
				case DataType.UInt8:
				case DataType.Double:
				case DataType.DateTime:
				case DataType.Money:
					settings.AllowComparisonAggregation = true;
					break;
			}
		}

		public DbTable? GetTable()
		{
			return table;
		}

		public FieldNode GetParent()
		{
			return parent;
		}

		public FieldsSource GetParentSource()
		{
			return parentSource;
		}

		public void SetParentSource(FieldsSource parent)
		{
			parentSource = parent;
		}

		public ColumnSettings GetSettings()
		{
			return settings;
		}

		public void SetSettings(ColumnSettings settings)
		{
			this.settings = settings;
		}

		public FieldsSource GetRootSource()
		{
			// Walks up to the top node and returns that node's parentSource; a source set on an
			// inner node is never returned here.
			return parent == null ? parentSource : parent.GetRootSource();
		}

		private static string GetColumnName(DbField[] fields)
		{
			// A node without fields is named after the item-id column.
			if (fields == null || fields.Length == 0)
				return Translator.GetReportFieldColumnName((DbField) DataField.ItemId);

			return Translator.GetReportFieldColumnName(fields[0]);
		}

		/// <summary>
		/// The new node's settings are rebuilt by the constructor from the label, fields and table.
		/// Only UserFilterable and the cloned static filters are copied over, so other settings
		/// such as Index or Visibility return to their defaults, and parentSource is not copied.
		/// </summary>
		public override object Clone()
		{
			var newChildrenList = new List<FieldNode>();

			foreach (var child in children)
			{
				var newChild = (FieldNode) child.Clone();
				newChild.parent = this;
				newChildrenList.Add(newChild);
			}

			var newFilters = new List<StaticFilter>();
			foreach (var filter in settings.StaticFiltersCollection)
				newFilters.Add((StaticFilter) filter.Clone());

			return new FieldNode(settings.Label, name, value, table, newChildrenList.ToArray())
			{
				settings =
				{
					UserFilterable = settings.UserFilterable,
					StaticFiltersCollection = newFilters
				}
			};
		}

		/// <summary>
		/// Two nodes are equal when they are the same reference, or when they have the same number
		/// of fields, pairwise equal, and the same table (two null tables count as equal). Labels,
		/// names and all other settings are ignored.
		/// </summary>
		public static bool operator == (FieldNode first, FieldNode second)
		{
			if (ReferenceEquals(first, second))
				return true;

			if (ReferenceEquals(first, null) && !ReferenceEquals(second, null) || !ReferenceEquals(first, null) && ReferenceEquals(second, null))
				return false;

			var firstDbFields = first.GetSettings().Fields;
			var secondDbFields = second.GetSettings().Fields;

			if (firstDbFields.Length != secondDbFields.Length)
				return false;

			for (var i = 0; i < firstDbFields.Length; i++)
			{
				if (firstDbFields[i] != secondDbFields[i])
					return false;
			}

			if (first.table != second.table)
				return false;

			return true;
		}

		public static bool operator !=(FieldNode first, FieldNode second)
		{
			return !(first == second);
		}

		public override bool Equals(object other)
		{
			return this == (FieldNode) other;
		}

		/// <summary>
		/// The hash uses the table and the number of fields, which equality also compares, so two
		/// equal nodes hash alike.
		/// </summary>
		public override int GetHashCode()
		{
			unchecked
			{
				var hashCode = table.HasValue ? table.Value.GetHashCode() : 0;
				return (hashCode * 397) ^ (settings != null && settings.Fields != null ? settings.Fields.Length : 0);
			}
		}
	}
}
