namespace Warehouse.Component.Documenting
{
	/// <summary>
	/// The size a form object asks for: a fixed width or height, or a share (in percent) of its
	/// parent's; unset ones take what the content needs.
	/// </summary>
	public class ObjectStyle
	{
		/// <summary>How a container places its children (Free: where each one says).</summary>
		public enum ChildDistribution
		{
			LeftToRight,
			TopToBottom,
			Table,
			Free
		}

		public double? Width { get; set; }
		public double? Height { get; set; }
		public double? RelativeWidth { get; set; }
		public double? RelativeHeight { get; set; }

		public ObjectStyle Clone ()
		{
			return (ObjectStyle) MemberwiseClone ();
		}
	}
}
