using System;
using System.Collections.Generic;
using System.Linq;

namespace Warehouse.Business.Labels
{
    /// <summary>
    /// What labels data rows are picked by: identifiers, free text, a group, whether
    /// a barcode is required and an operation.
    /// </summary>
    public sealed class LabelFilter
    {
        /// <summary>Identifiers as the user typed them — comma separated.</summary>
        public string Ids { get; set; }

        /// <summary>Free text, tested against code, name and the barcodes.</summary>
        public string Text { get; set; }

        /// <summary>
        /// Zero or below means no group filter.
        /// </summary>
        public long GroupId { get; set; }

        public bool OnlyWithBarcode { get; set; }

        public int OperationType { get; set; }

        /// <summary>
        /// Zero or below means no operation filter. OperationType does not count toward IsEmpty.
        /// </summary>
        public long OperationId { get; set; }

        public bool IsEmpty => string.IsNullOrWhiteSpace(Ids) && string.IsNullOrWhiteSpace(Text) && GroupId <= 0L && !OnlyWithBarcode && OperationId <= 0L;

        /// <summary>The identifiers as numbers; anything that is not one is dropped.</summary>
        public IList<long> PickedIds()
        {
            if (string.IsNullOrWhiteSpace(Ids))
                return new List<long>();

            // "12, x, ,0,7" gives [12, 7]: blanks, non-numbers and values of zero or below are
            // dropped, and duplicates are kept.
            return Ids.Split(',')
                      .Select(part => part.Trim())
                      .Where(part => part.Length > 0)
                      .Select(part => long.TryParse(part, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out long id) ? id : -1L)
                      .Where(id => id > 0L)
                      .ToList();
        }

        /// <summary>
        /// Whether a row of labels data matches.
        ///
        /// <paramref name="rowGroupId"/> is passed rather than read off the row.
        /// </summary>
        public bool Matches(IDictionary<string, string> row, long rowGroupId)
        {
            if (row == null) return false;
            // The group check and the barcode check both apply before any text search.
            if (GroupId > 0L && rowGroupId != GroupId) return false;
            // Any one of the three barcode fields being non-blank is enough.
            if (OnlyWithBarcode && !HasSomething(row, "BarCode") && !HasSomething(row, "BarCode2") && !HasSomething(row, "BarCode3")) return false;

            string wanted = (Text ?? string.Empty).Trim();
            // With no text, passing the group and barcode checks is a match.
            if (wanted.Length == 0) return true;

            foreach (string column in new[] { "Code", "Name", "BarCode", "BarCode2", "BarCode3" })
            {
                // Missing or null columns are skipped, not treated as a mismatch.
                if (!row.TryGetValue(column, out string value) || value == null) continue;

                // A substring match in the current culture, ignoring case, so "ABC" matches
                // "xabcx".
                if (value.IndexOf(wanted, StringComparison.CurrentCultureIgnoreCase) >= 0) return true;
            }

            return false;
        }

        private static bool HasSomething(IDictionary<string, string> row, string field)
        {
            return row.TryGetValue(field, out string value) && !string.IsNullOrWhiteSpace(value);
        }
    }
}
