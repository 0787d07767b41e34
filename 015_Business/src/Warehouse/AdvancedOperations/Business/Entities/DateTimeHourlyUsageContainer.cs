/*
 * Counts how many ranges overlap each time bucket. SetRangeInUse adds one to every bucket a range
 * touches, and the query methods read the peak, single-bucket and first or last bucket values from
 * the same dictionary. Every key is normalized by _from and stepped by _iterate, both chosen once
 * in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Data;

namespace Warehouse.AdvancedOperations.Business.Entities
{
    public class DateTimeHourlyUsageContainer
    {
        private readonly Func<DateTime, DateTime> _from;
        private readonly Func<DateTime, DateTime> _iterate;
        private readonly Dictionary<DateTime, int> _usageDictionary = new Dictionary<DateTime, int>();
        private int _maxCapacity;

        public DateTimeHourlyUsageContainer(DateUnits bucketSize = DateUnits.Hour)
        {
            if (bucketSize == DateUnits.Day)
            {
                // Day mode keys by month. The value plus one second is moved to midnight on day 1
                // of its month, so day 15 at 10:45 maps to day 1 of that month, while 23:59:59 on
                // a month's last day maps to day 1 of the next month. Steps are one month.
                _from = a => a.AddSeconds(1).Date.AddDays(-a.AddSeconds(1).Day + 1);
                _iterate = a => a.AddMonths(1);
            }
            else
            {
                // Hour mode truncates to the hour, so 10:45:30 maps to 10:00 on the same day, and
                // steps one hour.
                _from = a => a.Date.AddHours(a.Hour);
                _iterate = a => a.AddHours(1);
            }
        }

        public int MaxCapacity
        {
            get { return _maxCapacity; }
            set { _maxCapacity = value; }
        }

        /// <summary>
        /// Any time inside a bucket reads and writes the same counter, and a missing bucket reads
        /// as 0.
        /// </summary>
        public int this[DateTime dateTime]
        {
            get
            {
                int usage;
                if (!_usageDictionary.TryGetValue(_from(dateTime), out usage))
                {
                    return 0;
                }
                return usage;
            }
            set { _usageDictionary[_from(dateTime)] = value; }
        }

        public void SetRangeInUse(DateTime from, DateTime to)
        {
            if (from > to)
            {
                return;
            }
            // The range is half-open. Hourly, from 10:15 to 12:30 adds one to the 10:00 and 11:00
            // buckets but not to 12:00, and a range whose ends fall in the same bucket adds
            // nothing.
            DateTime current = _from(from);
            while (current < _from(to))
            {
                DateTime localCurrent = current;
                this[localCurrent] = this[localCurrent] + 1;
                current = _iterate(current);
            }
        }

        public int GetMaxUsage()
        {
            return _usageDictionary.Count == 0 ? 0 : _usageDictionary.Max(a => a.Value);
        }

        public int GetMaxUsage(DateTime from, DateTime to)
        {
            int maxValue = 0;
            if (_usageDictionary.Count == 0)
            {
                return maxValue;
            }
            DateTime current = _from(from);
            // Buckets that were never set count as 0, so the result is 0 when the range contains
            // no recorded bucket.
            while (current < _from(to))
            {
                int value = this[current];
                if (value > maxValue)
                {
                    maxValue = value;
                }
                current = _iterate(current);
            }
            return maxValue;
        }

        public int GetUsageAt(DateTime dateTime)
        {
            int value;
            if (!_usageDictionary.TryGetValue(_from(dateTime), out value))
            {
                return 0;
            }
            return value;
        }

        public DateTime GetStartValue()
        {
            // Keys are bucket starts, so GetEndValue returns the start of the last bucket rather
            // than its end. An empty container returns MinValue here and MaxValue from
            // GetEndValue.
            return _usageDictionary.Count == 0 ? DateTime.MinValue : _usageDictionary.Min(a => a.Key);
        }

        public DateTime GetEndValue()
        {
            return _usageDictionary.Count == 0 ? DateTime.MaxValue : _usageDictionary.Max(a => a.Key);
        }
    }
}
