using Warehouse.Component.Documenting;

namespace Warehouse.DocumentDesigner
{
	/// <summary>
	/// The form object creator a DesignScope puts in place while a form is designed. It makes the
	/// objects of the form creator; the designer's own items (PlaceholderTextBox, DesignTable,
	/// PictureElement, BarCodeElement ...) join it when their editors compile.
	/// </summary>
	public class FormObjectFactory : FormObjectCreator
	{
	}
}
