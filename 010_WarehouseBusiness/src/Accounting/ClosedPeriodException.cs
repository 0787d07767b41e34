using System;

namespace Warehouse.Business.Accounting
{
    /// <summary>
    /// Raised where a posting targets a period that is closed or locked.
    /// </summary>
    public sealed class ClosedPeriodException : InvalidOperationException
    {
        /// <summary>
        /// The date whose period refused the posting.
        /// </summary>
        public DateTime Date { get; }

        /// <summary>
        /// Reuses the inner exception's message when there is one; otherwise a generic message is
        /// used.
        /// </summary>
        public ClosedPeriodException(DateTime date, Exception? inner)
            : base(inner?.Message ?? "The accounting period covering the date is closed.", inner)
        {
            Date = date;
        }
    }
}
