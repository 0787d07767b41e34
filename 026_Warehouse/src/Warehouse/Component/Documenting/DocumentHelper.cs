using Warehouse.Business.Geometry;
using System.Collections;
using System.Collections.Generic;
using Warehouse.Business.Documents;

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

		/// <summary>The fields the form fills in itself as it is drawn, by name.</summary>
		public static IDictionary Variables { get; } = new Hashtable {
			[Form.CurrentPageField] = "Current page",
			[Form.TotalPagesField] = "Total pages"
		};
	}
}
