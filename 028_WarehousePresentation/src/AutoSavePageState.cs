using Warehouse.Business.Operations;

namespace Warehouse.Presentation
{
	/// <summary>
	/// What a work book page keeps of itself to be opened again: the name of its class and, for an
	/// operation page, the operation and whether it was read-only.
	/// </summary>
	public class AutoSavePageState
	{
		public string ClassName { get; set; }

		public Operation Operation { get; set; }

		public bool IsReadOnly { get; set; }
	}
}
