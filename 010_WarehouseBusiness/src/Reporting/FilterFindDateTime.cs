/*
 * Holds a date-and-time filter value in two forms, text and parsed, for both the date and the time
 * of day. Setting either form clears the other, and the getters rebuild the missing form through
 * BusinessDomain formatting or parsing and then cache it. GetDataFilter sends the combined
 * DateTime as the one filter value and uses the current moment when no date is set. SetDataFilter
 * reloads both forms from a stored filter. The comparison logic starts as LessThan.
 */
using System;
using Warehouse.Data;

namespace Warehouse.Business.Reporting
{
	public class FilterFindDateTime : FilterBase
	{
		/// <summary>
		/// A null text or a null parsed value means that form is rebuilt from the other one on its
		/// next read.
		/// </summary>
		protected string dateString;
		private string timeString;
		protected DateTime? date;
		protected TimeSpan? time;

		public string DateString
		{
			get
			{
				if (dateString == null) {
					if (date == null) {
						return string.Empty;
					} else {
						// The formatted text is cached, so later reads return it without
						// formatting again.
						return dateString = BusinessDomain.GetFormattedDateTime(date.Value);
					}
				} else {
					return dateString;
				}
			}
			set
			{
				dateString = value;
				date = null;
			}
		}

		public string TimeString
		{
			get
			{
				if (timeString == null) {
					if (time == null) {
						return string.Empty;
					} else {
						return timeString = BusinessDomain.GetFormattedTime(time.Value);
					}
				} else {
					return timeString;
				}
			}
			set
			{
				timeString = value;
				time = null;
			}
		}

		public DateTime Date
		{
			get
			{
				// Empty or blank text gives DateTime.MinValue, which GetDataFilter reads as no
				// date; only the date part of a parsed value is kept, so text for 5 March 14:30 is
				// cached as 5 March 00:00.
				return date ?? (date = string.IsNullOrWhiteSpace(dateString) ? DateTime.MinValue : BusinessDomain.GetDateValue(dateString).Date).Value;
			}
			set { date = value; dateString = null; }
		}

		public TimeSpan Time
		{
			get
			{
				return time ?? (time = string.IsNullOrWhiteSpace(timeString) ? new TimeSpan() : BusinessDomain.GetTimeValue(timeString)).Value;
			}
			set { time = value; timeString = null; }
		}

		public DateTime DateTime
		{
			get { return Date.Add(Time); }
			set
			{
				// Going through Date and Time clears both text fields, so they are re-formatted
				// from the new value.
				Date = value.Date;
				Time = value.TimeOfDay;
			}
		}

		/// <param name="constantVisibility">Ignore the filter</param>
		/// <param name="columnVisible">If we should generate FieldValue</param>
		/// <param name="filter">Filter associated with this operation</param>
		public FilterFindDateTime(bool constantVisibility, bool columnVisible, DataFilterLabel filter, params DbField[] fNames)
			: base(constantVisibility, columnVisible, filter, fNames)
		{
			FilterLogic = DataFilterLogic.LessThan;
		}

		public bool ValidateFilter(string dateTime, bool skipNulls)
		{
			if (!ValidateField(dateTime, skipNulls))
				return false;
			return true;
		}

		public void SetData(string datestr, int hours, int minutes, int secounds)
		{
			DateTime dt = BusinessDomain.GetDateValue(datestr);
			// Hours of 24 or more carry into the next day: hours 25 moves the date one day ahead
			// and sets the time to 01:00.
			dt = dt.Add(new TimeSpan(hours, minutes, secounds));
			dateString = datestr;
			timeString = BusinessDomain.GetFormattedTime(dt);
			date = dt.Date;
			time = dt.TimeOfDay;
		}

		public override DataFilter GetDataFilter(params object[] objects)
		{
			// With no date set, the current moment is used and also written back into the stored
			// fields.
			if (DateTime.Date == DateTime.MinValue)
				DateTime = DateTime.Now;
			object oDateTime = DateTime;
			DataFilter ret = base.GetDataFilter();
			ret.Values = new object[]{ oDateTime };
			ret.IsValid = ValidateFilter(dateString, false);
			return ret;
		}

		public override void SetDataFilter(DataFilter dataFilter)
		{
			// An empty or null first value returns early and leaves this filter and its base state
			// unchanged.
			if (dataFilter.Values.Length < 1 || dataFilter.Values[0] == null)
				return;
			dateString = GetFieldText(dataFilter.Values[0]);
			date = ((DateTime)dataFilter.Values[0]).Date;
			time = ((DateTime)dataFilter.Values[0]).TimeOfDay;
			base.SetDataFilter(dataFilter);
		}

		public override string GetExplanation()
		{
			if (string.IsNullOrWhiteSpace(dateString))
				return Translator.GetString("Any values");
			// Every logic value takes the default branch, so the text always reads as less or
			// equal.
			switch (filterLogic) {
				default:
					return string.Format(Translator.GetString("Values less or equal to \"{0}\""), dateString);
			}
		}

		public override void Clear()
		{
			base.Clear();
			// Time and its text keep their values.
			date = null;
			dateString = string.Empty;
		}
	}
}
