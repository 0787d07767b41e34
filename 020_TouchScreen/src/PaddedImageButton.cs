/*
 * A CustomDrawButton whose picture is loaded from the path that StringDecoder.Decode returns, with
 * 20-unit margins on every side and the default text-fit mode.
 */
using Warehouse.Component;
using Warehouse.Presentation;
using Warehouse.Widgets.CustomDraw;

internal sealed class PaddedImageButton : CustomDrawButton
{
	#region Constructors

	public PaddedImageButton(object parent)
		: base(parent, null, FormHelper.LoadImage(StringDecoder.Decode(-56697693)).Pixbuf, -1, true)
	{
		this.ContentMargins = new Warehouse.Business.Geometry.MarginsD(20, 20, 20, 20);
		this.TextFitType = default(PangoTextSizeMeasurementCache.TextFitType);
	}

	#endregion
}
