using Warehouse.Data;

namespace Warehouse.Business.Entities
{
	/// <summary>
	/// The columns a restaurant order's properties give the reports: the guests it was served for
	/// (its TouchScreenPeopleNumber property) and the business day it falls on.
	/// </summary>
	public static class RestaurantOrderProperty
	{
		public const string NumberOfPersonsKey = "TouchScreenPeopleNumber";

		public static DbField NumberOfPersons { get; } = new DbField (DataField.NotSet, "NumberOfPersons");
		public static DbField BusinessDate { get; } = new DbField (DataField.NotSet, "BusinessDate");
	}
}
