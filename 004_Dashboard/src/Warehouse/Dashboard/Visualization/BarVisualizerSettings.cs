/*
 * Holds a bar chart panel's choices for BarVisualizer to read in Initialize: grouping column,
 * value columns, date grouping and overlap units, rotations, item layout and legend. Each setter
 * sets the inherited isDirty flag only when the new value differs from the stored one.
 */
using System;
using System.Linq.Expressions;

using Warehouse.Data;

using Warehouse.Business;
using Warehouse.Business.Geometry;
using Warehouse.Presentation.Visualization;
using Warehouse.Dashboard.Controls.BarChart;

namespace Warehouse.Dashboard.Visualization
{
	public class BarVisualizerSettings: VisualizerSettingsBase
	{
		DbField groupColumn;
		DbField [] valueColumns;
		DateUnits groupByUnit;
		/// <summary>
		/// Defaults when never set: overlap by year, both rotations π/8 (about 0.39), and legend
		/// items 130 wide at the bottom. The remaining fields start at their type defaults.
		/// </summary>
		DateUnits overlapBy = DateUnits.Year;
		double horizontalRotation = Math.PI / 8;
		double verticalRotation = Math.PI / 8;
		ItemGroupTypes itemGroupTypes;
		ItemDistributionTypes itemDistributionType;
		int legendItemWidth = 130;
		WidgetPosition legendPosition = WidgetPosition.Bottom;

		public DbField GroupColumn {
			get {
				return groupColumn;
			}
			set {
				if (groupColumn == value) {
					return;
				}
				groupColumn = value;
				isDirty = true;
			}
		}

		/// <summary>
		/// Compared by reference: changing an element of the existing array does not mark the
		/// settings dirty.
		/// </summary>
		public DbField [] ValueColumns {
			get {
				return valueColumns;
			}
			set {
				if (valueColumns == value) {
					return;
				}
				valueColumns = value;
				isDirty = true;
			}
		}

		public DateUnits GroupByUnit {
			get {
				return groupByUnit;
			}
			set {
				if (groupByUnit == value) {
					return;
				}
				groupByUnit = value;
				isDirty = true;
			}
		}

		public DateUnits OverlapBy {
			get {
				return overlapBy;
			}
			set {
				if (overlapBy == value) {
					return;
				}
				overlapBy = value;
				isDirty = true;
			}
		}

		/// <summary>
		/// Exact double comparison, so even a tiny difference counts as a change and sets isDirty.
		/// </summary>
		public double HorizontalRotation {
			get {
				return horizontalRotation;
			}
			set {
				if (horizontalRotation == value) {
					return;
				}
				horizontalRotation = value;
				isDirty = true;
			}
		}

		public double VerticalRotation {
			get {
				return verticalRotation;
			}
			set {
				if (verticalRotation == value) {
					return;
				}
				verticalRotation = value;
				isDirty = true;
			}
		}

		public ItemGroupTypes ItemGroupType {
			get {
				return itemGroupTypes;
			}
			set {
				if (itemGroupTypes == value) {
					return;
				}
				itemGroupTypes = value;
				isDirty = true;
			}
		}

		public ItemDistributionTypes ItemDistributionType {
			get {
				return itemDistributionType;
			}
			set {
				if (itemDistributionType == value) {
					return;
				}
				itemDistributionType = value;
				isDirty = true;
			}
		}

		public int LegendItemWidth {
			get {
				return legendItemWidth;
			}
			set {
				if (legendItemWidth == value) {
					return;
				}
				legendItemWidth = value;
				isDirty = true;
			}
		}

		public WidgetPosition LegendPosition {
			get {
				return legendPosition;
			}
			set {
				if (legendPosition == value) {
					return;
				}
				legendPosition = value;
				isDirty = true;
			}
		}

		/// <summary>
		/// MemberwiseClone is shallow: the clone shares the ValueColumns array with this instance
		/// and also copies isDirty.
		/// </summary>
		public override object Clone ()
		{
			return this.MemberwiseClone ();
		}
	}
}
