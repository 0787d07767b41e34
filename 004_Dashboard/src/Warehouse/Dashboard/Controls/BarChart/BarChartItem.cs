using System;
using System.Globalization;
using System.Drawing;
using System.Reflection;
using System.ComponentModel;
using System.Collections;
using System.Runtime;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;

using Warehouse.Data;

using Warehouse.Component;
using Cairo;
using Color = Cairo.Color;

namespace Warehouse.Dashboard.Controls.BarChart
{
	/// <summary>
	/// One bar of the chart; weight changes are pushed to the owning collection's running total, so
	/// the total is only correct while items go through AttachToOwner.
	/// </summary>
	[Serializable()]
	[TypeConverter(typeof(BarChartItem.BarChartItemConverter))]
	[DesignTimeVisible(false)]
	[DefaultProperty("Text")]
	sealed class BarChartItem 
		: ICloneable, IComparable<BarChartItem>
	{
		private string text;
		private string toolTipText;
		private double weight;
		private float offset;
		private Color color;
		private object tag;

		private BarChartItemCollection owner;
		
		public BarChartItem (
			double weight = 10, Color color = default (Color), 
			string text = "", string toolTipText = "", float offset = 0)
		{
			this.weight = weight;
			this.color = color;
			this.text = text;
			this.toolTipText = toolTipText;
			this.offset = offset;
		}
		
		/// <summary>
		/// Gets or sets the text that will be drawn on the control.
		/// </summary>
		[Browsable (true)]
		[DefaultValue ("")]
		[Description ("The text that will be drawn on the control.")]
		public string Text {
			get {
				return text;
			}
			set {
				if (text != value) {
					text = value;
					OnTextOrTooltipChanged ();
				}
			}
		}

		/// <summary>
		/// Gets or sets the tooltip text that will be drawn in a tooltip when the slice is hovered over.
		/// </summary>
		[Browsable (true)]
		[DefaultValue ("")]
		[Description ("The text that will be placed in a tooltip when this slice is hovered over.")]
		public string ToolTipText {
			get {
				return toolTipText;
			}
			set {
				if (toolTipText != value) {
					toolTipText = value;
					OnTextOrTooltipChanged ();
				}
			}
		}

		/// <summary>
		/// Gets or sets the weight of this pie slice.
		/// </summary>
		[Browsable (true)]
		[DefaultValue (10)]
		[Description ("The weight of this slice.")]
		public double Weight {
			get {
				return weight;
			}
			set {
				if (Number.IsEqualTo (weight, value)) {
					return;
				}
				
				// The owner keeps a running sum, so only the difference is sent: weight 10 set to
				// 25 adds 15 rather than re-summing every item.
				var diff = value - weight;
				weight = value;
				OnValueChanged (diff);
				OnTotalChanged ();
			}
		}

		/// <summary>
		/// Gets the percentage of the pie that is made up by this wedge.
		/// </summary>
		/// <value>
		/// The percentage. This is a number between 0 and 1.
		/// </value>
		public double GetPercentage ()
		{
			if (owner == null) {
				throw new InvalidOperationException ("This slice must be added to a PieChart collection to calculate its percentage.");
			}
			
			// Share of the owner's total, between 0 and 1 while weights are non-negative: weight
			// 25 of total 100 gives 0.25; a zero total gives 0 instead of dividing by zero.
			return !Number.IsZero (owner.GetTotal ()) ? Weight / owner.GetTotal () : 0;
		}

		/// <summary>
		/// Gets or sets the offset (in pixels).
		/// </summary>
		/// <value>
		/// The offset.
		/// </value>
		[Browsable (true)]
		[DefaultValue (0)]
		[Description ("The offset of this slice from the center of the pie, in pixels.")]
		public float Offset {
			get {
				return offset;
			}
			set {
				if (offset == value) {
					return;
				}
				
				offset = value;
				OnTotalChanged ();
			}
		}

		/// <summary>
		/// Gets or sets the color of the slice.
		/// </summary>
		[Browsable (true)]
		[DefaultValue (typeof (System.Drawing.Color), "Color.Gray")]
		[Description ("The color of the slice.")]
		public Color Color {
			get {
				return color;
			}
			set {
				if (color.Equal (value)) {
					return;
				}
				
				color = value;
				// A color change is reported through the text path but flagged, so the owner can
				// tell it apart from a text or tooltip change.
				OnTextOrTooltipChanged (true);
			}
		}

		/// <summary>
		/// Gets a user-defined object that can be used to store additional information about the pie slice.
		/// </summary>
		public object GetTag ()
		{
			return tag;
		}
		
		/// <summary>
		/// Sets the tag object for this pie slice.
		/// </summary>
		public void SetTag (object tag)
		{
			this.tag = tag;
		}
		
		/// <summary>
		/// Gets the pie collection that this pie slice belongs to.
		/// </summary>
		public BarChartItemCollection GetOwner ()
		{
			return owner;
		}
		
		void OnTotalChanged ()
		{
			if (owner != null) {
				owner.RequestRedraw ();
			}
		}
		
		void OnTextOrTooltipChanged ()
		{
			OnTextOrTooltipChanged (false);
		}

		void OnTextOrTooltipChanged (bool colorChanged)
		{
			if (owner != null) {
				owner.NotifyChanged (colorChanged);
			}
		}

		internal void AttachToOwner (BarChartItemCollection owner)
		{
			// Moving straight from one owner to another is refused; attaching the same owner
			// again, or detaching with null, is allowed.
			if (this.owner != owner && this.owner != null && owner != null) {
				throw new InvalidOperationException ("This pie slice is already associated with another pie chart.");
			}
			
			// The weight is taken off the old owner's total before switching and added to the new
			// one after, so both totals stay consistent; with no owner either call does nothing.
			OnValueChanged (-Weight);
			this.owner = owner;
			OnValueChanged (Weight);
		}

		void OnValueChanged (double diff)
		{
			if (owner != null) {
				owner.Accumulate (diff);
			}
		}

		#region ICloneable Members

		public object Clone ()
		{
			// The copy carries no owner or tag, so it has to be attached again before
			// GetPercentage can be called.
			return new BarChartItem (Weight, Color, Text, ToolTipText, Offset);
		}

		#endregion

		#region IComparable<BarChartItem> Members

		public int CompareTo (BarChartItem other)
		{
			// Orders by weight alone; a null argument throws.
			return Weight.CompareTo (other.Weight);
		}

		#endregion

		#region Nested sealed BarChartItemConverter class

		/// <summary>
		/// A TypeConverter that is used to serialize BarChartItem items for the designer.
		/// </summary>
		public sealed class BarChartItemConverter : TypeConverter
		{
			public override bool CanConvertTo (ITypeDescriptorContext context, Type type)
			{
				if (type == typeof (InstanceDescriptor)) {
					return true;
				}
				return base.CanConvertTo (context, type);
			}
			
			public override object ConvertTo (ITypeDescriptorContext context, CultureInfo culture, object value, Type type)
			{
				if (type == null) {
					throw new ArgumentNullException ("type");
				}
				if (type == typeof (InstanceDescriptor) && value is BarChartItem) {

					BarChartItem item = (BarChartItem) value;
					ArrayList ctorArgs = new ArrayList ();

					ctorArgs.Add (item.Weight);
					ctorArgs.Add (item.Color);
					ctorArgs.Add (item.Text);
					ctorArgs.Add (item.ToolTipText);
					ctorArgs.Add (item.Offset);
					
					// The constructor argument types must match the order of ctorArgs above, or
					// GetConstructor finds nothing.
					return new InstanceDescriptor (value.GetType ().GetConstructor (new [] {
							typeof (double),
							typeof (Color),
							typeof (string),
							typeof (string),
							typeof (float)
						}), 
						ctorArgs
					);
				}
				return base.ConvertTo (context, culture, value, type);
			}
		}
		
		#endregion
	}
}
