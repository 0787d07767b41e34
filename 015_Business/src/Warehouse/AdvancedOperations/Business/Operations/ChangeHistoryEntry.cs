/*
 * Holds a timestamp and a text description as a plain settable pair, with no checks or formatting
 * of either value.
 */
using System;

namespace Warehouse.AdvancedOperations.Business.Operations
{
    public class ChangeHistoryEntry
    {
        private DateTime timestamp;
        private string description;

        public ChangeHistoryEntry()
        {
        }

        public DateTime Timestamp
        {
            get { return timestamp; }
            set { timestamp = value; }
        }

        public string Description
        {
            get { return description; }
            set { description = value; }
        }
    }
}
