/*
 * Transition effects for a slide show: none, cross-fade, or fade out then fade in.
 */
namespace Warehouse.Widgets
{
	public enum SlideShowEffect
	{
		None,
		CrossFade,
		FadeOutFadeIn
	}
}
