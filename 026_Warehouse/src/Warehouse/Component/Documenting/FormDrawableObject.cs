using Warehouse.Business.Geometry;

namespace Warehouse.Component.Documenting
{
	/// <summary>
	/// A form object that takes room on the page: it works out its size for the width its parent
	/// offers, then draws itself at a point.
	/// </summary>
	public abstract class FormDrawableObject : FormObject
	{
		protected bool calculated;
		protected bool allocated;

		public ObjectStyle Style { get; set; } = new ObjectStyle ();

		/// <summary>The size the object's content needs, as last calculated.</summary>
		public SizeD ActualSize { get; protected set; }

		/// <summary>The size the object was last laid out in.</summary>
		public ObjectSize AllocatedSize { get; protected set; } = new ObjectSize ();

		/// <summary>Marks the size as out of date; with children, theirs too.</summary>
		public virtual void QueueCalculateDown (bool children = false)
		{
			calculated = false;
		}

		/// <summary>Marks the layout as out of date; with children, theirs too.</summary>
		public virtual void QueueAllocateDown (bool children = false)
		{
			allocated = false;
		}

		/// <summary>Works out ActualSize for the width the parent offers and returns it.</summary>
		public SizeD CalculateSize (double parentWidth, double parentHeight)
		{
			double width = Style.Width ?? (Style.RelativeWidth.HasValue ? parentWidth * Style.RelativeWidth.Value / 100 : parentWidth);
			SizeD content = CalculateContentSize (width);
			double height = Style.Height ?? (Style.RelativeHeight.HasValue ? parentHeight * Style.RelativeHeight.Value / 100 : content.Height);
			ActualSize = new SizeD (width, height);
			AllocatedSize.Width = width;
			AllocatedSize.Height = height;
			calculated = allocated = true;
			return ActualSize;
		}

		protected abstract SizeD CalculateContentSize (double width);

		/// <summary>Draws the object with its top left corner at start, in its ActualSize.</summary>
		public abstract void Draw (PointD start);
	}
}
