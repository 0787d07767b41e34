using System.Globalization;
using System.Threading;
using Warehouse.Data;
using System;

namespace Warehouse.Business
{
	/// <summary>
	/// Translates the program's texts through the provider given to Init; before Init a text is
	/// returned as it is.
	/// </summary>
	public static partial class Translator
	{
		private static ITranslationProvider helper;

		/// <summary>The text of a supplier's column, translated where it is shown.</summary>
		public const string Supplier = "Supplier";
		/// <summary>The texts of a dialog's seats column, its title ("Edit {0}") and its buttons.</summary>
		public const string Seats = "Seats", EditDocument = "Edit {0}", Ok = "OK", Cancel = "Cancel";

		public static void Init (ITranslationProvider provider)
		{
			helper = provider;
			helper?.Init (BusinessDomain.AppConfiguration?.LocalePackageFileName ?? DataHelper.ProductName, Thread.CurrentThread, GetCulture ());
		}

		public static ITranslationProvider GetHelper ()
		{
			return helper;
		}

		/// <summary>
		/// The culture of the configured interface language, or the system's when none is set.
		/// </summary>
		private static CultureInfo GetCulture ()
		{
			string localization = BusinessDomain.AppConfiguration?.Localization;
			if (!string.IsNullOrEmpty (localization))
				try {
					return CultureInfo.GetCultureInfo (localization.Replace ('_', '-'));
				} catch (CultureNotFoundException) {
				}

			return CultureInfo.CurrentUICulture;
		}

		/// <summary>
		/// The time left for the rest of a job, judged from the time the done part took since
		/// <paramref name="started"/>, such as "about 3 minutes left".
		/// </summary>
		public static string ToFriendlyTimeLeftString (DateTime started, int done, int total)
		{
			if (done <= 0)
				return string.Empty;
			TimeSpan left = TimeSpan.FromTicks ((DateTime.Now - started).Ticks / done * Math.Max (0, total - done));
			if (left.TotalMinutes >= 1)
				return string.Format (GetString ("about {0} minutes left"), Math.Round (left.TotalMinutes));
			return string.Format (GetString ("about {0} seconds left"), Math.Round (left.TotalSeconds));
		}

		/// <summary>The name of the interface language's culture, such as "bg-BG".</summary>
		public static string CurrentLocale => GetCulture ().Name;

		public static string GetString (string text, string context = null)
		{
			ITranslationProvider provider = TranslationContext.Current ?? helper;
			return provider == null ? text : provider.GetString (text, context);
		}

		/// <summary>The answers a question kept by <see cref="AskDialogState"/> may have, by value.</summary>
		public static System.Collections.Generic.KeyValuePair<int, string> [] GetAskDialogStates ()
		{
			return new [] {
				new System.Collections.Generic.KeyValuePair<int, string> ((int) AskDialogState.Ask, GetString ("Ask")),
				new System.Collections.Generic.KeyValuePair<int, string> ((int) AskDialogState.Yes, GetString ("Yes")),
				new System.Collections.Generic.KeyValuePair<int, string> ((int) AskDialogState.No, GetString ("No"))
			};
		}

		/// <summary>Which card slips a payment processor prints, by value.</summary>
		public static System.Collections.Generic.KeyValuePair<int, string> [] GetAllPaymentProcessorPrintedReceipts ()
		{
			return new [] {
				new System.Collections.Generic.KeyValuePair<int, string> ((int) Payments.PaymentProcessorPrintReceipts.All, GetString ("All")),
				new System.Collections.Generic.KeyValuePair<int, string> ((int) Payments.PaymentProcessorPrintReceipts.Customer, GetString ("Customer")),
				new System.Collections.Generic.KeyValuePair<int, string> ((int) Payments.PaymentProcessorPrintReceipts.Merchant, GetString ("Merchant")),
				new System.Collections.Generic.KeyValuePair<int, string> ((int) Payments.PaymentProcessorPrintReceipts.NoPrintReceipt, GetString ("None"))
			};
		}

		/// <summary>
		/// A text named by its numeric id in the program's hidden string resource (ResourceStrings),
		/// translated; no such resource ships, so the lookup fails there.
		/// </summary>
		public static string GetString (int id)
		{
			return GetString (ResourceStrings.GetString (id));
		}

		/// <summary>
		/// The translated name of the operation type: the words of its name, such as "Purchase
		/// order" for PurchaseOrder. Of the names a value has, the one not written in capitals is used.
		/// </summary>
		public static string GetOperationTypeGlobalName (OperationType type)
		{
			return GetEnumNameWords (type);
		}

		/// <summary>The translated name of the operation type, under the name the change history and the bookable locations report give it.</summary>
		public static string GetOperationTypeName (OperationType type)
		{
			return GetOperationTypeGlobalName (type);
		}

		/// <summary>The translated name of the operation's state, from the words of its name.</summary>
		public static string GetOperationStatusName (OperationStatus status)
		{
			return GetEnumNameWords (status);
		}

		/// <summary>The translated name of the way stock is valued, from the words of its name as for the operation types.</summary>
		public static string GetItemManagementTypeName (ItemsManagementType type)
		{
			return GetEnumNameWords (type);
		}

		/// <summary>
		/// The translated name of the device command, from the words of its name as for the
		/// operation types; a value the commands do not hold is out of range.
		/// </summary>
		public static string GetCommandName (DeviceCommands command)
		{
			if (!Enum.IsDefined (typeof (DeviceCommands), command))
				throw new ArgumentOutOfRangeException (nameof (command));
			return GetEnumNameWords (command);
		}

		/// <summary>The states of a booking's stays with their translated names, for a report's filter; with <paramref name="includeAll"/> first the entry (-1) that lets every state through.</summary>
		public static KeyValuePair<int, string> [] GetAllBookingStatusFilters (bool includeAll)
		{
			var filters = Enum.GetValues (typeof (BookingStatus)).Cast<BookingStatus> ().Distinct ()
				.Select (status => new KeyValuePair<int, string> ((int) status, GetEnumNameWords (status)));
			return (includeAll ? new [] { new KeyValuePair<int, string> (-1, GetString ("All")) }.Concat (filters) : filters).ToArray ();
		}

		/// <summary>The states of a booking's stays with their translated names (GetAllBookingStatusFilters), under the name a booking's log gives them.</summary>
		public static KeyValuePair<int, string> [] GetAllBookingStatuses (bool includeAll)
		{
			return GetAllBookingStatusFilters (includeAll);
		}

		/// <summary>The states of a booking's stays with their translated names (GetAllBookingStatuses), for the booking page's status chooser.</summary>
		public static KeyValuePair<int, string> [] GetAllBlockingStatuses ()
		{
			return GetAllBookingStatuses (false);
		}

		/// <summary>The states of an operation with their translated names, for a report's filter, after the entry (-1) that lets every state through.</summary>
		public static KeyValuePair<int, string> [] GetAllOperationStatusFilters ()
		{
			return new [] { new KeyValuePair<int, string> (-1, GetString ("All")) }.Concat (GetAllOperationStatuses ()).ToArray ();
		}

		/// <summary>The states of an operation with their translated names.</summary>
		public static KeyValuePair<int, string> [] GetAllOperationStatuses ()
		{
			return Enum.GetValues (typeof (OperationStatus)).Cast<OperationStatus> ().Select (status => new KeyValuePair<int, string> ((int) status, GetEnumNameWords (status))).ToArray ();
		}

		/// <summary>The countries by their two-letter codes, for a report's filter, after the entry (empty) that lets every country through.</summary>
		public static KeyValuePair<string, string> [] GetAllCountryCodeFilters ()
		{
			return new [] { new KeyValuePair<string, string> (string.Empty, GetString ("All")) }
				.Concat (System.Globalization.CultureInfo.GetCultures (System.Globalization.CultureTypes.SpecificCultures)
					.Select (culture => { try { return new System.Globalization.RegionInfo (culture.Name); } catch (ArgumentException) { return null; } })
					.Where (region => region != null && region.TwoLetterISORegionName.Length == 2)
					.GroupBy (region => region.TwoLetterISORegionName).Select (g => g.First ()).OrderBy (region => region.EnglishName)
					.Select (region => new KeyValuePair<string, string> (region.TwoLetterISORegionName, region.EnglishName))).ToArray ();
		}

		static string GetEnumNameWords (Enum value)
		{
			Type type = value.GetType ();
			string name = Enum.GetNames (type)
				.FirstOrDefault (n => n != n.ToUpperInvariant () && Equals (Enum.Parse (type, n), value)) ?? value.ToString ();
			string words = System.Text.RegularExpressions.Regex.Replace (name, "(?<=[a-z])(?=[A-Z])", " ");
			return GetString (words.Substring (0, 1) + words.Substring (1).ToLowerInvariant ());
		}

		/// <summary>How long ago the time was, in the largest whole unit it holds: days, hours, minutes or seconds.</summary>
		public static string ToFriendlyTimeAgoString (DateTime time) => ToFriendlyTimeAgoString (time, DateTime.Now);

		/// <summary>How long before <paramref name="now"/> the time was (a server's clock, say).</summary>
		public static string ToFriendlyTimeAgoString (DateTime time, DateTime now)
		{
			TimeSpan ago = now - time;
			if (ago.TotalMinutes < 1)
				return string.Format (GetString ("{0} seconds ago"), Math.Max (0, (int) ago.TotalSeconds));
			return string.Format (GetString ("{0} ago"), ago.ToFriendlyTimeLeftString ());
		}

		/// <summary>The time from <paramref name="now"/> until <paramref name="time"/>.</summary>
		public static string ToFriendlyTimeLeftString (DateTime time, DateTime now) => (time - now).ToFriendlyTimeLeftString ();

		/// <summary>The time left, in the largest whole unit it holds: days, hours or minutes.</summary>
		public static string ToFriendlyTimeLeftString (this TimeSpan left)
		{
			if (left.TotalDays >= 1)
				return string.Format (GetString ("{0} days"), (int) left.TotalDays);
			if (left.TotalHours >= 1)
				return string.Format (GetString ("{0} hours"), (int) left.TotalHours);
			return string.Format (GetString ("{0} minutes"), Math.Max (0, (int) left.TotalMinutes));
		}

		/// <summary>The translated name of the day of the week.</summary>
		public static string GetDayOfWeek (DayOfWeek day)
		{
			return GetString (day.ToString ());
		}

		/// <summary>
		/// Reads the translation catalogs again, so that translations saved since the start are
		/// used from now on.
		/// </summary>
		public static void ReloadCatalogs ()
		{
			helper?.Reload ();
		}

		/// <summary>The caption of a report's column of <paramref name="field"/>.</summary>
		public static string GetReportFieldColumnName (DbField field)
		{
			return GetString (field.StrongField.ToString ());
		}

		/// <summary>The name of a report's filter of <paramref name="label"/>.</summary>
		public static string GetReportFilterName (DataFilterLabel label)
		{
			return GetString (label.ToString ());
		}

		/// <summary>The name of the quarter <paramref name="date"/> falls in, such as "Q2".</summary>
		public static string GetQuarterName (DateTime date)
		{
			return GetString ("Q") + ((date.Month - 1) / 3 + 1);
		}
	}
}
