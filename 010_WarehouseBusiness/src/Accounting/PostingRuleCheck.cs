using System.Collections.Generic;
using System.Linq;

namespace Warehouse.Business.Accounting
{
	/// <summary>
	/// The sanity check for the posting matrix (Guide III.U.2.1): one sample document is travelled
	/// through every active rule, and the two legs are added up.
	/// </summary>
	public static class PostingRuleCheck
	{
		/// <summary>
		/// A sale every amount kind can be travelled through by: a taxed sale settled entirely in
		/// cash, so a matrix whose rules cover the sale's own shape balances regardless of which
		/// amount each open leg asks for.
		/// </summary>
		public static Data.PostableDocument Sample()
		{
			// Net 100 + VAT 15 = Gross 115, so a matrix such as debit Gross / credit Net and VAT
			// balances, as does debit Cost 60 / credit Cost 60.
			var sample = new Data.PostableDocument
			{
				Acct = 0,
				Date = System.DateTime.Today,
				Net = 100,
				Vat = 15,
				Gross = 115,
				Cost = 60,
				LineCount = 1,
			};

			// One cash tender for the full gross, currency 0 at rate 1, so Gross rules split by
			// currency or method are tested only against this one tender.
			sample.Tenders.Add(new Data.TenderShare
			{
				PaymentMethod = 1,
				CurrencyId = 0,
				Rate = 1,
				Amount = sample.Gross,
				AmountCurrency = sample.Gross
			});

			return sample;
		}

		public static Balance Check(System.Collections.Generic.IEnumerable<PostingRule> rules, Data.PostableDocument sample)
		{
			var balance = new Balance();
			// A null rule set returns an empty balance, which is balanced with zero lines.
			if (rules == null) return balance;
			sample = sample ?? Sample();

			// Only active rules count, and they are also the siblings that compete for the tender.
			var active = rules.Where(rule => rule.IsActive).ToList();
			foreach (PostingRule rule in active)
			{
				// Takes only the first share, with no tender accounts, so a tender split by
				// payment type is not reflected in this check.
				double amount = PostingEngine.AmountFor(sample, rule, active);
				if (Data.Number.IsZero(amount)) continue;

				balance.Lines++;
				// A rule whose leg is neither Debit nor Credit still counts as a line but adds to
				// neither sum.
				if (rule.Leg == PostingLeg.Debit) balance.Debit += amount;
				else if (rule.Leg == PostingLeg.Credit) balance.Credit += amount;
			}

			return balance;
		}

		public sealed class Balance
		{
			public double Debit { get; set; }
			public double Credit { get; set; }
			public double Difference => Debit - Credit;
			/// <summary>
			/// Balanced within Number.IsZero's tolerance, the same test WriteEntry applies through
			/// IsEqualTo.
			/// </summary>
			public bool IsBalanced => Data.Number.IsZero(Difference);
			public int Lines { get; set; }
		}

		/// <summary>The generated postings the accounting engine writes into the books, by their ids.</summary>
		static readonly int[] ServicePostedTypes =
		{
			9003, // payroll
			9004, // depreciation
			9006, // shortage detected (under investigation)
			9007, // surplus detected (under investigation)
			9008, // shortage written off to expense
			9009, // shortage charged to the responsible
			9010, // surplus recognised as income
			9011, // loss written off to expense
			9012, // loss charged to the responsible
			9018, // cash book entry
			9019, // cash shortage under investigation
			9020, // cash surplus under investigation
			9022, // fixed asset shortage under investigation
			9023, // fixed asset surplus under investigation
			9024, // uncollectible receivable under investigation
			9025, // unrecognised payable under investigation
			9030, // landed cost
			9031, // transfer cost
		};

		/// <summary>
		/// Whether the type is posted at all, so its document can be tried against the rules.
		/// </summary>
		public static bool IsPosted(int operType)
		{
			// The engine's own types first, then the generated postings; 9005 and 9999 have labels
			// below but are in neither list, so IsPosted is false for them.
			if (System.Array.Exists(PostingEngine.SupportedOperTypes, type => type == operType)) return true;

			return System.Array.Exists(ServicePostedTypes, type => type == operType);
		}

		/// <summary>The editor's long name for a posted type (operations keep their global name).</summary>
		public static string DocumentLabel(int operType)
		{
			switch (operType)
			{
				case 9002: return Translator.GetString("Receipt for a sale");
				case 9001: return Translator.GetString("Payment for a purchase");
				case 9003: return Translator.GetString("Payroll");
				case 9004: return Translator.GetString("Depreciation");
				case 9999: return Translator.GetString("Year-end close");
				case 9005: return Translator.GetString("Manual");
				case 9006: return Translator.GetString("Shortage detected (investigation)");
				case 9007: return Translator.GetString("Surplus detected (investigation)");
				case 9008: return Translator.GetString("Shortage written off to expense");
				case 9009: return Translator.GetString("Shortage charged to the responsible");
				case 9010: return Translator.GetString("Surplus recognised as income");
				case 9011: return Translator.GetString("Loss written off to expense");
				case 9012: return Translator.GetString("Loss charged to the responsible");
				case 9018: return Translator.GetString("Cash book entry");
				case 9019: return Translator.GetString("Cash shortage under investigation");
				case 9020: return Translator.GetString("Cash surplus under investigation");
				case 9022: return Translator.GetString("Fixed asset shortage under investigation");
				case 9023: return Translator.GetString("Fixed asset surplus under investigation");
				case 9024: return Translator.GetString("Uncollectible receivable under investigation");
				case 9025: return Translator.GetString("Unrecognised payable under investigation");
				case 9030: return Translator.GetString("Landed cost");
				case 9031: return Translator.GetString("Transfer cost");
				default: return Translator.GetOperationTypeGlobalName((Data.OperationType)operType);
			}
		}

		/// <summary>
		/// The amount kinds a type's legs may ask for: a payroll run speaks the components of its own
		/// settlement, the cash and investigation registers post their gross figure, the landed and
		/// transfer costs their net, cost or gross, and everything else the four document amounts.
		/// </summary>
		public static AmountKind[] AmountKindsFor(int operType)
		{
			// Payroll types never offer the document amounts; their kinds give 0 in the engine's
			// AmountFor.
			if (operType == 9003)
			{
				return new[]
				{
					AmountKind.PayrollGross,
					AmountKind.PayrollDeductions,
					AmountKind.PayrollNet,
					AmountKind.PayrollEmployerCost,
					AmountKind.PayrollVacationProvision,
					AmountKind.PayrollSubsidyProvision,
					AmountKind.PayrollLaborTax,
					AmountKind.PayrollSocialSecurity,
					AmountKind.PayrollEmployerCostUnassigned,
				};
			}

			switch (operType)
			{
				case 9018:
				case 9019:
				case 9020:
				case 9022:
				case 9023:
				case 9024:
				case 9025:
					return new[] { AmountKind.Gross };

				// The investigation registers post the shortage / surplus figure: Gross on both legs.
				case 9006:
				case 9007:
				case 9008:
				case 9009:
				case 9010:
				case 9011:
				case 9012:
					return new[] { AmountKind.Gross };

				// The landed cost and the transfer cost.
				case 9030:
				case 9031:
					return new[] { AmountKind.Net, AmountKind.Cost, AmountKind.Gross };
			}

			return new[]
			{
				AmountKind.Gross,
				AmountKind.Net,
				AmountKind.Vat,
				AmountKind.Cost,
			};
		}
	}
}
