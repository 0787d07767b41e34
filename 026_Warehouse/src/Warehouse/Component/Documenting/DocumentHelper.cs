using Warehouse.Business.Geometry;

namespace Warehouse.Component.Documenting
{
	/// <summary>Measures and draws the text of form objects on the surface being drawn on.</summary>
	public interface IDrawingProvider
	{
		SizeD MeasureString (string text, ObjectFont font);
		void DrawString (RectangleD rect, string text, ColorD color, ObjectFont font, TextTrimming trimming, HorizontalAlignment alignment, bool wrap, bool clip);
	}

	public static partial class DocumentHelper
	{
		/// <summary>The surface form objects draw on now; a DrawingProviderCairo sets it while it lives.</summary>
		public static IDrawingProvider DrawingProvider { get; set; }

		/// <summary>Makes form objects from templates.</summary>
		public static FormObjectCreator FormObjectCreator { get; set; } = new FormObjectCreator ();
	}
}
