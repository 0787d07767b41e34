using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Warehouse.Business.Accounting;
using Warehouse.Data;

namespace Warehouse.Business.Accounting
{
	/// <summary>
	/// A manual journal entry as the editor holds it: lines not yet validated, so a
	/// draft with a blank account or an unbalanced side is still representable.
	/// </summary>
	public class ManualJournalLine
	{
		public long AccountId { get; set; }
		public string Note { get; set; } = string.Empty;

		public double Debit { get; set; }
		public double Credit { get; set; }

		/// <summary>Analytical element this line charges, empty when none applies.</summary>
		public string ElementCode { get; set; } = string.Empty;

		/// <summary>Cost center this line belongs to, 0 when none applies.</summary>
		public long CostCenterId { get; set; }
	}

	/// <summary>
	/// The body of a manual entry: one date, one description, its lines.
	/// </summary>
	public class ManualJournalDraft
	{
		public DateTime Date { get; set; }
		public string Description { get; set; } = string.Empty;
		public List<ManualJournalLine> Lines { get; set; } = new List<ManualJournalLine>();
	}

	/// <summary>
	/// The judgement applied to a manual entry, isolated from the database so the rules
	/// can be pinned by tests. Certain automatic entries have exactly one correct form;
	/// a manual one does not, so its checks are about what an entry must be to be a
	/// posting at all rather than about what it should be.
	/// </summary>
	public static class ManualJournalRules
	{
		/// <summary>
		/// The fewest lines an entry may have. Two, because a single line is not an entry
		/// at all: it says an account changed without naming the account that explains it.
		/// </summary>
		public const int MinimumLines = 2;

		/// <summary>The signed difference between what this set debits and what it credits.</summary>
		public static double Difference(IEnumerable<ManualJournalLine> lines) =>
			lines == null ? 0 : lines.Sum(line => line.Debit) - lines.Sum(line => line.Credit);

		/// <summary>
		/// The first thing wrong with a draft, phrased for the entry screen, or null when
		/// the draft can be posted. Pure and independent of the database: the form blocks
		/// on the answer, and the service re-checks it, because a caller that is not the
		/// form - a test, a later menu, another module - must not have to know the rule to
		/// get it right.
		/// </summary>
		public static string Validate(ManualJournalDraft draft)
		{
			if (draft == null) return Translator.GetString("Missing entry");
			if (string.IsNullOrWhiteSpace(draft.Description))
				return Translator.GetString("The entry needs a description.");
			if (draft.Date == DateTime.MinValue) return Translator.GetString("The entry needs a date.");

			var lines = draft.Lines ?? new List<ManualJournalLine>();
			if (lines.Count < MinimumLines)
				return Translator.GetString("An entry needs at least two lines.");

			foreach (var line in lines)
			{
				if (line.AccountId <= 0)
					return Translator.GetString("Every line needs an account.");
				if (line.Debit < 0 || line.Credit < 0)
					return Translator.GetString("An amount cannot be negative.");

				bool hasDebit = !Number.IsZero(line.Debit);
				bool hasCredit = !Number.IsZero(line.Credit);
				// A line on both sides at once is two lines in one, and which rows it
				// means cannot be recovered afterwards.
				if (hasDebit && hasCredit)
					return Translator.GetString("A line carries either a debit or a credit, not both.");
				if (!hasDebit && !hasCredit)
					return Translator.GetString("Every line needs an amount.");
			}

			// The books balance or the trial balance refuses to agree with itself on the
			// next run, which is the entry the operator thinks is fixed already.
			if (!Number.IsZero(Difference(lines)))
				return string.Format(Translator.GetString(
						"The entry does not balance: debit {0}, credit {1}."),
					lines.Sum(line => line.Debit).ToString("N2", CultureInfo.CurrentCulture),
					lines.Sum(line => line.Credit).ToString("N2", CultureInfo.CurrentCulture));

			return null;
		}

		/// <summary>
		/// The draft that undoes the one given: every debit becomes a credit and back, in
		/// the same lines. A manual entry is reversed by a second manual entry.
		/// </summary>
		public static List<ManualJournalLine> Invert(IEnumerable<ManualJournalLine> lines)
		{
			if (lines == null) return new List<ManualJournalLine>();
			return lines.Select(line => new ManualJournalLine
			{
				AccountId = line.AccountId,
				Debit = line.Credit,
				Credit = line.Debit,
				Note = line.Note,
				ElementCode = line.ElementCode,
				CostCenterId = line.CostCenterId
			}).ToList();
		}
	}

	/// <summary>
	/// Raises and reverses manual entries in the double-entry journal.
	///
	/// A manual entry is the escape hatch for the adjustments no document produces:
	/// opening balances carried from another system, a loan, an inter-branch transfer
	/// between two companies' own books, depreciation that breaks from the straight
	/// line. It is recorded as its own source type, so the voucher screen can list
	/// them.
	/// </summary>
	public static class ManualJournalService
	{
		/// <summary>
		/// Posts a manual entry. Returns the raised entry number.
		/// </summary>
		public static int Save(ManualJournalDraft draft, long userId)
		{
			string problem = ManualJournalRules.Validate(draft);
			if (problem != null) throw new InvalidOperationException(problem);

			var provider = BusinessDomain.DataAccessProvider;

			// An account may be deactivated after a draft reaches the screen. Checked here
			// rather than trusted, because the lines were chosen minutes ago.
			foreach (var line in draft.Lines)
			{
				var account = Account.GetById(line.AccountId);
				if (account == null) throw new InvalidOperationException(Translator.GetString("Every line needs an account."));
				if (!account.IsActive)
					throw new InvalidOperationException(string.Format(
						Translator.GetString("The account {0} is not active."), account.Code));
			}

			int number;
			using (var scope = new DbTransaction(provider))
			{
				number = Write(provider, draft.Date, draft.Description, 0, draft.Lines, userId);
				scope.Complete();
			}
			return number;
		}

		/// <summary>
		/// Reverses a manual entry by raising one with every line inverted. The original
		/// is left in place and linked: a posted entry is never deleted, because it may
		/// already sit in a filed trial balance.
		/// </summary>
		public static int Reverse(long entryId, long userId)
		{
			var provider = BusinessDomain.DataAccessProvider;

			var original = provider.GetJournalEntry(entryId);
			if (original == null)
				throw new InvalidOperationException(Translator.GetString("The entry no longer exists."));

			if (original.Value4 != 9005)
				throw new InvalidOperationException(Translator.GetString(
					"Only a manual entry can be reversed. Re-run the posting to correct a derived one."));

			if (original.Value5 > 0)
				throw new InvalidOperationException(Translator.GetString("That entry is itself a reversal."));

			if (provider.GetManualReversalNumber(entryId) > 0)
				throw new InvalidOperationException(Translator.GetString("That entry has already been reversed."));

			var lines = provider.GetJournalLines(entryId).Select(line => new ManualJournalLine
			{
				AccountId = line.Value1,
				Debit = line.Value2,
				Credit = line.Value3,
				Note = line.Value4,
				ElementCode = line.Value5,
				CostCenterId = line.Value6
			}).ToList();
			if (lines.Count == 0)
				throw new InvalidOperationException(Translator.GetString("The entry has no lines."));

			string description = string.Format(
				Translator.GetString("Reversal of entry No. {0}"), original.Value3);

			int number;
			using (var scope = new DbTransaction(provider))
			{
				// The reversal is dated as the original, not today: it must land in the period that
				// the original closed, or an open period elsewhere would silently change the figures
				// filed for the one already closed.
				number = Write(provider, original.Value2, description, entryId,
					ManualJournalRules.Invert(lines), userId);
				scope.Complete();
			}
			return number;
		}

		/// <summary>
		/// Raises the entry and its lines, and returns the entry number.
		/// </summary>
		static int Write(DataProvider provider, DateTime date, string description,
			long reversedEntryId, List<ManualJournalLine> lines, long userId)
		{
			long? periodId = PostingEngine.ResolvePeriod(provider, date);
			int number = provider.GetNextJournalEntryNumber(date);

			long entryId = provider.InsertJournalEntry(number, date, periodId, description,
				9005, reversedEntryId, string.Empty, null, userId);

			for (int i = 0; i < lines.Count; i++)
			{
				provider.InsertJournalLine(entryId, i + 1, lines[i].AccountId,
					lines[i].Debit, lines[i].Credit, 0, 0, GetCompanyId(),
					0, lines[i].Note, 0, 0d, 0d,
					lines[i].ElementCode, lines[i].CostCenterId);
			}
			return number;
		}

		static long GetCompanyId()
		{
			try { return BusinessDomain.CurrentCompany != null ? BusinessDomain.CurrentCompany.Id : 0L; }
			catch { return 0L; }
		}
	}
}
