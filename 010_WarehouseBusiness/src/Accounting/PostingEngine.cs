using System;
using System.Collections.Generic;
using System.Linq;

namespace Warehouse.Business.Accounting
{
	/// <summary>
	/// Posts the operations engine's own documents into the double-entry books (ISA 625.1).
	///
	/// End-of-day runs either manually posting one day at a time, or turning a whole reporting
	/// period into books in a single pass (ISA 625.10). Either way the runs share one engine, one
	/// idempotency rule and one set of rules, so a period posting reproduces exactly the journal the
	/// nightly posting would have written.
	///
	/// The rule set (<see cref="PostingRule"/>) is what these posters used to hard-code, turned into
	/// data (Guide III.U.2.1): for each rule, the document amount that fills it
	/// (<see cref="PostingRule.AmountKind"/>) lands on its account and leg, so a document becomes
	/// balanced entry lines whatever the books expect and whatever the VAT setting.
	/// </summary>
	public class PostingEngine
	{
		/// <summary>The operation types the engine knows how to post.</summary>
		public static readonly int[] SupportedOperTypes =
		{
			2,   // OperationType.Sale
			1,   // OperationType.Purchase
			3,
			11,
			15,
			16,
			17,
			34,
			39,
			24,
			25,
			27,
			26,
			9002,  // a receipt for a sale
			9001   // a payment for a purchase
		};

		private const int SaleOperType = 2;
		private const int PurchaseOperType = 1;

		/// <summary>Posts the documents of every supported type dated in [dateFrom, dateTo].</summary>
		public PostingResult Post(DateTime dateFrom, DateTime dateTo, long userId)
		{
			return Post(dateFrom, dateTo, userId, SupportedOperTypes);
		}

		/// <summary>Posts the sales only.</summary>
		public PostingResult PostSales(DateTime dateFrom, DateTime dateTo, long userId)
		{
			return Post(dateFrom, dateTo, userId, new[] { SaleOperType });
		}

		/// <summary>
		/// Posts the documents of the given types dated in [dateFrom, dateTo]. Rerunnable: a document
		/// already posted is left alone, one whose totals have changed since is reversed and redone,
		/// one that has disappeared has its entry reversed.
		///
		/// Here the two dates may span a whole reporting period (ISA 625.10.1.4) rather than just the
		/// day being closed. They arrive as calendar dates, the dates a day runs the reports over, so
		/// <paramref name="dateTo"/> is taken by its day and the period written over every running
		/// second of it; a <c>dateTo</c> left at midnight would silently drop a period's last day of
		/// documents, which is the easiest way to have a posted journal that does not reconcile to the
		/// trade (ISA 625.10.3.3). A day's run passes the same value twice and is unchanged.
		/// </summary>
		public PostingResult Post(DateTime dateFrom, DateTime dateTo, long userId, int[] operTypes)
		{
			dateFrom = dateFrom.Date;
			// Widens dateTo to the last second of its day, so a period ending on the 31st takes
			// every document timed on the 31st; the same date passed twice gives the one day from
			// 00:00:00 to 23:59:59.
			dateTo = dateTo.Date.AddDays(1).AddSeconds(-1);
			var provider = BusinessDomain.DataAccessProvider;
			PostingResult result = new PostingResult();
			// The run is recorded before anything is posted, so even a failed pass leaves a run
			// row for the catch block to close with its error.
			long runId = provider.CreatePostingRun(System.DateTime.Now, dateFrom, dateTo,
				string.Join(",", operTypes), userId);
			result.RunId = runId;

			// Loaded once per run, outside the transaction, and shared by every document type
			// below.
			var accountsByClass = PartnerClassAccounts.LoadSafe();
			var accountsByCurrency = CurrencyAccounts.LoadSafe();
			var accountsByMethod = PaymentTypeAccounts.LoadSafe();

			try
			{
				bool applyVat = BusinessDomain.AppConfiguration.VATIncluded;
				long companyId = GetCurrentCompanyId();

				// Every type's reposts and reversals share this one transaction; an exception
				// leaves it uncompleted, so a failing run writes none of its entries.
				using (var transaction = new Warehouse.Data.DbTransaction(provider))
				{
					foreach (int operType in operTypes)
					{
						List<PostingRule> rules = PostingRule.GetForOperType(operType);
						// A type with no rules is skipped whole: its documents are not read, and
						// entries already posted for it are not reversed either.
						if (rules.Count == 0) continue; // no rules, nothing this type demands

						List<Warehouse.Data.PostableDocument> documents = provider.GetPostableDocuments(
							operType, dateFrom, dateTo, applyVat);
						var idsByDocument = provider.GetPostableSourceIds(operType, dateFrom, dateTo)
							.GroupBy(pair => pair.Value1)
							.ToDictionary(group => group.Key, group => group.Select(pair => pair.Value2).ToList());
						// Keyed by document; where one document has several entries only the first
						// is compared and replaced.
						var journalByDocument = provider.GetPostedDocumentEntries(operType, dateFrom, dateTo)
							.GroupBy(entry => entry.Value1)
							.ToDictionary(group => group.Key, group => group.First());

						foreach (Warehouse.Data.PostableDocument document in documents)
						{
							result.LinesWithoutCost += document.LinesWithoutCost;

							Warehouse.Data.ObjectsContainer<long, long, string> posted;
							bool alreadyPosted = journalByDocument.TryGetValue(document.Acct, out posted);
							// The stored hash stands for the document's totals: an equal hash
							// means the entry in the books is still right, so reruns leave it
							// untouched.
							if (alreadyPosted && posted.Value3 == document.Hash)
							{
								result.Skipped++;
								continue;
							}

							// The stale entry goes before the new one is written, so a changed
							// document never holds two entries at once.
							if (alreadyPosted)
								provider.DeleteJournalEntry(posted.Value2);

							List<long> sourceIds;
							if (!idsByDocument.TryGetValue(document.Acct, out sourceIds))
								sourceIds = new List<long>();

							if (WriteEntry(provider, operType, document, rules, runId, userId, companyId, sourceIds,
								accountsByClass, accountsByCurrency, accountsByMethod))
							{
								if (alreadyPosted) result.Updated++;
								else result.Created++;
							}
							else if (alreadyPosted)
							{
								// A changed document whose rules now yield no line keeps no entry:
								// the old one was deleted above and nothing replaces it.
								result.Reversed++; // now posts to nothing: its entry is gone
							}
							else
							{
								result.Skipped++;
							}
						}

						// A document that posted last run and is gone now must not stay in the books.
						var stillPresent = new HashSet<long>(documents.Select(document => document.Acct));
						// Entries whose document no longer falls in the date range or type are
						// deleted here, which is how a removed document gets reversed.
						foreach (var entry in journalByDocument.Where(pair => !stillPresent.Contains(pair.Key)))
						{
							provider.DeleteJournalEntry(entry.Value.Value2);
							result.Reversed++;
						}
					}

					// Counted as a success only once the transaction is completed; 1 and 2 are the
					// run status codes for success and failure.
					transaction.Complete();
				}

				result.Success = true;
				provider.CompletePostingRun(runId, System.DateTime.Now, result.Created, result.Updated,
					result.Reversed, 1, null);
			}
			catch (Exception exception)
			{
				result.Success = false;
				result.Error = exception.Message;
				provider.CompletePostingRun(runId, System.DateTime.Now, result.Created, result.Updated,
					result.Reversed, 2, exception.Message);
				// Rethrown after the run is closed, so the caller still sees the failure while the
				// run row keeps its message.
				throw;
			}

			return result;
		}

		/// <summary>
		/// Writes one document's entry from the rule set: every rule that carries an amount lands
		/// its share on its account and leg, so the entry balances by construction. Returns false for
		/// a document the rules post nothing for.
		/// </summary>
		private bool WriteEntry(
			Warehouse.Data.DataProvider provider,
			int operType,
			Warehouse.Data.PostableDocument document,
			List<PostingRule> rules,
			long runId,
			long userId,
			long companyId,
			List<long> sourceIds,
			PartnerClassAccounts classAccounts,
			CurrencyAccounts currencyAccounts = null,
			PaymentTypeAccounts paymentTypeAccounts = null)
		{
			// Each line keeps the foreign currency of the share it came from, next to the base
			// amount; a share settled in the base currency leaves all three at zero.
			var lines = new List<(long AccountId, double Debit, double Credit, long CurrencyId, double CurrencyRate,
				double AmountCurrency, string ElementCode, long CostCenterId)>();
			foreach (PostingRule rule in rules)
			{
				foreach (RuleShare share in SharesFor(document, rule, rules, operType, paymentTypeAccounts))
				{
					// Zero is judged by Number.IsZero, so a share within its tolerance of zero is
					// dropped too.
					if (Warehouse.Data.Number.IsZero(share.Amount)) continue; // nothing to post for this share

					// The share's own account wins over the rule's; the partner class and the currency
					// may then redirect it.
					long accountId = share.AccountId > 0 ? share.AccountId : rule.AccountId;
					// Order matters: the partner class may redirect the account first, then the
					// currency redirects the result of that.
					if (classAccounts != null) accountId = classAccounts.Resolve(document.PartnerId, accountId);
					if (currencyAccounts != null) accountId = currencyAccounts.Resolve(share.CurrencyId, accountId);

					var element = ExpenseDimensions.ElementFor(rule);
					var costCenterId = ExpenseDimensions.CostCenterFor(rule);
					lines.Add(rule.Leg == PostingLeg.Debit
						? (AccountId: accountId, Debit: share.Amount, Credit: 0d,
							share.CurrencyId, share.CurrencyRate, share.AmountCurrency, element, costCenterId)
						: (AccountId: accountId, Debit: 0d, Credit: share.Amount,
							share.CurrencyId, share.CurrencyRate, share.AmountCurrency, element, costCenterId));
				}
			}

			if (lines.Count == 0) return false;

			double debit = lines.Sum(line => line.Debit);
			double credit = lines.Sum(line => line.Credit);
			// Checked after all shares are summed, through Number.IsEqualTo's tolerance; one
			// unbalanced document throws and rolls back the whole run.
			if (!Warehouse.Data.Number.IsEqualTo(debit, credit))
			{
				// Refusing here keeps the engine's promise that every entry balances, and names the
				// document so the rule set can be fixed for what is actually posted.
				throw new System.InvalidOperationException(string.Format(
					"Posting rules for document {0}/{1} produce an unbalanced entry: debit {2}, credit {3}. " +
					"Check the rule set for this document type.",
					operType, document.DisplayAcct, debit, credit));
			}

			// ISA 625.7.2: the entry carries the period it posts into, so the GL Journal's
			// period-year filter and a closed period's protection both see it.
			long? periodId = ResolvePeriod(provider, document.Date);

			long entryId = provider.InsertJournalEntry(
				provider.GetNextJournalEntryNumber(document.Date),
				document.Date,
				periodId,
				EntryDescription(operType, document),
				operType,
				document.Acct,
				document.Hash,
				runId,
				userId);

			// Every line points at the first goods line, so a posted document's journal drills down
			// to the document's goods lines.
			long documentLineId = sourceIds.Count > 0 ? sourceIds[0] : 0;
			for (int i = 0; i < lines.Count; i++)
			{
				provider.InsertJournalLine(
					entryId, i + 1, lines[i].AccountId, lines[i].Debit, lines[i].Credit,
					document.PartnerId, document.LocationId, companyId, documentLineId, string.Empty,
					lines[i].CurrencyId, lines[i].CurrencyRate, lines[i].AmountCurrency, lines[i].ElementCode,
					lines[i].CostCenterId);
			}

			return true;
		}

		public static string EntryDescription(int operType, Warehouse.Data.PostableDocument document)
		{
			return string.Format("{0} {1}", DocumentLabel(operType), document.DisplayAcct);
		}

		private static string DocumentLabel(int operType)
		{
			switch (operType)
			{
				case SaleOperType: return Translator.GetString("Sale No.");
				case PurchaseOperType: return Translator.GetString("Purchase No.");
				case 9002: return Translator.GetString("Receipt for sale No.");
				case 9001: return Translator.GetString("Payment for purchase No.");
				default: return Translator.GetOperationTypeGlobalName((Warehouse.Data.OperationType)operType)
					+ " " + Translator.GetString("No.");
			}
		}

		/// <summary>One rule's share of a document: the amount, the foreign currency it settled in
		/// and, when the tender's own account applies, that account.</summary>
		public class RuleShare
		{
			/// <summary>The part of the document's amount this rule posts; zero posts no line.</summary>
			public double Amount { get; set; }
			/// <summary>The foreign currency this share was settled in; zero for a base-currency share.</summary>
			public long CurrencyId { get; set; }
			/// <summary>The rate of that currency; zero where the tenders did not agree on one.</summary>
			public double CurrencyRate { get; set; }
			/// <summary>The foreign-currency equivalent of this share; zero where there is no currency.</summary>
			public double AmountCurrency { get; set; }
			/// <summary>
			/// The account this share posts to, when the tender's payment type has its own account:
			/// a non-zero value wins over the rule's own. Zero leaves the rule in charge.
			/// </summary>
			public long AccountId { get; set; }
		}

		/// <summary>The first share of the rule's split, with no document type and no tender accounts.</summary>
		public static RuleShare ShareFor(
			Warehouse.Data.PostableDocument document,
			PostingRule rule,
			IEnumerable<PostingRule> siblings)
		{
			// Source type 0 has no money leg and the tender accounts are null, so the rule's own
			// account is never split here.
			return SharesFor(document, rule, siblings, 0, null)[0];
		}

		/// <summary>The leg money moves on for a document type: a receipt is money in (debit), a
		/// payment money out (credit); any other type has none.</summary>
		public static PostingLeg MoneyLegFor(int sourceType)
		{
			// Only the receipt and payment types have a money leg; the payment-type split in
			// SharesFor never applies to any other type.
			if (sourceType == 9002) return PostingLeg.Debit;
			if (sourceType == 9001) return PostingLeg.Credit;
			return PostingLeg.NotSet;
		}

		/// <summary>
		/// How the document's amount divides for a rule. A rule that does not ask for the gross, or a
		/// document with no tenders, takes its whole figure. Otherwise every tender goes to the most
		/// specific active rule on the same leg that matches it, and the tenders a rule wins are
		/// grouped by the account they post to: <paramref name="paymentTypeAccounts"/> turns the
		/// rule's account into the tender's own one on the money leg of <paramref name="sourceType"/>.
		/// </summary>
		public static List<RuleShare> SharesFor(
			Warehouse.Data.PostableDocument document,
			PostingRule rule,
			IEnumerable<PostingRule> siblings,
			int sourceType,
			PaymentTypeAccounts paymentTypeAccounts)
		{
			double amount = AmountFor(document, rule.AmountKind);
			// Only Gross is shared out among the tenders; Net, VAT and Cost always post whole
			// against the rule that asks for them.
			if (document.Tenders == null || document.Tenders.Count == 0 || rule.AmountKind != AmountKind.Gross)
			{
				return new List<RuleShare> { new RuleShare { Amount = amount } };
			}

			// Every rule on the leg is a candidate for every tender, the most specific one that matches
			// winning it.
			var sameLeg = (siblings ?? Enumerable.Empty<PostingRule>())
				.Where(other => other.IsActive && other.Leg == rule.Leg && other.AmountKind == rule.AmountKind)
				.ToList();

			// Whether the payment types' own accounts split the leg this rule stands for.
			bool splitByPaymentType = paymentTypeAccounts != null && !paymentTypeAccounts.IsEmpty
				&& rule.Leg == MoneyLegFor(sourceType);

			// One share per account: the tenders posting to the same account fold into one line.
			var shares = new List<RuleShare>();
			var byAccount = new Dictionary<long, RuleShare>();
			var folded = new HashSet<RuleShare>();
			foreach (Warehouse.Data.TenderShare tender in document.Tenders)
			{
				// Matched by reference: the rule must be the very instance in siblings, or it wins
				// no tender at all.
				if (!ReferenceEquals(BestRuleFor(tender, sameLeg), rule)) continue;

				long accountId = splitByPaymentType
					? paymentTypeAccounts.Resolve(tender.PaymentTypeId, rule.AccountId) : rule.AccountId;

				RuleShare share;
				if (!byAccount.TryGetValue(accountId, out share))
				{
					// The rule's own account stays implied by a zero.
					share = new RuleShare { AccountId = accountId == rule.AccountId ? 0 : accountId };
					byAccount[accountId] = share;
					shares.Add(share);
					folded.Add(share);
				}

				// Remove returns true only the first time a share is folded, and that marks the
				// tender that fixes the currency and rate.
				Fold(share, tender, folded.Remove(share));
			}

			// A share left with no single currency carries no foreign equivalent.
			foreach (RuleShare share in shares)
				if (share.CurrencyId == 0) share.AmountCurrency = 0;

			// Never returns an empty list, so ShareFor's [0] always has an element.
			if (shares.Count == 0)
			{
				// A rule that wins no tender gets one empty share, which posts nothing.
				shares.Add(new RuleShare());
			}

			return shares;
		}

		/// <summary>One tender folded into the account's running share: the base and foreign amounts
		/// add, and the currency and rate stay where the tenders agreed on them -- the first tender's
		/// own, then zero once they differ.</summary>
		private static void Fold(RuleShare share, Warehouse.Data.TenderShare tender, bool first)
		{
			// Amounts always add up; only the currency and rate are dropped when tenders disagree,
			// e.g. USD at 1.1 plus EUR gives currency 0 and rate 0.
			share.Amount += tender.Amount;
			share.AmountCurrency += tender.AmountCurrency;
			if (first)
			{
				share.CurrencyId = tender.CurrencyId;
				share.CurrencyRate = tender.Rate;
			}
			else if (share.CurrencyId != tender.CurrencyId)
			{
				share.CurrencyId = 0;
				share.CurrencyRate = 0;
			}
			else if (!Warehouse.Data.Number.IsEqualTo(share.CurrencyRate, tender.Rate))
			{
				share.CurrencyRate = 0;
			}
		}

		/// <summary>The most specific rule on its leg that matches a tender: the one naming the tender's
		/// method wins over the one that just names a currency, and either over a default. A tender
		/// class no rule names takes the leg's default rather than being left out of the books.
		/// Null where there is no default -- a leg the rule set does not post, whose settlement
		/// posts nothing.</summary>
		private static PostingRule BestRuleFor(Warehouse.Data.TenderShare tender, List<PostingRule> sameLeg)
		{
			PostingRule best = null;
			int bestSpecificity = -1;
			foreach (PostingRule other in sameLeg)
			{
				// Zero on a rule means any method or any currency, so the plain rule matches every
				// tender.
				if (other.PaymentMethod != 0 && other.PaymentMethod != tender.PaymentMethod) continue;
				if (other.CurrencyId != 0 && other.CurrencyId != tender.CurrencyId) continue;

				// Method counts 2, currency 1: a method-only rule (2) beats a currency-only rule
				// (1); both together give 3. On a tie the first rule in the list wins, since only
				// a strictly higher score replaces it.
				int specificity = (other.PaymentMethod != 0 ? 2 : 0) + (other.CurrencyId != 0 ? 1 : 0);
				if (specificity > bestSpecificity)
				{
					best = other;
					bestSpecificity = specificity;
				}
			}

			return best;
		}

		/// <summary>The amount of the first share the rule takes of the document.</summary>
		public static double AmountFor(
			Warehouse.Data.PostableDocument document,
			PostingRule rule,
			IEnumerable<PostingRule> siblings)
		{
			return ShareFor(document, rule, siblings).Amount;
		}

		/// <summary>The document figure a rule's amount kind names.</summary>
		internal static double AmountFor(
			Warehouse.Data.PostableDocument document,
			AmountKind kind)
		{
			switch (kind)
			{
				case AmountKind.Gross: return document.Gross;
				case AmountKind.Net: return document.Net;
				case AmountKind.Vat: return document.Vat;
				case AmountKind.Cost: return document.Cost;
				// An amount kind not listed here, such as the payroll kinds, gives 0, so a rule of
				// that kind posts nothing through this engine.
				default: return 0; // other kinds carry no document figure
			}
		}

		/// <summary>
		/// The accounting period (ISA 625.3.2) the journal date falls into, for the posting to
		/// carry. No period covering the date gives null (periods are optional), while one that
		/// <i>covers</i> the date but is not open refuses the posting (ISA 625.4.2.2): entries
		/// into a closed or closing period must be deliberate operations, not a side effect of a
		/// ringing cash register.
		/// </summary>
		internal static long? ResolvePeriod(Warehouse.Data.DataProvider provider, DateTime date)
		{
			Warehouse.Data.ObjectsContainer<long, int> period = provider.GetPeriodForDate(date);
			if (period == null) return null;

			PeriodStatus status = (PeriodStatus)period.Value2;
			// Only an Open period takes postings; no covering period at all gives null and still
			// posts.
			if (status != PeriodStatus.Open)
			{
				throw new System.InvalidOperationException(string.Format(
					"The accounting period covering {0:d} is {1}; reopen it before posting.",
					date, status));
			}

			return period.Value1;
		}

		private static long GetCurrentCompanyId()
		{
			try
			{
				return BusinessDomain.CurrentCompany != null
					? BusinessDomain.CurrentCompany.Id : 0;
			}
			catch
			{
				return 0;
			}
		}

		public class PostingResult
		{
			public long RunId { get; set; }
			public int Created { get; set; }
			public int Updated { get; set; }
			public int Reversed { get; set; }
			public int Skipped { get; set; }
			/// <summary>Goods lines that could not be valued this pass (see PostableDocument.LinesWithoutCost).</summary>
			public int LinesWithoutCost { get; set; }
			public bool Success { get; set; }
			public string Error { get; set; }
		}
	}
}
