/*
 * Captures a contract's header terms and lines as a flat object of plain values, with every enum
 * stored as its int, so it can be serialized with Newtonsoft.Json. From builds a snapshot from a
 * live Contract and its lines, and ToJson and FromJson turn it into text and back. ApplyTo writes
 * the header terms onto a Contract, and ToLines builds fresh line rows with new sequence numbers.
 * Both normalise zero ids, blank text and zero enum values on the way. Differences compares two
 * snapshots by their string forms and returns display names of the groups that differ.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;

namespace Warehouse.Business.Contracts
{
    // A serializable capture of a contract's shape (header terms + its lines) - recorded as an
    // amendment's Before / After JSON, and replayed/compared wholesale when comparing versions.
    public sealed class ContractSnapshot
    {
        public string Title { get; set; }
        public long? LocationId { get; set; }
        public DateTime? EndDate { get; set; }
        public int NoticeDays { get; set; }
        public int Renewal { get; set; }
        public int BillingMode { get; set; }
        public int PeriodUnit { get; set; }
        public int PeriodCount { get; set; }
        public int BillingDay { get; set; }
        public int BillingTiming { get; set; }
        public bool Prorate { get; set; }
        public int GenerateAs { get; set; }
        public int? PaymentDays { get; set; }
        public string Note { get; set; }
        public string Clauses { get; set; }
        /// <summary>
        /// Starts as an empty list, so a snapshot built in code never has null Lines. JSON that
        /// sets it to null can still leave it null, and ToLines and LinesKey guard against that.
        /// </summary>
        public List<LineSnapshot> Lines { get; set; } = new List<LineSnapshot>();

        /// <summary>
        /// A null lines sequence gives an empty Lines list, but contract is read directly and must
        /// not be null. The ToList call copies the lines at this moment, so later edits to them
        /// don't reach the snapshot.
        /// </summary>
        public static ContractSnapshot From(Contract contract, IEnumerable<ContractLine> lines)
        {
            return new ContractSnapshot
                   {
                       Title = contract.Title,
                       LocationId = contract.LocationId,
                       EndDate = contract.EndDate,
                       NoticeDays = contract.NoticeDays,
                       Renewal = (int)contract.Renewal,
                       BillingMode = (int)contract.BillingMode,
                       PeriodUnit = (int)contract.PeriodUnit,
                       PeriodCount = contract.PeriodCount,
                       BillingDay = contract.BillingDay,
                       BillingTiming = (int)contract.BillingTiming,
                       Prorate = contract.Prorate,
                       GenerateAs = (int)contract.GenerateAs,
                       PaymentDays = contract.PaymentDays,
                       Note = contract.Note,
                       Clauses = contract.Clauses,
                       Lines = (lines ?? new List<ContractLine>()).Select(
                               l => new LineSnapshot
                                    {
                                        Kind = (int)l.Kind,
                                        GoodId = l.GoodId,
                                        Description = l.Description,
                                        Quantity = l.Quantity,
                                        Price = l.Price,
                                        Discount = l.Discount,
                                        ValidFrom = l.ValidFrom,
                                        ValidTo = l.ValidTo,
                                        MinQuantity = l.MinQuantity,
                                        IsActive = l.IsActive
                                    }).ToList()
                   };
        }

        // Writes this snapshot's header terms onto a (new or existing) contract.
        public void ApplyTo(Contract contract)
        {
            // A null Title becomes an empty string, and surrounding whitespace is trimmed.
            contract.Title = (Title ?? string.Empty).Trim();
            // A zero or negative id is stored as null; for example, LocationId 0 becomes null and
            // 7 stays 7.
            contract.LocationId = LocationId.GetValueOrDefault() > 0 ? LocationId : null;
            contract.EndDate = EndDate;
            contract.NoticeDays = NoticeDays;
            contract.Renewal = (ContractRenewal)Renewal;
            contract.BillingMode = (ContractBillingMode)BillingMode;
            // A zero PeriodUnit or GenerateAs, for example in a snapshot missing those fields,
            // falls back to Month and Sale; other enums are cast as they are.
            contract.PeriodUnit = PeriodUnit > 0 ? (ContractPeriodUnit)PeriodUnit : ContractPeriodUnit.Month;
            contract.PeriodCount = PeriodCount;
            contract.BillingDay = BillingDay;
            contract.BillingTiming = (ContractBillingTiming)BillingTiming;
            contract.Prorate = Prorate;
            contract.GenerateAs = GenerateAs > 0 ? (ContractGenerateAs)GenerateAs : ContractGenerateAs.Sale;
            // As with LocationId, PaymentDays of 0 or less becomes null.
            contract.PaymentDays = PaymentDays.GetValueOrDefault() > 0 ? PaymentDays : null;
            // Blank or whitespace-only text becomes null. Note is trimmed, but Clauses is kept
            // exactly as it was.
            contract.Note = string.IsNullOrWhiteSpace(Note) ? null : Note.Trim();
            contract.Clauses = string.IsNullOrWhiteSpace(Clauses) ? null : Clauses;
        }

        // Builds new ContractLine rows (Id unset) for persisting this snapshot against a contract.
        public List<ContractLine> ToLines(long contractId)
        {
            // The lambda captures this counter, and ToList runs it at once, so the rows get Seq 1,
            // 2, 3 in list order. The snapshot has no Seq of its own to restore.
            int seq = 0;

            // In each row, a Kind of 0 falls back to OneOff, a GoodId of 0 or less becomes null,
            // and a null Description becomes an empty string before trimming.
            return (Lines ?? new List<LineSnapshot>()).Select(
                    l => new ContractLine
                         {
                             ContractId = contractId,
                             Seq = ++seq,
                             Kind = l.Kind > 0 ? (ContractLineKind)l.Kind : ContractLineKind.OneOff,
                             GoodId = l.GoodId.GetValueOrDefault() > 0 ? l.GoodId : null,
                             Description = (l.Description ?? string.Empty).Trim(),
                             Quantity = l.Quantity,
                             Price = l.Price,
                             Discount = l.Discount,
                             ValidFrom = l.ValidFrom,
                             ValidTo = l.ValidTo,
                             MinQuantity = l.MinQuantity,
                             IsActive = l.IsActive
                         }).ToList();
        }

        public string ToJson()
        {
            // Uses default serializer settings, so every public property, including the nested
            // Lines, is written.
            return JsonConvert.SerializeObject(this);
        }

        public static ContractSnapshot FromJson(string json)
        {
            // Empty or whitespace input gives null, not an empty snapshot.
            if (string.IsNullOrWhiteSpace(json)) return null;

            // Any exception from malformed JSON is swallowed and null is returned, so callers must
            // check for null rather than catch.
            try
            {
                return JsonConvert.DeserializeObject<ContractSnapshot>(json);
            }
            catch
            {
                return null;
            }
        }

        // The field/line names that differ between two snapshots - for the "what changed" view.
        public static List<string> Differences(ContractSnapshot before, ContractSnapshot after)
        {
            var result = new List<string>();

            // Both values are turned into strings with Convert.ToString, and null becomes an empty
            // string, so a null Title and an empty Title count as equal. The comparison is ordinal
            // and case-sensitive.
            void Compare(string name, object a, object b)
            {
                string sa = a == null ? string.Empty : Convert.ToString(a);
                string sb = b == null ? string.Empty : Convert.ToString(b);
                if (!string.Equals(sa, sb, StringComparison.Ordinal)) result.Add(name);
            }

            // If either snapshot is missing, an empty list is returned, which reads as "no
            // differences".
            if (before == null || after == null) return result;

            Compare("Title", before.Title, after.Title);
            Compare("Location", before.LocationId, after.LocationId);
            // Only the calendar day is compared, so two end dates on the same day with different
            // times count as equal.
            Compare("End date", before.EndDate?.ToString("yyyy-MM-dd"), after.EndDate?.ToString("yyyy-MM-dd"));
            Compare("Notice days", before.NoticeDays, after.NoticeDays);
            Compare("Renewal", before.Renewal, after.Renewal);
            // The seven billing terms are joined into one key, so a change to any of them, or to
            // several, adds a single "Billing" entry.
            Compare("Billing",
                    $"{before.BillingMode}/{before.PeriodUnit}/{before.PeriodCount}/{before.BillingDay}/{before.BillingTiming}/{before.Prorate}/{before.GenerateAs}",
                    $"{after.BillingMode}/{after.PeriodUnit}/{after.PeriodCount}/{after.BillingDay}/{after.BillingTiming}/{after.Prorate}/{after.GenerateAs}");
            Compare("Payment days", before.PaymentDays, after.PaymentDays);
            Compare("Note", before.Note, after.Note);
            Compare("Clauses", before.Clauses, after.Clauses);

            // Every line is folded into one ordered string, so changing, adding, removing or just
            // reordering lines adds one "Lines" entry without saying which line changed.
            string LinesKey(List<LineSnapshot> lines)
            {
                return string.Join("|", (lines ?? new List<LineSnapshot>()).Select(
                        l => $"{l.Kind}:{l.GoodId}:{l.Description}:{l.Quantity}:{l.Price}:{l.Discount}:{l.ValidFrom}:{l.ValidTo}:{l.MinQuantity}:{l.IsActive}"));
            }

            if (LinesKey(before.Lines) != LinesKey(after.Lines)) result.Add("Lines");

            return result;
        }

        /// <summary>
        /// Holds the same per-line fields as ContractLine, without Id, ContractId or Seq, which
        /// ToLines assigns again.
        /// </summary>
        public sealed class LineSnapshot
        {
            public int Kind { get; set; }
            public long? GoodId { get; set; }
            public string Description { get; set; }
            public double Quantity { get; set; }
            public decimal Price { get; set; }
            public double Discount { get; set; }
            public DateTime? ValidFrom { get; set; }
            public DateTime? ValidTo { get; set; }
            public double MinQuantity { get; set; }
            public bool IsActive { get; set; }
        }
    }
}
