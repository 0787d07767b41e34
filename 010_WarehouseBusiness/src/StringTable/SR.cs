namespace Warehouse.Business.StringTable
{
	/// <summary>The texts the booking operation page's questions and warnings show (translation keys).</summary>
	public static class SR
	{
		public static class _Q
		{
			public const string Signal = "Warning";
			public const string Options = "Options";
			public const string ChangeLocationsProfileQ = "The {0} of the booking profile were changed:";
			public const string UpdateLocationsToBookingProfileQ = "Do you want to move the {0} to the room types of the booking profile?";
			public const string ChooseLocationSplit = "Choose the booking item to split.";
			public const string FailedToPerformOperation = "The operation could not be performed.";
			public const string NoDetailCanBeSplit = "No booking item can be split.";
			public const string NonSpecifiedAdjustmentDaily = "No booking item is longer than one day.";
			public const string NonSpecifiedAdjustmentHourly = "No booking item is longer than one hour.";
		}
	}
}
