using Warehouse.Business.Geometry;

namespace Warehouse.Component.Printing
{
	public partial class DrawingProviderCairo
	{
		/// <summary>Fills the rectangle in the color: a form's lines.</summary>
		public void FillRectangle (RectangleD rect, ColorD color)
		{
			context.Save ();
			context.SetSourceRGBA (color.R, color.G, color.B, color.A);
			context.Rectangle (rect.X, rect.Y, rect.Width, rect.Height);
			context.Fill ();
			context.Restore ();
		}
	}
}
