namespace Warehouse.Business
{
	public static partial class Translator
	{
		/// <summary>The translated name of the day of the week.</summary>
		public static string GetDayOfWeek (DayOfWeek day)
		{
			return GetString (day.ToString ());
		}
	}
}
