/*
 * Decides by account-code prefix which accounts a report treats as money, where an empty prefix
 * list means every account. Instances come from the static presets or from Parse reading a
 * configured setting. Includes is the single test the reports apply to each account code.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Warehouse.Business.Accounting
{
	/// <summary>
	/// Which accounts count as money for the cash-position and aging reports.
	///
	/// These prefixes are the part of a chart of accounts that the screens have to
	/// agree on. A statement that includes an account another statement does not is
	/// a warning about a fault that does not exist.
	///
	/// <para>A company's chart is its own (Algeria, SCF), so <see cref="Parse"/>
	/// accepts whatever its configuration carries; the defaults here are the
	/// Algerian ones.</para>
	/// </summary>
	public sealed class MonetaryAccounts
	{
		public static readonly string[] CashAndBank = { "101", "102", "109", "110", "111" };

		public static readonly string[] Settlements = { "130", "135", "136", "401", "405", "410" };

		readonly List<string> prefixes;

		MonetaryAccounts(IEnumerable<string> prefixes)
		{
			// Prefixes are trimmed, blanks are dropped, case-insensitive duplicates are removed
			// and the rest are sorted ordinally, so " 401, 401 ," and "401" give the same list.
			this.prefixes = (prefixes ?? Enumerable.Empty<string>())
				.Select(prefix => (prefix ?? string.Empty).Trim())
				.Where(prefix => prefix.Length > 0)
				.Distinct(StringComparer.OrdinalIgnoreCase)
				.OrderBy(prefix => prefix, StringComparer.Ordinal)
				.ToList();
		}

		/// <summary>No restriction: every account counts. The cash-position report's historical behaviour.</summary>
		public static MonetaryAccounts Everything { get { return new MonetaryAccounts(null); } }

		/// <summary>Only cash and bank accounts.</summary>
		public static MonetaryAccounts JustCashAndBank { get { return new MonetaryAccounts(CashAndBank); } }

		/// <summary>Cash, bank and settlement accounts together: everything the aging report treats as a monetary position.</summary>
		public static MonetaryAccounts CashBankAndSettlements
		{
			// Each preset call builds a new instance, so callers never share one list.
			get { return new MonetaryAccounts(CashAndBank.Concat(Settlements)); }
		}

		public IReadOnlyList<string> Prefixes { get { return prefixes; } }

		/// <summary>True when no restriction applies.</summary>
		public bool IsEmpty { get { return prefixes.Count == 0; } }

		/// <summary>True when the code is at, or under, one of the accounts.</summary>
		public bool Includes(string accountCode)
		{
			// An empty list includes every code, even a blank one. Otherwise a blank code is
			// excluded.
			if (prefixes.Count == 0) return true;
			if (string.IsNullOrWhiteSpace(accountCode)) return false;

			string code = accountCode.Trim();
			// A match is a case-insensitive start: "4011" is included by "401", while "40" is not,
			// because the prefix is longer than the code.
			return prefixes.Any(prefix => code.StartsWith(prefix, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// Reads a configured restriction. A blank setting means no restriction,
		/// which is what every database written before this existed contains.
		/// </summary>
		public static MonetaryAccounts Parse(string setting)
		{
			// A setting of only separators, such as " ; ", is not blank but splits to nothing, so
			// it also ends as no restriction.
			if (string.IsNullOrWhiteSpace(setting)) return Everything;

			return new MonetaryAccounts(
				setting.Split(new[] { ',', ';', ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries));
		}

		public override string ToString()
		{
			// Joined with commas, one of the separators Parse accepts, so the result parses back
			// to the same prefixes.
			return string.Join(",", prefixes);
		}
	}
}
