using System.Xml.Linq;
using Warehouse.Business.Geometry;
using Warehouse.Component.Printing;

namespace Warehouse.Component.Documenting
{
	/// <summary>A frame on a form: its objects one under another, with a line around them.</summary>
	public class BoxItem : FormDrawableContainer
	{
		public BoxItem ()
		{
		}

		public BoxItem (XElement element, BindableFieldsContainer fields) : base (element, fields)
		{
		}

		protected override void DrawContent (PointD start)
		{
			var frame = new RectangleD (start.X - Style.HPadding, start.Y - Style.VPadding, ActualSize.Width, ActualSize.Height);
			(DocumentHelper.DrawingProvider as DrawingProviderCairo)?.DrawRectangle (frame, Colors.Black);
			base.DrawContent (start);
		}

		public override object Clone ()
		{
			return CloneInto (new BoxItem ());
		}
	}
}
