using System.Xml.Linq;

namespace Warehouse.Component.Documenting
{
	/// <summary>Objects side by side.</summary>
	public class HBox : FormDrawableContainer
	{
		public HBox ()
		{
			ChildDistribution = ObjectStyle.ChildDistribution.LeftToRight;
		}

		public HBox (XElement element, BindableFieldsContainer fields) : base (element, fields)
		{
			ChildDistribution = ObjectStyle.ChildDistribution.LeftToRight;
		}

		public override object Clone ()
		{
			return CloneInto (new HBox ());
		}
	}
}
