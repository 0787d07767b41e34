using System.Xml.Linq;

namespace Warehouse.Component.Documenting
{
	/// <summary>Objects one under another.</summary>
	public class VBox : FormDrawableContainer
	{
		public VBox ()
		{
		}

		public VBox (XElement element, BindableFieldsContainer fields) : base (element, fields)
		{
		}

		public override object Clone ()
		{
			return CloneInto (new VBox ());
		}
	}
}
