/*
 * A binding that supplies no widget and rebuilds nothing, so DrawableObjectPage hides its first
 * tab.
 */
using Warehouse.Component.Documenting;
using Warehouse.DocumentDesigner;

sealed class NullEditor:ComponentBinding<FormDrawableObject>
{
	public NullEditor()
	{
		
	}
	
	public override Gtk.Widget GetWidget()
	{
		return null;
	}

	public override void Rebuild()
	{
	}
}
