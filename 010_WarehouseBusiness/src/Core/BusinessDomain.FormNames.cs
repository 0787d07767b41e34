namespace Warehouse.Business
{
	public static partial class BusinessDomain
	{
		/// <summary>The names of the printed forms that documents are made in.</summary>
		public static class FormNames
		{
			public const string BookingBill = "BookingBill";
			public const string BookingConfirmation = "BookingConfirmation";
		}
	}
}
