namespace Warehouse.Component.Documenting
{
	/// <summary>The size a form object was given when it was laid out; unset before that.</summary>
	public class ObjectSize
	{
		public double? Width { get; set; }
		public double? Height { get; set; }

		public double WidthValue => Width ?? 0;
		public double HeightValue => Height ?? 0;
	}
}
