/*
 * Exposes a widget's shaded rectangles and an event that signals when they change.
 */
using System;
using System.Collections.Generic;
using Gdk;

namespace MonoDevelop.Components.Docking
{
	public interface IShadedWidget
	{
		IEnumerable<Rectangle> GetShadedAreas ();

		event EventHandler AreasChanged;
	}
}
