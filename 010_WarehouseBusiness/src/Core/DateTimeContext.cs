namespace Warehouse.Business
{
	/// <summary>
	/// While it is not disposed, <see cref="BusinessDomain.Now"/> on this thread answers
	/// <see cref="GetTimeNow"/>: an operation saved again is saved at its own time.
	/// </summary>
	public sealed class DateTimeContext : IDisposable
	{
		[ThreadStatic]
		static DateTimeContext current;

		readonly DateTimeContext outer;

		public DateTimeContext ()
		{
			outer = current;
			current = this;
		}

		public static DateTimeContext Current => current;

		public Func<DateTime> GetTimeNow { get; set; }

		public void Dispose ()
		{
			current = outer;
		}
	}
}
