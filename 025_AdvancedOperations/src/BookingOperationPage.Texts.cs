/// <summary>The texts of the booking operation page's questions and warnings (translation keys), its picture and format names.</summary>
internal static partial class Strings
{
	public const string TIME_FORMAT = "HH:mm";
	public const string CONFIRM_QUESTION = "Icons.Question32.png";
	public const string ARRIVAL_CONTEXT = "Booking arrival";
	public const string LOCATION_TYPE_CONTEXT = "Booking location type";
	public const string PAST_ARRIVAL_DATE = "The arrival date is in the past.";
	public const string PAST_ARRIVAL_DETAILS = "Do you want to keep it?";
	public const string ARRIVAL_AFTERSTAY_CHECK_TIME = "The arrival is after the end of the stay.";
	public const string ARRIVAL_BEFORE_CURRENT_CHECK_TIME = "The arrival is before the current time.";
	public const string DEPARTURE_BEFORE_ARRIVAL_TIME = "The departure is before the arrival.";
	public const string WRONG_DEPARTURE_CHECK_TIME = "Please check the departure time.";
	public const string STAY_BEFORE_ARRIVAL_TIME = "The stay is longer than the booking profile allows.";
	public const string TOO_LITTLED_PERIOD_CHECK_TIME = "Please check the arrival and departure times.";
	public const string CONFIRM_ADD_LOCATION_TYPE_DETAIL = "Add a {0}";
	public const string ADD_LOCATION_TYPE_DETAIL_QUESTION = "Do you want to add one more {0} to the booking?";
	public const string SALES_CONFIRM_ADD_NEW_SALE = "Add a new sale";
	public const string SALES_CONFIRM_ADD_NEW_SALE_EXPLANATION = "Do you want to add a new sale to the booking?";
	public const string SALES_CONFIRM_NEW_SALE_IF_HAS_INVOICE = "Add a new sale";
}

/// <summary>The booking operation page's empty value and the picture of its questions.</summary>
internal static class GlobalCons
{
	public const string no_value = "";
	public const string File_BookingPage_png = "BookingPage.png";
}

/// <summary>The titles and texts of the booking operation page's warnings about lines that may not be changed (translation keys).</summary>
internal static class Translation
{
	public const string Save = "Save";
	public const string GeRArticleDisableChanges = "The sale of this line is being worked on, so the line may not be changed.";
}
