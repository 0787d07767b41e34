using Mono.Addins;
using Warehouse.Data;

namespace Warehouse.Presentation
{
	/// <summary>
	/// Chooses the picture of an entity of its table, registered at /Warehouse/Presentation/ImageSelector
	/// and asked by <see cref="FormHelper.SelectImage"/>: given the picture set now (the position of
	/// one of the entity's stored images, or a file), it answers the one chosen.
	/// </summary>
	[TypeExtensionPoint ("/Warehouse/Presentation/ImageSelector")]
	public interface IImageSelector
	{
		DbTable SupportedType { get; }
		string SelectImage (long entityId, string picture);
	}
}
