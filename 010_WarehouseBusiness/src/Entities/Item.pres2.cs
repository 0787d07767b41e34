namespace Warehouse.Business.Entities
{
	public partial class Item
	{
		public enum ErrorCodes
		{
			NameIsEmpty,
			NameAlreadyExists,
			IdIsEmpty,
			BarcodeDuplication,
			BarcodeLength,
			MeasureIsEmpty
		}
	}
}
