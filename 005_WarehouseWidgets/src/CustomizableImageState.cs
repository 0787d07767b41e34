/*
 * Lists the states of a customizable image, from none through default and custom to slide show.
 */
namespace Warehouse.Widgets
{
	public enum CustomizableImageState
	{
		None,
		Default,
		Custom,
		SlideShow
	}
}
