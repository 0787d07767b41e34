using System.Globalization;

namespace Warehouse.Business.Entities
{
	/// <summary>
	/// The values typed before in a field of a kind (a category, such as a waybill's driver name),
	/// offered the next time: the newest first, kept in the configuration per user.
	/// </summary>
	public static class CustomEntitySuggestion
	{
		private static string Key (string category) => "CustomEntitySuggestion." + category;

		/// <summary>The values kept for the category: the logged-in user's, or with <paramref name="allUsers"/> those kept for everyone.</summary>
		public static List<string> GetSuggestions (string category, bool allUsers)
		{
			return Read (category, allUsers ? null : BusinessDomain.LoggedUser?.Id).Select (s => s.value).ToList ();
		}

		/// <summary>Keeps the value first among the category's, with at most <paramref name="maxCount"/> values, none older than <paramref name="maxAgeDays"/>.</summary>
		public static void AddSuggestion (string value, string category, int maxCount, int maxAgeDays)
		{
			if (string.IsNullOrWhiteSpace (value))
				return;

			long? userId = BusinessDomain.LoggedUser?.Id;
			DateTime oldest = BusinessDomain.Today.AddDays (-maxAgeDays);
			var kept = new[] { (date: BusinessDomain.Today, value: value.Trim ()) }
				.Concat (Read (category, userId).Where (s => s.value != value.Trim () && s.date >= oldest))
				.Take (maxCount);
			ConfigEntry.SaveValue (Key (category), string.Join ("\n", kept.Select (s => s.date.ToString ("yyyy-MM-dd", CultureInfo.InvariantCulture) + "\t" + s.value)), userId);
		}

		private static IEnumerable<(DateTime date, string value)> Read (string category, long? userId)
		{
			foreach (string line in (ConfigEntry.GetStringValue (Key (category), userId) ?? string.Empty).Split (new [] { '\n' }, StringSplitOptions.RemoveEmptyEntries)) {
				string [] parts = line.Split (new [] { '\t' }, 2);
				if (parts.Length == 2 && DateTime.TryParseExact (parts [0], "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date))
					yield return (date, parts [1]);
			}
		}
	}
}
