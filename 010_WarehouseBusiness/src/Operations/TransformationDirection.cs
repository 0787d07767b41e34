namespace Warehouse.Business.Operations
{
	/// <summary>
	/// How another operation is related to an operation by a transformation: one it was made from
	/// (Source), one made from it (Child), or both.
	/// </summary>
	public enum TransformationDirection
	{
		Source,
		Child,
		Both,
		/// <summary>The transformations that made the operation, under the name its document exporters give them.</summary>
		Backward = Source,
		/// <summary>The operation's sources and children under the names the related documents chooser gives them.</summary>
		FromTarget = Source,
		Target = Child
	}
}
