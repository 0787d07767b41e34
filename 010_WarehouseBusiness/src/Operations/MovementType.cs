namespace Warehouse.Business.Operations
{
	/// <summary>The way a detail moves stock: the sign it is stored with.</summary>
	public enum MovementType
	{
		Out = -1,
		None = 0,
		In = 1
	}
}
