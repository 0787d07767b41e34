/*
 * Holds the pie visualizer's persisted options: the columns to group by and sum, the tilt, the
 * slice cap, and the legend's width and position. Each setter returns early when the new value
 * equals the stored one. Otherwise it stores the value and sets the inherited isDirty flag, so
 * only real changes mark the settings as modified. PieVisualizer.Initialize reads these values and
 * passes them to its chart and legend.
 */
using System;
using System.Xml.Serialization;
using Warehouse.Data;
using Warehouse.Business;
using Warehouse.Business.Geometry;
using Warehouse.Presentation.Visualization;

namespace Warehouse.Dashboard.Visualization {
    public class PieVisualizerSettings : VisualizerSettingsBase {
        
        private DbField         groupByColumn;
        private DbField         sumColumn;
        /// <summary>
        /// Default tilt, which PieVisualizer passes to the chart's SetTiltAngle.
        /// </summary>
        private Double          inclination     = 1.4137166566647041d;
        /// <summary>
        /// Defaults to the largest Int32, so the group cap given to SetMaxGroups is effectively
        /// unlimited.
        /// </summary>
        private Int32           maxSlices       = Int32.MaxValue;
        private Int32           itemWidth       = 130;
        private WidgetPosition  legendPostion   = WidgetPosition.Left;

        public PieVisualizerSettings() {

        }

        public DbField GroupByColumn {
            set {
                if (this.groupByColumn == value)
                    return;
                this.groupByColumn = value;
                // The inherited dirty flag is set only after the stored value has actually
                // changed.
                this.isDirty = true;
            }
            get { return this.groupByColumn; }
        }

        public DbField SumColumn {
            set {
                if (this.sumColumn == value)
                    return;
                this.sumColumn = value;
                this.isDirty = true;
            }
            get { return this.sumColumn; }
        }

        public Double Inclination {
            set {
                if (this.inclination == value)
                    return;
                this.inclination = value;
                this.isDirty = true;
            }
            get { return this.inclination; }
        }

        public Int32 MaxSlices {
            set {
                if (this.maxSlices == value)
                    return;
                this.maxSlices = value;
                this.isDirty = true;
            }
            get { return this.maxSlices; }
        }

        public Int32 LegendItemWidth {
            set {
                if (this.itemWidth == value)
                    return;
                this.itemWidth = value;
                this.isDirty = true;
            }
            get { return this.itemWidth; }
        }

        /// <summary>
        /// The backing field is spelled legendPostion, and this property is its only accessor.
        /// </summary>
        public WidgetPosition LegendPosition {
            set {
                if (this.legendPostion == value)
                    return;
                this.legendPostion = value;
                this.isDirty = true;
            }
            get { return this.legendPostion; }
        }

        #region ICloneable

        /// <summary>
        /// MemberwiseClone makes a shallow copy, so the clone and the original share the same
        /// DbField instances and also copy the isDirty state.
        /// </summary>
        public override Object Clone() {
            return base.MemberwiseClone();
        }

        #endregion
        
    }
}
