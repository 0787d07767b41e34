namespace Warehouse.Component.Documenting
{
	/// <summary>Where text that doesn't fit its box is cut.</summary>
	public enum TextTrimming
	{
		None,
		Character,
		Word,
		EllipsisCharacter,
		EllipsisWord,
		EllipsisPath
	}
}
