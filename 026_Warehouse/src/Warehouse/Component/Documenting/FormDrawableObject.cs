using System.Xml.Linq;
using Warehouse.Business.Geometry;
using System;

namespace Warehouse.Component.Documenting
{
	/// <summary>
	/// A form object that takes room on the page: it works out its size for the width its parent
	/// offers, then draws itself at a point.
	/// </summary>
	public abstract partial class FormDrawableObject : FormObject
	{
		protected bool calculated;
		protected bool allocated;

		protected FormDrawableObject ()
		{
		}

		/// <summary>Takes the template element's style attribute.</summary>
		protected FormDrawableObject (XElement element)
		{
			Style.LoadFromString ((string) element.Attribute ("style"));
		}

		/// <summary>The page Form.Draw draws, and the corner of its room inside the margins: where objects are drawn is kept from there.</summary>
		internal static int drawingPage;
		/// <summary>Whether a form is being laid out, so an object is not rebuilt under it.</summary>
		protected internal static bool reAllocating;
		internal static PointD drawingOrigin;

		/// <summary>The pages the object was last drawn on.</summary>
		public PageDistribution Distribution { get; } = new PageDistribution ();

		/// <summary>Where the object was last drawn on its page, from the corner inside the page's margins.</summary>
		public PointD DrawLocation { get; protected set; }

		/// <summary>Whether the designer lets the user pick the object.</summary>
		public bool Selectable { get; set; } = true;

		/// <summary>The container that takes the object when it is put in <paramref name="container"/>: that container itself.</summary>
		public virtual FormDrawableContainer GetAllowedParent (FormDrawableContainer container)
		{
			return container;
		}

		/// <summary>The object, or the container it is in, that is a child of <paramref name="parent"/>; the object itself when none is.</summary>
		public FormDrawableObject GetParentBelow (FormDrawableContainer parent)
		{
			for (FormDrawableObject current = this; current != null; current = current.Parent)
				if (current.Parent == parent)
					return current;
			return this;
		}

		/// <summary>Binds the object to other values and has its size worked out again.</summary>
		public virtual void RefreshBoundFields (BindableFieldsContainer fields)
		{
			BindableFields = fields;
			QueueCalculateDown ();
		}

		/// <summary>Has the object, and the containers it is in, laid out again.</summary>
		public void QueueAllocate ()
		{
			QueueCalculateDown ();
			QueueAllocateDown ();
			for (FormDrawableContainer parent = Parent; parent != null; parent = parent.Parent)
				parent.allocated = false;
		}

		/// <summary>The size the object takes, paddings included, as last calculated.</summary>
		public SizeD ActualSize { get; protected set; }

		/// <summary>The size the object was last laid out in.</summary>
		public ObjectSize AllocatedSize { get; protected set; } = new ObjectSize ();

		/// <summary>The room inside the paddings.</summary>
		protected SizeD ContentSize => new SizeD (ActualSize.Width - 2 * Style.HPadding, ActualSize.Height - 2 * Style.VPadding);

		/// <summary>Marks the size as out of date, and so the sizes of the containers it is in; with children, theirs too.</summary>
		public virtual void QueueCalculateDown (bool children = false)
		{
			calculated = false;
			for (FormDrawableContainer parent = Parent; parent != null; parent = parent.Parent)
				parent.calculated = false;
		}

		/// <summary>Marks the layout as out of date; with children, theirs too.</summary>
		public virtual void QueueAllocateDown (bool children = false)
		{
			allocated = false;
		}

		/// <summary>Works out ActualSize in the room the parent offers and returns it.</summary>
		public SizeD CalculateSize (double parentWidth, double parentHeight)
		{
			double width = Style.Width ?? (Style.RelativeWidth.HasValue ? parentWidth * Style.RelativeWidth.Value / 100 : parentWidth);
			SizeD content = CalculateContentSize (width - 2 * Style.HPadding);
			double height = Style.Height ?? (Style.RelativeHeight.HasValue ? parentHeight * Style.RelativeHeight.Value / 100 : content.Height + 2 * Style.VPadding);
			ActualSize = new SizeD (width, height);
			AllocatedSize.Width = width;
			AllocatedSize.Height = height;
			calculated = allocated = true;
			return ActualSize;
		}

		protected abstract SizeD CalculateContentSize (double width);

		/// <summary>Draws the object with its top left corner at start, in its ActualSize: its background and border, then its content.</summary>
		public void Draw (PointD start)
		{
			DrawLocation = new PointD (start.X - drawingOrigin.X, start.Y - drawingOrigin.Y);
			Distribution.UpperRow = Distribution.LowerRow = drawingPage;
			if (DocumentHelper.DrawingProvider is Printing.DrawingProviderCairo cairo) {
				var room = new RectangleD (start, ActualSize);
				if (Style.BgColor.A > 0)
					cairo.FillRectangle (room, Style.BgColor);
				double b = Style.Border ?? 0;
				if (b > 0)
					foreach (RectangleD edge in new [] { new RectangleD (room.X, room.Y, room.Width, b), new RectangleD (room.X, room.Y + room.Height - b, room.Width, b),
						new RectangleD (room.X, room.Y, b, room.Height), new RectangleD (room.X + room.Width - b, room.Y, b, room.Height) })
						cairo.FillRectangle (edge, Style.BorderColor);
			}
			DrawContent (new PointD (start.X + Style.HPadding, start.Y + Style.VPadding));
		}

		/// <summary>Draws what is inside the paddings, from its top left corner.</summary>
		protected abstract void DrawContent (PointD start);

		/// <summary>
		/// The template element of the object, as its constructor from an element reads it: named after
		/// its kind (the nearest type of this namespace, so a designer's own item writes as the object it
		/// stands for), with its style attribute.
		/// </summary>
		public virtual XElement GetXmlElement ()
		{
			Type type = GetType ();
			while (type.Namespace != typeof (FormObject).Namespace)
				type = type.BaseType;
			var element = new XElement (type.Name);
			string style = Style.ToString ();
			if (style.Length > 0)
				element.SetAttributeValue ("style", style);
			return element;
		}
	}
}
