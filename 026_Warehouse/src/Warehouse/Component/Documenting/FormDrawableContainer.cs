using System.Linq;
using Warehouse.Business.Geometry;
using Warehouse.Data.DataBinding;

namespace Warehouse.Component.Documenting
{
	/// <summary>A form object holding others, placed one under another or side by side.</summary>
	public abstract class FormDrawableContainer : FormDrawableObject
	{
		public BindList<FormObject> Children { get; } = new BindList<FormObject> ();

		public ObjectStyle.ChildDistribution ChildDistribution { get; set; } = ObjectStyle.ChildDistribution.TopToBottom;

		public void Add (FormObject child)
		{
			child.Parent = this;
			Children.Add (child);
		}

		public override void QueueCalculateDown (bool children = false)
		{
			base.QueueCalculateDown (children);
			if (children)
				foreach (FormDrawableObject child in DrawableChildren)
					child.QueueCalculateDown (true);
		}

		public override void QueueAllocateDown (bool children = false)
		{
			base.QueueAllocateDown (children);
			if (children)
				foreach (FormDrawableObject child in DrawableChildren)
					child.QueueAllocateDown (true);
		}

		/// <summary>Marks the placement of every object below as out of date, so pages are split again.</summary>
		public void QueueRedistributeDown ()
		{
			QueueAllocateDown (true);
		}

		protected System.Collections.Generic.IEnumerable<FormDrawableObject> DrawableChildren => Children.OfType<FormDrawableObject> ();

		protected override SizeD CalculateContentSize (double width)
		{
			if (ChildDistribution != ObjectStyle.ChildDistribution.LeftToRight)
				return new SizeD (width, DrawableChildren.Sum (c => c.CalculateSize (width, 0).Height));

			// side by side: fixed widths first, the rest share what is left
			FormDrawableObject [] children = DrawableChildren.ToArray ();
			double fixedWidth = children.Where (c => c.Style.Width.HasValue).Sum (c => c.Style.Width.Value);
			int free = children.Count (c => !c.Style.Width.HasValue);
			double share = free > 0 ? (width - fixedWidth) / free : 0;
			double height = 0;
			foreach (FormDrawableObject child in children)
				height = System.Math.Max (height, child.CalculateSize (child.Style.Width.HasValue ? width : share, 0).Height);
			return new SizeD (width, height);
		}

		public override void Draw (PointD start)
		{
			PointD point = start;
			foreach (FormDrawableObject child in DrawableChildren) {
				child.Draw (point);
				if (ChildDistribution == ObjectStyle.ChildDistribution.LeftToRight)
					point.X += child.ActualSize.Width;
				else
					point.Y += child.ActualSize.Height;
			}
		}
	}
}
