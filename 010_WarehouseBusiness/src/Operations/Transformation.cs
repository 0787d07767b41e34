namespace Warehouse.Business.Operations
{
	/// <summary>
	/// A transformation of the goods of one operation into those of another, known by its id.
	/// </summary>
	public class Transformation
	{
		public long Id { get; set; } = -1;
	}
}
