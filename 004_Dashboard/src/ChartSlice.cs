using System;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Drawing;
using System.Runtime.Serialization;


/// <summary>
/// Represents a data point on a "PieChart."
/// </summary>
[
	TypeConverter(typeof(ChartSlice.SliceConverter)),
	Serializable,
	DesignTimeVisible(false),
	DefaultProperty("Text")
]
internal sealed class ChartSlice : ICloneable, ISerializable, IComparable<ChartSlice>
{
	#region Fields (7) 

	private string label;
	private string tooltip;
	private double weight;
	private float explodeOffset;
	private Color color;
	private object tag;
	private ChartContext owner;

	#endregion Fields 

	
	#region Constructors (7) 

	/// <summary>
	/// Initializes a new instance of the Pie class.
	/// </summary>
	public ChartSlice() : this(10.0d)
	{ }

	/// <summary>
	/// Initializes a new instance of the Pie class with the specified weight.
	/// </summary>
	/// <param name="pieWeight">The weight of the pie piece.</param>
	public ChartSlice(double pieWeight) : this(pieWeight, Color.Gray)
	{ }

	/// <summary>
	/// Initializes a new instance of the Pie class with the given weight and color.
	/// </summary>
	/// <param name="pieWeight">The weight of the pie piece.</param>
	/// <param name="pieColor">The color of the pie piece.</param>
	public ChartSlice(double pieWeight, Color pieColor) : this(pieWeight, pieColor, string.Empty)
	{ }

	/// <summary>
	/// Initializes a new instance of the Pie class with the specified weight, color and text.
	/// </summary>
	/// <param name="pieWeight">The weight of the pie piece.</param>
	/// <param name="pieColor">The color of the pie piece.</param>
	/// <param name="pieText">The text of the pie piece</param>
	public ChartSlice(double pieWeight, Color pieColor, string pieText) : this(pieWeight, pieColor, pieText, string.Empty)
	{ }

	/// <summary>
	/// Initializes a new instance of the Pie class with the specified weight, color, text, and tooltip text.
	/// </summary>
	/// <param name="pieWeight">The weight of the pie piece.</param>
	/// <param name="pieColor">The color of the pie piece.</param>
	/// <param name="pieText">The value of the Text property.</param>
	/// <param name="tooltip">The text that will be placed in a tooltip when this data point is hovered over.</param>
	public ChartSlice(double pieWeight, Color pieColor, string pieText, string tooltip) : this(pieWeight, pieColor, pieText, tooltip, 0.0f)
	{ }
	
	/// <summary>
	/// Initializes a new instance of the Pie class with the specified weight, color, text, and offset.
	/// </summary>
	/// <param name="pieWeight">The weight of the pie piece.</param>
	/// <param name="pieColor">The color of the pie piece.</param>
	/// <param name="pieText">The value of the Text property.</param>
	/// <param name="tooltip">The text that will be placed in a tooltip when this data point is hovered over.</param>
	/// <param name="offset">The offset from the center of the pie, in pixels.</param>
	public ChartSlice(double pieWeight, Color pieColor, string pieText, string tooltip, float offset)
	{
		// Update properties
		weight = pieWeight;
		color = pieColor;
		label = pieText;
		this.tooltip = tooltip;
		explodeOffset = offset;
	}
	
	/// <summary>
	/// Serialization constructor.
	/// </summary>
	protected ChartSlice(SerializationInfo info, StreamingContext context)
	{
		// Deserialize
		DeserializeData(info, context);
	}

	#endregion Constructors 

	#region Properties (5) 

	/// <summary>
	/// Gets or sets the text that will be drawn on the control.
	/// </summary>
	[
		Browsable(true),
		DefaultValue(""),
		Description("The text that will be drawn on the control.")
	]
	public string Label
	{
		get
		{
			return label;
		}

		set
		{
			// Only update value and notify the chart if the value has actually changed
			if (label != value)
			{
				label = value;
				InvalidateOwner();
			}
		}
	}

	/// <summary>
	/// Gets or sets the text that will be placed in a tooltip when this slice is hovered over.
	/// </summary>
	[
		Browsable(true),
		DefaultValue(""),
		Description("The text that will be placed in a tooltip when this slice is hovered over.")
	]
	public string Tooltip
	{
		get
		{
			return tooltip;
		}

		set
		{
			// Only update value if value has actually changed
			if (tooltip != value)
			{
				tooltip = value;
				InvalidateOwner();
			}
		}
	}

	/// <summary>
	/// Gets or sets the weight of this slice.
	/// </summary>
	[
		Browsable(true),
		DefaultValue(10),
		Description("The weight of this slice.")
	]
	public double Weight
	{
		get
		{
			return weight;
		}
		set
		{
			// Only update value if value has actually changed
			if (weight != value)
			{
				// The running total is adjusted by the difference before the field changes, so it
				// stays equal to the sum of the weights. For example, changing 10 to 25 adds 15.
				AdjustOwnerTotal(value - weight);
				weight = value;
				RedrawOwner();
			}
		}
	}

	/// <summary>
	/// Gets the sum of the weights of all the slices on the pie chart.
	/// </summary>
	public double GetTotal()
	{
		// Make sure we have been added to a pie chart
		if (owner == null)
			throw new InvalidOperationException(ResourceStrings.GetString(-1829560313));

		return owner.Slices.GetTotal();
	}

	/// <summary>
	/// Gets the percentage of the pie that is taken up by this slice.
	/// </summary>
	public double GetPercentage()
	{
		// Make sure we have been added to a pie chart
		if (owner == null)
			throw new InvalidOperationException(ResourceStrings.GetString(-1829560226));

		// Make sure we do not calculate division by 0
		if (owner.Slices.GetTotal() == 0.0)
			return 0.0d;

		// Calculate and return the percentage of the total of all slices this slice represents
		return Weight / owner.Slices.GetTotal();
	}

	/// <summary>
	/// Gets or sets the offset of this slice from the center of the pie, in pixels.
	/// </summary>
	[
		Browsable(true),
		DefaultValue(0),
		Description("The offset of this slice from the center of the pie, in pixels.")
	]
	public float ExplodeOffset
	{
		get
		{
			return explodeOffset;
		}

		set
		{
			// Only update value and notify the chart if the value has actually changed
			if (explodeOffset != value)
			{
				explodeOffset = value;
				RedrawOwner();
			}
		}
	}

	/// <summary>
	/// Gets or sets the color of the slice.
	/// </summary>
	[
		Browsable(true),
		DefaultValue(typeof(Color), "Color.Gray"),
		Description("The color of the slice.")
	]
	public Color Color
	{
		get
		{
			return color;
		}

		set
		{
			// Only update value and notify the chart if the value has actually changed
			if (color != value)
			{
				color = value;
				// Colour changes pass true to the layout invalidation, while label and tooltip
				// changes pass false.
				InvalidateOwner(true);
			}
		}
	}

	#endregion Properties 


	#region Methods (12) 

	/// <summary>
	/// Gets the user data object associated with this pie.
	/// </summary>
	/// <returns>The user data object.</returns>
	public object GetTag()
	{
		return tag;
	}
	
	/// <summary>
	/// Sets the user data object associated with this pie.
	/// </summary>
	/// <param name="data">The new user data object.</param>
	public void SetTag(object data)
	{
		tag = data;
	}

	private void RedrawOwner()
	{
		// Update the containing pie chart's state
		if (owner != null)
		{ 
			owner.RequestRedraw();
		}
	}

	private void InvalidateOwner()
	{
		// Delegate to new overload
		InvalidateOwner(false);
	}

	private void InvalidateOwner(bool requiredisplaychange)
	{
		// Update the containing pie chart's state
		if (owner != null)
		{ owner.InvalidateLayout(requiredisplaychange); }
	}

	/// <summary>
	/// A slice belongs to at most one chart. Passing null detaches it, passing a different chart
	/// while it is attached throws, and passing its current chart leaves the total unchanged.
	/// </summary>
	internal void SetOwner(ChartContext pie)
	{
		// A slice belonging to another pie chart has to be removed from it first
		if (owner != pie && owner != null && pie != null)
			throw new InvalidOperationException(ResourceStrings.GetString(-1829559815));

		// Move the weight from the previous chart total to the new one
		AdjustOwnerTotal(-Weight);
		// The order is subtract, reassign, add. The weight leaves the old chart's total and enters
		// the new one. Attaching again to the same chart subtracts and re-adds, so the weight is
		// counted once.
		owner = pie;
		AdjustOwnerTotal(Weight);
	}

	private void AdjustOwnerTotal(double change)
	{
		if (owner != null)
		{
			owner.Slices.AddToTotal(change);
		}
	}

	void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
	{
		// Call inlinable protected method
		SerializeData(info, context);
	}
	
	/// <summary>
	/// Serializes this instance.
	/// </summary>
	protected void SerializeData(SerializationInfo info, StreamingContext context)
	{
		// An empty or null label or tooltip is not written. After deserialization the field stays
		// null, because the serialization constructor sets no defaults.
		if (!string.IsNullOrEmpty(Label))
			info.AddValue(ResourceStrings.GetString(-1829560007), label);
		if (!string.IsNullOrEmpty(Tooltip))
			info.AddValue(ResourceStrings.GetString(-1829560058), tooltip);
		
		info.AddValue(ResourceStrings.GetString(-1829560044), weight);
		info.AddValue(ResourceStrings.GetString(-1829559961), explodeOffset);
		info.AddValue(ResourceStrings.GetString(-1829559950), color);
	}

	/// <summary>
	/// Deserializes the specified instance.
	/// </summary>
	protected void DeserializeData(SerializationInfo info, StreamingContext context)
	{
		// Entries are matched by name, so their order does not matter and unknown names are
		// ignored. The owner is still null here, so the setters notify no chart and change no
		// total.
		SerializationInfoEnumerator sie = info.GetEnumerator();			
		while (sie.MoveNext())
		{
			SerializationEntry se = sie.Current;
			string name = se.Name;
			
			if (name == ResourceStrings.GetString(-1829560007))
				Label = info.GetString(se.Name);
			else if (name == ResourceStrings.GetString(-1829560058))
				Tooltip = info.GetString(se.Name);
			else if (name == ResourceStrings.GetString(-1829560044))
				Weight = info.GetDouble(se.Name);
			else if (name == ResourceStrings.GetString(-1829559961))
				ExplodeOffset = info.GetSingle(se.Name);
			else if (name == ResourceStrings.GetString(-1829559950))
				Color = (Color)se.Value;
		}
	}

	/// <summary>
	/// Clones this instance.
	/// </summary>
	public object Clone()
	{
		// Only the weight, colour, texts and offset are copied. The tag and owner are not, so the
		// clone starts detached and can be added to any chart.
		return new ChartSlice(Weight, Color, Label, Tooltip, ExplodeOffset);
	}

	/// <summary>
	/// Determines the sort order of this slice and the slice specified.
	/// </summary>
	/// <param name="other">The slice to compare.</param>
	/// <returns>A value less than zero if this slice weighs less than the specified slice, 0 if they are the same, or a value greater than zero if this is greater.</returns>
	public int CompareTo(ChartSlice other)
	{
		// Slices sort by ascending weight, and Double.CompareTo puts NaN before every number. The
		// other slice must not be null.
		return Weight.CompareTo(other.Weight);
	}
	#endregion Methods

	#region Nested Classes (1) 

	/// <summary>
	/// Provides a custom type converter for the Pie class.
	/// </summary>
	public sealed class SliceConverter : TypeConverter
	{
		#region Constructors (1) 

		/// <summary>
		/// Initializes a new instance of the SliceConverter class.
		/// </summary>
		public SliceConverter()
		{ }

		#endregion Constructors 


		#region Methods (2) 

		/// <summary>
		/// Determines whether the specified type can be converted to another type using the specified context.
		/// </summary>
		/// <param name="context">A description of the context (set of properties and values) that is associated with this type converter.</param>
		/// <param name="targetType">The type to convert to.</param>
		/// <returns>true if this converter can perform the specified conversion; Otherwise, false.</returns>
		public override bool CanConvertTo(ITypeDescriptorContext context, Type targetType)
		{
			// An InstanceDescriptor lets the designer write a call to the five-argument
			// constructor.
			if (targetType == typeof(InstanceDescriptor))
				return true;
			return base.CanConvertTo(context, targetType);
		}

		/// <summary>
		/// Converts the specified value to another type using the specified context and culture information.
		/// </summary>
		/// <param name="context">Description of the context that is associated with this type converter.</param>
		/// <param name="culture">The CultureInfo to use in conversion of the value.</param>
		/// <param name="value">The slice value to convert.</param>
		/// <param name="targetType">The type to convert to.</param>
		/// <returns>An instance descriptor if conversion succeeds.</returns>
		/// <exception cref="ArgumentNullException">If targetType is a null reference.</exception>
		public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type targetType)
		{
			// Make sure we have a target type
			if (targetType == null)
				throw new ArgumentNullException(ResourceStrings.GetString(-1829560262));

			// Convert to an instance descriptor
			if (targetType == typeof(InstanceDescriptor) && value is ChartSlice)
			{
				ChartSlice pd = (ChartSlice)value;
				
				// The value order must match the constructor parameters: double, Color, string,
				// string, float. The tag is not included.
				System.Collections.ArrayList arrlist = new System.Collections.ArrayList();
				arrlist.Add(pd.Weight);
				arrlist.Add(pd.Color);
				arrlist.Add(pd.Label);
				arrlist.Add(pd.Tooltip);
				arrlist.Add(pd.ExplodeOffset);
				return new InstanceDescriptor(
					pd.GetType().GetConstructor(new Type[] { typeof(double), typeof(Color), typeof(string), typeof(string), typeof(float) }), arrlist
				);
			}
			return base.ConvertTo(context, culture, value, targetType);
		}

		#endregion Methods 
	}

	#endregion Nested Classes 
}
