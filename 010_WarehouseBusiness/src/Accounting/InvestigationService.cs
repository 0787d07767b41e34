/*
 * Turns measured stock and cash differences into open investigation files, each paired with a
 * journal entry posted from the posting rules of a fixed rule type, and later closes each file
 * with a second entry chosen by its resolution. Detect, DetectCash, Open and Resolve all end in
 * WriteEntry, the single place that turns gross rules into balanced journal lines. Every detection
 * path first calls VoidOpenFor on the same source, so a re-run replaces the earlier file and its
 * entry instead of adding a second one. A file that needs approval must reach the approved state
 * through RequestApproval and OnApprovalDecided before Resolve accepts it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Business.Approvals;
using Warehouse.Data;

namespace Warehouse.Business.Accounting
{
	/// <summary>
	/// Records an inventory difference that was found but could not be explained,
	/// holds it as a balance <b>under investigation</b> until the difference is
	/// resolved as an income, an expense, or a charge to a responsible person.
	///
	/// The entry this writes is posted straight from a rule in <c>acc_posting_rules</c>,
	/// so the books take the account chosen there. Others - different vocabularies for
	/// the same business - put their own account in the same rule, with no code change.
	/// </summary>
	public class InvestigationService
	{
		/// <summary>
		/// Separates the two sides of a revalued document's lines. A re-costing keeps
		/// the items and moves only a cost, so a positive move is a surplus and a
		/// negative one a shortage. Pure, because the line values come from a database.
		/// </summary>
		public static (double shortage, double surplus) MeasureDeltas(
			IEnumerable<(double oldCost, double newCost, double quantity)> lines)
		{
			double shortage = 0;
			double surplus = 0;
			foreach (var line in lines)
			{
				// Example: a line moving from 10.00 to 8.00 over 3 units gives a delta of -6,
				// adding 6 to shortage. A line moving from 5 to 7 over 2 units adds 4 to surplus.
				double delta = (line.newCost - line.oldCost) * line.quantity;
				// Both totals are kept as positive magnitudes. A zero delta falls to the surplus
				// branch but adds nothing.
				if (delta < 0) shortage += -delta;
				else surplus += delta;
			}
			// Rounding happens once on the totals, not per line, so many sub-cent deltas still add
			// up before the result is cut to two places. An empty sequence returns (0, 0).
			return (
				Math.Round(shortage, 2),
				Math.Round(surplus, 2));
		}

		/// <summary>
		/// Turns a measured stock difference into journal entries and open files.
		///
		/// Called from the revaluation that measured it, inside the document's own
		/// transaction, once a revaluation can run against a kept item: a document that
		/// re-costs goods already sold moves inventory without moving cost, and the move
		/// is exactly the shortage or surplus this file records. Until then an inventory
		/// difference arises only in stock-taking, where no document's transaction is
		/// open to carry it.
		/// </summary>
		public int Detect(int sourceOperType, long sourceAcct,
			long locationId, DateTime date, double shortage, double surplus, long userId)
		{
			// A document can be saved, detected, saved again and detected once more,
			// leaving an open file for the document twice. Whatever else a double count
			// does, it races a resolution that is already between its status read and
			// its marking.
			VoidOpenFor(sourceOperType, sourceAcct);
			// Counts the files actually written, 0, 1 or 2. A side is skipped when its amount is
			// not positive, and WriteDetection returns false when its rule type has no posting
			// rules, so a book with no rules configured records nothing and returns 0.
			int detected = 0;
			// 9006 and 9007 are the rule types DetectionRuleFor returns for an inventory shortage
			// and surplus. The short-circuit means WriteDetection is never reached for a zero
			// side.
			if (shortage > 0
				&& WriteDetection(InvestigationKind.Shortage, 9006,
					sourceOperType, sourceAcct, locationId, date, shortage, userId))
				detected++;
			if (surplus > 0
				&& WriteDetection(InvestigationKind.Surplus, 9007,
					sourceOperType, sourceAcct, locationId, date, surplus, userId))
				detected++;
			return detected;
		}

		/// <summary>
		/// Detects a cash count's variation. A short count writes a shortage, an
		/// over-count a surplus. Unlike the stock-taking path this opens its own
		/// transaction, because a count is measured on a screen rather than inside
		/// another document's save.
		/// Returns the id of the investigation just detected, or null when the count
		/// matched the books.
		/// </summary>
		public long? DetectCash(long cashCountId, long locationId, DateTime date,
			double difference, long userId)
		{
			// A difference under half a cent counts as a match. Example: a count of 1000.004
			// against 1000.00 gives 0.004, so no file is written, yet any open file from an
			// earlier count of the same id is still voided in its own transaction, so a recount
			// that now agrees withdraws the earlier difference.
			if (Math.Abs(difference) < 0.005)
			{
				using (var voidScope = new DbTransaction(BusinessDomain.DataAccessProvider))
				{
					VoidOpenFor(9021, cashCountId);
					voidScope.Complete();
				}
				return null;
			}

			// When the location has no mapping, cashTypeId stays 0 and WithLegAccount leaves the
			// rules unchanged, so the entry posts to the rule's own accounts.
			CashbookPostingService.LocationMap().TryGetValue(locationId, out var cashTypeId);

			bool detected;
			using (var scope = new DbTransaction(BusinessDomain.DataAccessProvider))
			{
				// Voiding and writing share one transaction, so a failure while writing the new
				// file also rolls back the withdrawal of the old one.
				VoidOpenFor(9021, cashCountId);

				// A negative difference is a short count: its positive magnitude goes to rule 9019
				// with the mapped id substituted on the credit leg. A positive one goes to 9020
				// with it on the debit leg. Example: a difference of -25.50 writes a 25.50
				// shortage.
				detected = difference < 0
					? WriteDetection(InvestigationKind.Shortage, 9019,
						9021, cashCountId, locationId, date, -difference, userId,
						Translator.GetString("cash count"),
						overrideLeg: PostingLeg.Credit, overrideAccountId: cashTypeId)
					: WriteDetection(InvestigationKind.Surplus, 9020,
						9021, cashCountId, locationId, date,  difference, userId,
						Translator.GetString("cash count"),
						overrideLeg: PostingLeg.Debit, overrideAccountId: cashTypeId);

				scope.Complete();
			}

			// False means the rule type had no posting rules, so nothing was written even though
			// the earlier file was voided.
			if (!detected) return null;

			// The id is read back by source rather than returned by WriteDetection. Because
			// VoidOpenFor ran first in the same transaction, the open file found here is the one
			// just written.
			return InventoryInvestigation
				.GetOpenForSource(9021, cashCountId)
				.Select(open => (long?)open.Id)
				.FirstOrDefault();
		}

		/// <summary>
		/// Resolves an open investigation: writes the closing entry against the
		/// rule for the chosen treatment and marks the investigation.
		/// </summary>
		public long Resolve(InventoryInvestigation investigation, InvestigationResolution resolution,
			long? partnerId, string note, long userId)
		{
			// The checks run in order, and the first failure throws before anything is written:
			// status, approval, a resolution matching the kind, then a partner when a person is
			// charged.
			if (investigation == null) throw new ArgumentNullException(nameof(investigation));
			if (investigation.Status != InvestigationStatus.Open)
				throw new InvalidOperationException(
					Translator.GetString("This investigation is already resolved."));

			// RequiresApproval treats a failing approval check as no approval needed, so in that
			// case an unapproved file passes here.
			if (RequiresApproval(investigation)
				&& investigation.ApprovalState != FileApprovalState.Approved)
				throw new InvalidOperationException(Translator.GetString(
					"The adjustment file needs the approval of the board before it can be resolved. Request it first."));

			// A shortage is not re-chosen as surplus income, nor a surplus charged back
			// to a person who is owed it.
			bool settlementMatchesKind =
				(investigation.Kind == InvestigationKind.Surplus)
					? resolution == InvestigationResolution.Income
					: resolution == InvestigationResolution.Expense
						|| resolution == InvestigationResolution.Responsible;
			// A surplus accepts only Income. Every other kind, a loss included, accepts only
			// Expense or Responsible.
			if (!settlementMatchesKind)
				throw new InvalidOperationException(
					Translator.GetString("That resolution does not apply to this kind of investigation."));

			// Null and non-positive ids are both rejected, because 0 is what WriteEntry receives
			// when there is no partner.
			if (resolution == InvestigationResolution.Responsible && (partnerId == null || partnerId <= 0))
				throw new InvalidOperationException(
					Translator.GetString("Charging a responsible person requires choosing who."));

			// Example: a shortage written off to expense uses 9008, and one charged to a person
			// uses 9009. A loss uses 9011 and 9012 for the same choices. A surplus, which the
			// check above limits to income, uses 9010.
			int ruleType = (investigation.Kind == InvestigationKind.Loss)
				? (resolution == InvestigationResolution.Expense ? 9011
					: resolution == InvestigationResolution.Responsible ? 9012
					: 9010)
				: (resolution == InvestigationResolution.Expense ? 9008
					: resolution == InvestigationResolution.Responsible ? 9009
					: 9010);

			// An empty rule set throws before the transaction opens, so the investigation stays
			// open and can be resolved once rules are added.
			List<PostingRule> rules = PostingRule.GetForOperType(ruleType);
			if (rules.Count == 0)
				throw new InvalidOperationException(
					Translator.GetString("No posting rules are defined for this resolution."));

			string kindLabel = investigation.Kind == InvestigationKind.Shortage
				? Translator.GetString("Shortage")
				: investigation.Kind == InvestigationKind.Loss
					? Translator.GetString("Loss")
					: Translator.GetString("Surplus");
			string resolutionLabel = resolution == InvestigationResolution.Expense
				? Translator.GetString("written off to expense")
				: resolution == InvestigationResolution.Responsible
					? Translator.GetString("charged to the responsible")
					: Translator.GetString("recognised as income");
			string description = $"{kindLabel} #{investigation.Id} — {resolutionLabel}";

			var provider = BusinessDomain.DataAccessProvider;
			long entryId;

			using (var scope = new DbTransaction(provider))
			{
				// The closing entry is dated today, not on the detection date. It takes the file's
				// own amount and location, and its source is the investigation id under the
				// resolution rule type. With no partner, 0 is posted on every line.
				entryId = WriteEntry(provider, rules, ruleType, investigation.Id,
					DateTime.Now.Date, description,
					investigation.Amount, partnerId ?? 0L, investigation.LocationId, userId);

				// Marking inside the same transaction ties the file to its closing entry. If the
				// mark fails, the entry rolls back with it and the file stays open.
				investigation.MarkResolved(resolution, partnerId, note, entryId);

				scope.Complete();
			}

			return entryId;
		}

		/// <summary>
		/// Reads the subject off the transaction that produced the difference. Cash
		/// wrote nothing naming itself before, so a count is told apart from a
		/// stock-taking by its source type.
		/// </summary>
		public static InvestigationSubject SubjectFor(int sourceOperType) =>
			sourceOperType == 9021
				? InvestigationSubject.Cash
				: InvestigationSubject.Inventory;

		/// <summary>
		/// The rule that recognises a difference for a subject and its direction, the
		/// one the detection and the file's account display both read.
		///
		/// A receivable has no surplus rule and a payable has no shortage one.
		/// </summary>
		public static int DetectionRuleFor(InvestigationSubject subject, InvestigationKind kind)
		{
			// A result of 0 means no rule: Open then posts nothing. ValidateOpen already rejects
			// the receivable-surplus and payable-non-surplus pairs that map to 0 here. For fixed
			// assets and cash, any kind other than Surplus, a loss included, maps to the shortage
			// rule.
			switch (subject)
			{
				case InvestigationSubject.Inventory:
					return kind == InvestigationKind.Surplus
						? 9007
						: kind == InvestigationKind.Shortage ? 9006 : 0;
				case InvestigationSubject.FixedAsset:
					return kind == InvestigationKind.Surplus
						? 9023
						: 9022;
				case InvestigationSubject.Cash:
					return kind == InvestigationKind.Surplus
						? 9020
						: 9019;
				case InvestigationSubject.Receivable:
					return kind == InvestigationKind.Surplus ? 0 : 9024;
				case InvestigationSubject.Payable:
					return kind == InvestigationKind.Surplus ? 9025 : 0;
				default:
					return 0;
			}
		}

		/// <summary>
		/// Readiness of a file for saving, or null when it can be written. Pure, so the
		/// rule is pinned by a test without a database: the form blocks on it, and the
		/// service re-checks it so a caller that is not the form cannot slip past.
		/// </summary>
		public static string ValidateOpen(InventoryInvestigation file)
		{
			// Only the first failure is reported. The receivable and payable checks mirror the 0
			// results of DetectionRuleFor.
			if (file == null) return Translator.GetString("No adjustment file was supplied.");
			if (file.Amount <= 0)
				return Translator.GetString("The adjustment file needs an amount greater than zero.");
			if (file.Date == default)
				return Translator.GetString("The adjustment file needs the date the difference was detected.");
			if (string.IsNullOrWhiteSpace(file.Description))
				return Translator.GetString("Describe the asset or balance the file is about.");
			if (file.Subject == InvestigationSubject.Receivable && file.Kind == InvestigationKind.Surplus)
				return Translator.GetString("A receivable is written off as a loss, not as a surplus.");
			if (file.Subject == InvestigationSubject.Payable && file.Kind != InvestigationKind.Surplus)
				return Translator.GetString("A payable the supplier does not recognise is a surplus.");
			return null;
		}

		/// <summary>
		/// Opens a manually created adjustment file and, where the configured rules say so,
		/// posts its detection entry - the recognition of the difference that an inventory
		/// count produces on its own, available on any balance that carries one.
		///
		/// The rule that recognises the difference is the one the subject says, and the
		/// file's accounts are taken from it when left blank.
		/// </summary>
		public InventoryInvestigation Open(InventoryInvestigation file, long userId)
		{
			string problem = ValidateOpen(file);
			if (problem != null) throw new InvalidOperationException(problem);

			// Status, creator and rounding are set after validation and override whatever the
			// caller supplied. A source type of 0 becomes 9005, the type ManualJournalService
			// writes for manual entries.
			file.Status = InvestigationStatus.Open;
			file.CreatedByUserId = userId;
			if (file.SourceOperType == 0) file.SourceOperType = 9005;
			file.Amount = Math.Round(file.Amount, 2);

			// A subject and kind with no detection rule give ruleType 0 and an empty rule list, so
			// the file is inserted with no detection entry.
			int ruleType = DetectionRuleFor(file.Subject, file.Kind);
			List<PostingRule> rules = ruleType > 0 ? PostingRule.GetForOperType(ruleType) : new List<PostingRule>();

			// A blank account falls back to the matching posting rule, which is what the
			// file was written from. An operator who names one of his own keeps it.
			if (rules.Count > 0)
			{
				// A surplus registers on the credit leg and originates on the debit leg, and every
				// other kind the reverse. This matches how WriteDetection fills the same two
				// fields.
				if (string.IsNullOrWhiteSpace(file.RegisteredAccount))
					file.RegisteredAccount = RuleAccountCode(rules,
						file.Kind == InvestigationKind.Surplus ? PostingLeg.Credit : PostingLeg.Debit);
				if (string.IsNullOrWhiteSpace(file.OriginAccount))
					file.OriginAccount = RuleAccountCode(rules,
						file.Kind == InvestigationKind.Surplus ? PostingLeg.Debit : PostingLeg.Credit);
			}

			var provider = BusinessDomain.DataAccessProvider;
			using (var scope = new DbTransaction(provider))
			{
				// Insert comes first because the entry's source is the file's id, which exists
				// only after the insert. Both steps share the transaction, so a failed posting
				// also removes the file.
				file.Insert();
				if (rules.Count > 0)
				{
					string description = $"{Translator.GetString("Adjustment file")} {file.NumberLabel} — {file.Description}";
					// The description is cut to 255 characters, so a long file description loses
					// its tail in the journal but not on the file.
					long entryId = WriteEntry(provider, rules, ruleType, file.Id, file.Date,
						description.Length > 255
							? description.Substring(0, 255)
							: description,
						file.Amount, 0, file.LocationId, userId);
					file.SetDetectionEntry(entryId);
				}
				scope.Complete();
			}
			return file;
		}

		/// <summary>
		/// True when an approval rule covers an adjustment file of this amount.
		/// A book whose approval check fails writes the file straight away.
		/// </summary>
		public static bool RequiresApproval(InventoryInvestigation file)
		{
			try
			{
				// Any exception is read as no approval needed, and the file is then resolvable
				// without a decision.
				return new ApprovalService().Requires("AdjustmentFile", file.Amount);
			}
			catch { return false; }
		}

		/// <summary>
		/// Raises the approval request this file's amount creates and stamps the
		/// resulting state on the file, which is also returned.
		/// </summary>
		public FileApprovalState RequestApproval(InventoryInvestigation file, long userId)
		{
			// Only open files may be sent for approval. A resolved or voided one throws before any
			// request is raised.
			if (file.Status != InvestigationStatus.Open)
				throw new InvalidOperationException(
					Translator.GetString("This investigation is already resolved."));

			string subject = $"{Translator.GetString("Adjustment file")} {file.NumberLabel} · {file.Description}";
			var request = new ApprovalService().Request("AdjustmentFile", file.Id,
				subject, file.Amount, userId);

			// No rule means the book runs without approvals: the file is not held
			// for a decision that can never be made, it proceeds as approved.
			var state = request == null ? FileApprovalState.Approved
				: request.Status == ApprovalStatus.Approved ? FileApprovalState.Approved
				: request.Status == ApprovalStatus.Pending ? FileApprovalState.Pending
				: FileApprovalState.Rejected;
			// The state is stored on the file and returned. A Pending state waits for
			// OnApprovalDecided to move it on.
			file.SetApprovalState(state);
			return state;
		}

		/// <summary>
		/// Called after a decision is recorded. The approvals module cannot know the
		/// files exist, so the file listens rather than the module reaching in.
		/// </summary>
		public void OnApprovalDecided(ApprovalInstance instance)
		{
			// Decisions on any other target type are ignored, as is a file id that no longer
			// loads.
			if (instance == null || instance.TargetType != "AdjustmentFile") return;

			var file = InventoryInvestigation.GetById(instance.TargetId);
			if (file == null) return;

			// Only final statuses change the file: approval sets Approved, and a rejection or
			// cancellation sets Rejected. Any other status leaves the state as it was.
			if (instance.Status == ApprovalStatus.Approved)
				file.SetApprovalState(FileApprovalState.Approved);
			else if (instance.Status == ApprovalStatus.Rejected || instance.Status == ApprovalStatus.Cancelled)
				file.SetApprovalState(FileApprovalState.Rejected);
		}

		/// <summary>
		/// Substitutes a caller-chosen account for the gross rules of one leg. The rules
		/// are returned unchanged when no leg or no account is given.
		/// </summary>
		public static List<PostingRule> WithLegAccount(List<PostingRule> rules, PostingLeg leg, long accountId)
		{
			// When no substitution applies, the input list itself comes back, not a copy. Example:
			// with leg Credit and account 57, each credit gross rule is copied with account 57,
			// while debit rules and non-gross credit rules pass through as the same objects. The
			// input list and its rules are never altered.
			if (leg == PostingLeg.NotSet || accountId <= 0) return rules;
			return rules.Select(rule => rule.Leg == leg && rule.AmountKind == AmountKind.Gross
				? new PostingRule
				{
					Id = rule.Id, OperType = rule.OperType, Leg = rule.Leg, AmountKind = rule.AmountKind,
					AccountId = accountId, Priority = rule.Priority, IsActive = rule.IsActive,
					PaymentMethod = rule.PaymentMethod, CurrencyId = rule.CurrencyId,
					ElementCode = rule.ElementCode, CostCenterId = rule.CostCenterId
				} : rule).ToList();
		}

		/// <summary>Code of the account a leg of these rules posts against, for mirroring onto the file.</summary>
		private static string RuleAccountCode(IEnumerable<PostingRule> rules, PostingLeg leg)
		{
			try
			{
				// Only the first rule on the leg is used. A missing rule, an unknown account or
				// any failure gives an empty code instead of throwing, so the file can still be
				// written.
				var rule = rules.FirstOrDefault(r => r.Leg == leg);
				return rule != null ? (Account.GetById(rule.AccountId)?.Code ?? string.Empty) : string.Empty;
			}
			catch { return string.Empty; }
		}

		/// <summary>
		/// Records a loss whose asset left the books through a posted expense, for example
		/// returned goods the supplier rejected or stock withdrawn and destroyed. The entry
		/// already exists and posted: this opens the balance under investigation that the
		/// loss rules then settle to a treatment.
		/// </summary>
		public bool RecordLoss(int sourceOperType, long sourceAcct, long locationId,
			DateTime date, double amount, long userId)
		{
			// The earlier open file for the source is withdrawn even when this call then records
			// nothing, so a re-run with a zero amount clears the previous loss.
			VoidOpenFor(sourceOperType, sourceAcct);

			// A loss is recorded only when rule type 9011, the one Resolve uses to write a loss
			// off to expense, has rules.
			if (amount <= 0 || PostingRule.GetForOperType(9011).Count == 0)
				return false;

			// No detection entry is written here or attached to the file, so a later VoidOpenFor
			// only marks it voided. Subject, circumstance and accounts are left at their defaults.
			var investigation = new InventoryInvestigation
			{
				Kind = InvestigationKind.Loss,
				SourceOperType = sourceOperType,
				SourceAcct = sourceAcct,
				LocationId = locationId,
				Date = date,
				Amount = Math.Round(amount, 2),
				Status = InvestigationStatus.Open,
				CreatedByUserId = userId
			};
			investigation.Insert();
			return true;
		}

		/// <summary>
		/// Withdraws every open file an entry or document raised, together with the
		/// journal entry that recognised it.
		///
		/// A detection clears the difference its record still holds, so the same
		/// difference is present in the record, in the recognition, and in the open
		/// file. Deleting the record without the pair leaves the other two saying a
		/// difference exists that no longer does, and the trial balance stops summing.
		/// </summary>
		public void VoidOpenFor(int sourceOperType, long sourceAcct)
		{
			var provider = BusinessDomain.DataAccessProvider;
			// Every open file for the pair is handled, so two files left by repeated saves are
			// both cleared. No transaction is opened here. The caller's transaction, as in
			// DetectCash, commits the deletions and marks together with whatever replaces them.
			foreach (var open in InventoryInvestigation.GetOpenForSource(sourceOperType, sourceAcct))
			{
				// The entry goes before the mark, so a failure between the two leaves
				// an open file that still carries its detection, the state that was
				// before, rather than a resolved one with nothing behind it.
				if (open.DetectionEntryId.HasValue)
					provider.DeleteJournalEntry(open.DetectionEntryId.Value);

				open.MarkVoided();
			}
		}

		/// <summary>
		/// Records the file and the entry that recognises the difference.
		///
		/// The file is written first, so the entry's source is the file itself, under
		/// the detection rule's type.
		/// </summary>
		bool WriteDetection(InvestigationKind kind, int ruleType, int sourceOperType,
			long sourceAcct, long locationId, DateTime date, double amount, long userId,
			string sourceLabel = null, PostingLeg overrideLeg = PostingLeg.NotSet,
			long overrideAccountId = 0)
		{
			// With no rules the method returns false before writing anything, so no file is left
			// without its entry.
			List<PostingRule> rules = PostingRule.GetForOperType(ruleType);
			if (rules.Count == 0) return false;
			// The override is applied before the accounts are read, so a substituted account also
			// shows as the file's registered or origin account.
			rules = WithLegAccount(rules, overrideLeg, overrideAccountId);

			var file = new InventoryInvestigation
			{
				Kind = kind,
				SourceOperType = sourceOperType,
				SourceAcct = sourceAcct,
				LocationId = locationId,
				Date = date,
				Amount = Math.Round(amount, 2),
				Status = InvestigationStatus.Open,
				CreatedByUserId = userId,
				Subject = SubjectFor(sourceOperType),
				Circumstance = sourceLabel ?? Translator.GetString("stock-taking"),
				RegisteredAccount = RuleAccountCode(rules,
					kind == InvestigationKind.Surplus ? PostingLeg.Credit : PostingLeg.Debit),
				OriginAccount = RuleAccountCode(rules,
					kind == InvestigationKind.Surplus ? PostingLeg.Debit : PostingLeg.Credit)
			};
			// The file is inserted before the entry so that its id can be the entry's source. The
			// caller's transaction holds both.
			file.Insert();

			// Example: a surplus from cash count 15 is described as "Surplus under investigation —
			// cash count #15".
			string label = sourceLabel ?? Translator.GetString("stock-taking");
			string description = (kind == InvestigationKind.Shortage
				? Translator.GetString("Shortage under investigation")
				: Translator.GetString("Surplus under investigation"))
				+ $" — {label} #{sourceAcct}";

			var provider = BusinessDomain.DataAccessProvider;
			// The entry is written under the detection rule type, with the file id as its source
			// and no partner.
			long entryId = WriteEntry(provider, rules, ruleType, file.Id, date,
				description, file.Amount, 0, locationId, userId);

			// Written in a second statement because the file predates the entry.
			provider.ExecuteNonQuery(
				"UPDATE acc_investigations SET DetectionEntryID = @entryId WHERE ID = @id",
				new DbParam("entryId", entryId), new DbParam("id", file.Id));
			return true;
		}

		static long WriteEntry(DataProvider provider, List<PostingRule> rules,
			int sourceType, long sourceAcct, DateTime date, string description,
			double amount, long partnerId, long locationId, long userId)
		{
			var lines = new List<(long account, double debit, double credit, string elementCode, long costCenterId)>();
			// Each gross rule contributes one line carrying the whole amount on its leg, and rules
			// of other amount kinds are ignored. Element code and cost center come from
			// ExpenseDimensions, rule by rule.
			foreach (PostingRule rule in rules.Where(r => r.AmountKind == AmountKind.Gross))
			{
				var engine = ExpenseDimensions.ElementFor(rule);
				lines.Add(rule.Leg == PostingLeg.Debit
					? (account: rule.AccountId, debit: amount, credit: 0d, elementCode: engine, costCenterId: ExpenseDimensions.CostCenterFor(rule))
					: (account: rule.AccountId, debit: 0d, credit: amount, elementCode: engine, costCenterId: ExpenseDimensions.CostCenterFor(rule)));
			}

			// A set of gross rules should balance by construction. Verifying it keeps a
			// rule set edited out of shape from producing an accepted unbalanced entry.
			double debit = lines.Sum(line => line.debit);
			// Example: one debit and one credit gross rule on 150.00 give 150 against 150 and
			// pass. Two debit rules and one credit rule give 300 against 150 and throw. No gross
			// rules at all also throws, so an empty entry is never written.
			double credit = lines.Sum(line => line.credit);
			if (lines.Count == 0 || !Number.IsEqualTo(debit, credit))
				throw new InvalidOperationException(
					Translator.GetString("The investigation posting rules produce an unbalanced entry."));

			// The period is resolved from the entry date and the number is drawn for that date, so
			// a back-dated entry lands in its own period.
			long? periodId = PostingEngine.ResolvePeriod(provider, date);
			long entryId = provider.InsertJournalEntry(
				provider.GetNextJournalEntryNumber(date), date, periodId,
				description, sourceType, sourceAcct, string.Empty, null, userId);

			// Lines are numbered from 1 in rule order, and each carries the same partner, location
			// and company id.
			for (int i = 0; i < lines.Count; i++)
			{
				provider.InsertJournalLine(entryId, i + 1, lines[i].account,
					lines[i].debit, lines[i].credit, partnerId, locationId,
					GetCurrentCompanyId(), 0L, string.Empty, 0L, 0d, 0d,
					lines[i].elementCode, lines[i].costCenterId);
			}
			return entryId;
		}

		/// <summary>
		/// Returns 0 when no company is current or reading it throws, so a posting never fails on
		/// the company lookup.
		/// </summary>
		static long GetCurrentCompanyId()
		{
			try { return BusinessDomain.CurrentCompany != null ? BusinessDomain.CurrentCompany.Id : 0L; }
			catch { return 0L; }
		}
	}
}
