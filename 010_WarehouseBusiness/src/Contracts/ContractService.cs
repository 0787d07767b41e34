using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Business.Approvals;
using Warehouse.Business.Entities;
using Warehouse.Data;

namespace Warehouse.Business.Contracts
{
	/// <summary>
	/// The contracts module. This is the application's authority over a contract: the methods that
	/// window callers reach.
	///
	/// It reads a contract, its lines and its schedule from Data tier.
	/// The entities (<see cref="Entities.Contract"/> and its four children) remain an internal mapping of the
	/// schema, not the application's own authority.
	///
	/// The scheduled and billed rows are not kept as stored columns. Every "did this run?", "is
	/// there still something to bill?" or "is anything due?" answer is a query over
	/// <c>ContractScheduleEntry.DocumentId</c>.
	/// </summary>
	public class ContractService
	{
		private readonly ApprovalService approvals = new ApprovalService();

		/// <summary>
		/// The number a contract is known by on screen and on the documents it generates. Taken from
		/// the identifier rather than the database sequence, so <see cref="Save"/> can number a brand
		/// new contract without reading the row back.
		/// A counter read from the database and then incremented would hand the same number to
		/// two contracts typed twice, so every more recent contract would refuse to save.
		/// </summary>
		public static string CodeFor(long contractId)
		{
			return string.Format("CT-{0:000000}", contractId);
		}

		/// <summary>
		/// Creates or updates a draft, with its parties, schedule and lines.
		/// An existing contract must still be a draft: an active one is changed through an amendment,
		/// because the terms it was activated under are part of what was signed.
		/// </summary>
		public string Save(Contract contract, IList<ContractLine> lines, IList<ContractScheduleEntry> milestones, long userId)
		{
			bool isNew = contract.Id <= 0;
			if (!isNew)
			{
				Contract current = Contract.GetById(contract.Id);
				if (current == null)
					return Translator.GetString("Contract not found");
				if (!current.IsEditable)
					return Translator.GetString("Only a draft can be edited. An active contract is amended or terminated.");

				// A blank code on an existing draft keeps the stored one, so clearing the field in
				// a window does not strip the contract of its number.
				if (string.IsNullOrWhiteSpace(contract.Code))
					contract.Code = current.Code;
				contract.CreatedAt = current.CreatedAt;
				contract.CreatedBy = current.CreatedBy;
				// Creation stamps and status come from the stored row, not the caller's copy, so
				// an edit can neither rewrite who created the contract nor move it out of Draft
				// through Save.
				contract.Status = current.Status;
			}
			else
			{
				contract.Status = ContractStatus.Draft;
				contract.CreatedAt = DateTime.Now;
				contract.CreatedBy = userId;
			}

			string error = Validate(contract, lines, milestones, false);
			if (error != null)
				return error;

			// Trimmed before the length and uniqueness checks, so "CT-1 " and "CT-1" count as the
			// same code and padding cannot push a code past 50 characters.
			contract.Code = (contract.Code ?? string.Empty).Trim();
			if (contract.Code.Length > 50)
				return Translator.GetString("The code cannot be longer than 50 characters.");
			// An empty code skips the uniqueness check; the generated number is assigned after the
			// first commit, once the identifier exists.
			if (contract.Code.Length > 0 && CodeTaken(contract.Code, contract.Id))
				return string.Format(Translator.GetString("Another contract already uses the code {0}."), contract.Code);

			contract.UpdatedAt = DateTime.Now;
			contract.UserId = userId;
			contract.CommitChanges();

			// The number is built from the identifier, which only exists once the row is written.
			// Assigned in a second commit, and only for a brand new contract: a code the user typed in
			// is never replaced. Skipped when the contract was already saved with a number: the user's
			// own, or the one this method itself gave it.
			if (contract.Code.Length == 0)
			{
				// The generated number fills the column a free-typed one would also use, and the
				// identifier is unique, so it cannot collide. The guard is for a pre-existing database
				// where an old counter had already burnt this number on another contract.
				string code = CodeFor(contract.Id);
				int suffix = 2;
				// The fallback number is built from the identifier again each time with a growing
				// suffix, never chained onto the last try: for identifier 42 it tries CT-000042,
				// then CT-000042-2, CT-000042-3 and so on until one is free.
				while (CodeTaken(code, contract.Id))
					code = CodeFor(contract.Id) + "-" + suffix++;
				contract.Code = code;
				contract.CommitChanges();
			}

			// The lines, the schedule and the built document rows are replaced as sets rather than
			// merged, which is what a session does with its tables that nothing else holds an open
			// reference on.
			int seq = 0;
			foreach (ContractLine l in lines)
			{
				l.ContractId = contract.Id;
				// Line sequence numbers are renumbered from 1 on every save, in list order, so
				// gaps or duplicates from the caller never reach the table.
				l.Seq = ++seq;
			}
			BusinessDomain.DataAccessProvider.ReplaceContractLines(contract.Id, lines.Cast<object>());

			// Only a milestone contract gets schedule rows while still a draft; for every other
			// billing mode the planned schedule is emptied here and built on activation.
			List<ContractScheduleEntry> built = contract.BillingMode == ContractBillingMode.Milestones
				? ContractSchedule.Build(contract, lines, milestones, null)
				: new List<ContractScheduleEntry>();
			BusinessDomain.DataAccessProvider.ReplacePlannedContractSchedule(contract.Id, built.Cast<object>());

			Note(contract.Id, isNew ? ContractEventKind.Created : ContractEventKind.Edited, userId, null);
			return null;
		}

		/// <summary>True when another contract already uses the code, ignoring the comparison case and the contract being saved.</summary>
		private static bool CodeTaken(string code, long exceptContractId)
		{
			// The comparison ignores case, so "ct-000042" and "CT-000042" collide. This reads
			// every contract, so its cost grows with the register.
			return Contract.Find().Any(other => other.Id != exceptContractId
				&& string.Equals(other.Code, code, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>Computes the entries a contract would produce from today, without saving anything: the preview.</summary>
		public List<ContractScheduleEntry> Preview(Contract contract, IList<ContractLine> lines, IList<ContractScheduleEntry> milestones)
		{
			return ContractSchedule.Build(contract, lines, milestones, null);
		}

		/// <summary>
		/// Puts a draft into force.
		/// The schedule is built at this moment, against the terms being signed: an instalment that
		/// comes due next year is priced then, not now. When the request needs the operator's approval,
		/// the contract waits for an accept or a reject, applied on the bus by <see cref="OnApprovalDecided"/>.
		/// </summary>
		public string Activate(Contract contract, long userId, out bool pendingApproval)
		{
			pendingApproval = false;
			if (contract.Status != ContractStatus.Draft)
				return Translator.GetString("Only a draft can be activated.");

			List<ContractLine> lines = ContractLine.GetForContract(contract.Id).ToList();
			// Only milestone entries are reloaded: they are what the operator entered, while
			// periodic instalments are derived and rebuilt by the scheduler.
			List<ContractScheduleEntry> milestones = ContractScheduleEntry.GetForContract(contract.Id)
				.Where(e => e.Kind == ContractScheduleKind.Milestone).ToList();

			string error = Validate(contract, lines, milestones, true);
			if (error != null)
				return error;

			double amount = ContractLifecycle.ApprovalAmount(contract, lines, milestones);
			Partner partner = Partner.GetById(contract.PartnerId);
			ApprovalInstance request = approvals.Request(
				"Contract", contract.Id,
				string.Format("{0} {1} — {2}", Translator.GetString("Contract"), contract.Code,
					partner != null ? partner.Name : string.Empty),
				amount, userId);
			// A null request, or one that comes back other than Pending, is treated as no approval
			// needed and the contract goes straight into force.
			if (request != null && request.Status == ApprovalStatus.Pending)
			{
				Move(contract, ContractStatus.PendingApproval, userId, ContractEventKind.ApprovalRequested,
					string.Format("{0}: {1:N2}", Translator.GetString("Amount"), amount));
				pendingApproval = true;
				return null;
			}

			EnterIntoForce(contract, lines, milestones, userId, null);
			return null;
		}

		/// <summary>
		/// Applies an accepted approval to the contract it was requested for, on the bus.
		/// <paramref name="instance"/> is already committed: accepting sets the row's Status before
		/// raising ApprovalDecided. <paramref name="userId"/> is the operator who accepts or rejects.
		/// </summary>
		public void OnApprovalDecided(ApprovalInstance instance, long userId)
		{
			if (instance == null)
				return;
			if (instance.TargetType == "ContractAmendment")
			{
				DecideAmendment(instance, userId);
				return;
			}
			if (instance.TargetType != "Contract")
				return;
			Contract contract = Contract.GetById(instance.TargetId);
			// A decision for a contract no longer waiting in PendingApproval is ignored, so a
			// repeated or late decision on the bus cannot activate or revert it twice.
			if (contract == null || contract.Status != ContractStatus.PendingApproval)
				return;

			if (instance.Status == ApprovalStatus.Approved)
			{
				// The approval is noted before activation so the history reads Approved, then
				// Activated.
				Note(contract.Id, ContractEventKind.Approved, userId, instance.DefinitionName);
				List<ContractLine> lines = ContractLine.GetForContract(contract.Id).ToList();
				List<ContractScheduleEntry> milestones = ContractScheduleEntry.GetForContract(contract.Id)
					.Where(e => e.Kind == ContractScheduleKind.Milestone).ToList();
				EnterIntoForce(contract, lines, milestones, userId, null);
				return;
			}
			// A rejected or cancelled request returns the contract to Draft, where it can be
			// edited and activated again.
			if (instance.Status == ApprovalStatus.Rejected || instance.Status == ApprovalStatus.Cancelled)
				Move(contract, ContractStatus.Draft, userId, ContractEventKind.Rejected, instance.DefinitionName);
		}

		/// <summary>
		/// Amends an in-force contract: records a new version and regenerates the scheduled instalments
		/// the change invalidated. Nothing already billed is touched.
		///
		/// The scheduled instalments are regenerated against the new terms and the change waits in
		/// Pending approval until an accept or a reject, applied on the bus by <see cref="OnApprovalDecided"/>.
		/// </summary>
		public string Amend(Contract contract, ContractSnapshot after, string description, long userId, out bool pendingApproval)
		{
			pendingApproval = false;

			if (!ContractLifecycle.IsInForce(contract.Status))
				return Translator.GetString("Only an in-force contract can be amended.");
			if (after == null)
				return Translator.GetString("Nothing to amend.");
			if (string.IsNullOrWhiteSpace(description))
				return Translator.GetString("An amendment needs a description of what changes and why.");

			List<ContractAmendment> existing = ContractAmendment.GetForContract(contract.Id).ToList();
			// Only one amendment may wait at a time; a second would be priced against terms the
			// first has not yet changed.
			if (existing.Any(a => a.Status == ContractAmendmentStatus.PendingApproval))
				return Translator.GetString("This contract already has an amendment waiting for approval.");

			List<ContractLine> before = ContractLine.GetForContract(contract.Id).ToList();
			List<ContractScheduleEntry> milestones = ContractScheduleEntry.GetForContract(contract.Id)
				.Where(e => e.Status == ContractScheduleStatus.Planned && e.Kind == ContractScheduleKind.Milestone).ToList();

			// The terms a preview would price are the pretend ones, validated up front.
			Contract projected = Contract.GetById(contract.Id);
			after.ApplyTo(projected);
			List<ContractLine> projectedLines = after.ToLines(contract.Id);
			string error = Validate(projected, projectedLines, milestones, true);
			if (error != null)
				return error;

			ContractAmendment amendment = new ContractAmendment();
			amendment.ContractId = contract.Id;
			// Amendment numbers run 1, 2, 3 per contract: with existing Seq values 1 and 2 the
			// next is 3. Rejected amendments keep their number.
			amendment.Seq = existing.Count == 0 ? 1 : existing.Max(a => a.Seq) + 1;
			amendment.AmendedAt = DateTime.Now;
			amendment.Description = description.Trim();
			// Before is taken from the stored lines and the unchanged contract, so the history can
			// show what an applied amendment replaced.
			amendment.Before = ContractSnapshot.From(contract, before).ToJson();
			amendment.After = after.ToJson();
			amendment.Status = ContractAmendmentStatus.PendingApproval;
			amendment.UserId = userId;
			amendment.CommitChanges();

			double amount = ContractLifecycle.ApprovalAmount(projected, projectedLines, milestones);
			Partner partner = Partner.GetById(contract.PartnerId);
			ApprovalInstance request = approvals.Request(
				"ContractAmendment", amendment.Id,
				string.Format("{0} {1} — {2} {3}", Translator.GetString("Amendment"), amendment.Seq, contract.Code,
					partner != null ? partner.Name : string.Empty),
				amount, userId, "Contract");
			if (request != null && request.Status == ApprovalStatus.Pending)
			{
				Note(contract.Id, ContractEventKind.AmendmentProposed, userId, amendment.Description,
					Newtonsoft.Json.JsonConvert.SerializeObject(new { amendmentId = amendment.Id, seq = amendment.Seq }));
				pendingApproval = true;
				return null;
			}

			return ApplyAmendment(amendment, userId);
		}

		/// <summary>
		/// Applies an amendment's new terms in full: the contract header, its lines and its planned
		/// schedule. Used when it is approved, and directly when approval is off.
		/// </summary>
		public string ApplyAmendment(ContractAmendment amendment, long userId)
		{
			Contract contract = Contract.GetById(amendment.ContractId);
			if (contract == null)
				return Translator.GetString("Contract not found");
			// Checked again on apply, because the contract may have been suspended out of force or
			// terminated while the amendment waited for approval.
			if (!ContractLifecycle.IsInForce(contract.Status))
				return Translator.GetString("Only an in-force contract can be amended.");

			ContractSnapshot after = ContractSnapshot.FromJson(amendment.After);
			if (after == null)
				return Translator.GetString("The amendment has no readable content.");
			ContractSnapshot before = ContractSnapshot.FromJson(amendment.Before);

			after.ApplyTo(contract);
			List<ContractLine> lines = after.ToLines(contract.Id);
			// All schedule entries are passed to the rebuild, not only planned ones, so the billed
			// rows it keeps are known; validation sees only planned milestones.
			List<ContractScheduleEntry> milestones = ContractScheduleEntry.GetForContract(contract.Id).ToList();

			string error = Validate(contract, lines,
				milestones.Where(e => e.Status == ContractScheduleStatus.Planned && e.Kind == ContractScheduleKind.Milestone).ToList(), true);
			if (error != null)
				return error;

			// Activation does not repeat, so the schedule is rebuilt rather than left to generate.
			contract.UpdatedAt = DateTime.Now;
			contract.UserId = userId;
			contract.CommitChanges();

			BusinessDomain.DataAccessProvider.ReplaceContractLines(contract.Id, lines.Cast<object>());
			List<ContractScheduleEntry> rebuilt = ContractSchedule.RebuildPlanned(contract, lines, milestones);
			BusinessDomain.DataAccessProvider.ReplacePlannedContractSchedule(contract.Id, rebuilt.Cast<object>());

			amendment.Status = ContractAmendmentStatus.Applied;
			amendment.AppliedAt = DateTime.Now;
			amendment.AppliedBy = userId;
			amendment.CommitChanges();

			Note(contract.Id, ContractEventKind.Amended, userId, amendment.Description,
				Newtonsoft.Json.JsonConvert.SerializeObject(new
				{
					amendmentId = amendment.Id,
					seq = amendment.Seq,
					changes = ContractSnapshot.Differences(before, after),
					scheduleEntries = rebuilt.Count
				}));
			return null;
		}

		private void DecideAmendment(ApprovalInstance instance, long userId)
		{
			ContractAmendment amendment = ContractAmendment.GetById(instance.TargetId);
			// Only an amendment still PendingApproval is decided, so a repeated bus message cannot
			// apply or reject it twice.
			if (amendment == null || amendment.Status != ContractAmendmentStatus.PendingApproval)
				return;

			string error = null;
			if (instance.Status == ApprovalStatus.Approved)
			{
				// An approved amendment that can no longer apply, because the contract was suspended
				// or terminated while it waited, is rejected, so it does not block the next one.
				error = ApplyAmendment(amendment, userId);
				if (error == null)
					return;
			}
			if (error != null || instance.Status == ApprovalStatus.Rejected || instance.Status == ApprovalStatus.Cancelled)
			{
				amendment.Status = ContractAmendmentStatus.Rejected;
				amendment.CommitChanges();
				Note(amendment.ContractId, ContractEventKind.AmendmentRejected, userId, amendment.Description,
					Newtonsoft.Json.JsonConvert.SerializeObject(new { amendmentId = amendment.Id, seq = amendment.Seq, reason = error ?? instance.DefinitionName }));
			}
		}

		/// <summary>Moves the end date forward: by a date the operator gives, or by one more period.</summary>
		public string Renew(Contract contract, DateTime? newEndDate, long userId, bool automatic = false)
		{
			if (contract.Status != ContractStatus.Active && contract.Status != ContractStatus.Expired)
				return Translator.GetString("Only an in-force or expired contract can be renewed.");
			if (!contract.EndDate.HasValue)
				return Translator.GetString("An open-ended contract does not renew: it runs until it is terminated.");
			// A milestone contract is refused before any date is computed, so no renewal event is
			// written for it.
			if (contract.BillingMode == ContractBillingMode.Milestones)
				return Translator.GetString("A contract billed by milestones does not renew: the next project is a new contract.");

			DateTime current = contract.EndDate.Value.Date;
			DateTime end = newEndDate.HasValue
				? newEndDate.Value.Date
				: ContractRenewalTerms.NextEnd(ContractRenewalTerms.CurrentTermStart(contract, ContractEvent.GetForContract(contract.Id)), current);

			// An explicit date equal to or before the current end is refused, so a renewal always
			// lengthens the contract.
			if (end <= current)
				return Translator.GetString("The new end date has to be after the current one.");

			contract.EndDate = end;
			string note = string.Format(Translator.GetString("Renewed until {0:yyyy-MM-dd}"), end);
			if (automatic)
				note += " · " + Translator.GetString("automatic renewal");

			int instalments = 0;
			if (contract.BillingMode == ContractBillingMode.Periodic)
			{
				List<ContractLine> lines = ContractLine.GetForContract(contract.Id).ToList();
				List<ContractScheduleEntry> existing = ContractScheduleEntry.GetForContract(contract.Id).ToList();
				List<ContractScheduleEntry> rebuilt = ContractSchedule.RebuildPlanned(contract, lines, existing);
				BusinessDomain.DataAccessProvider.ReplacePlannedContractSchedule(contract.Id, rebuilt.Cast<object>());
				instalments = rebuilt.Count;
			}

			// The event data is built before the status changes, so from records Expired when an
			// expired contract is revived.
			string data = Newtonsoft.Json.JsonConvert.SerializeObject(new
			{
				previousEnd = current,
				newEnd = end,
				automatic = automatic,
				instalments = instalments,
				from = (int)contract.Status,
				to = (int)ContractStatus.Active
			});

			// Renewing an expired contract puts it back into force.
			if (contract.Status == ContractStatus.Expired)
				contract.Status = ContractStatus.Active;

			contract.UpdatedAt = DateTime.Now;
			contract.UserId = userId;
			contract.CommitChanges();

			Note(contract.Id, ContractEventKind.Renewed, userId, note, data);
			return null;
		}

		/// <summary>Closes contracts that reached the date they run to and were not terminated.</summary>
		/// <remarks>
		/// Renews an automatically renewed contract that reached its end date, and expires one that did not renew.
		/// Safe to call whenever the contracts module opens: a contract is only expired once its end date has
		/// passed, and only renewed once, because renewing moves that date forward.
		/// </remarks>
		public ContractSweepOutcome Sweep(DateTime today, long userId)
		{
			ContractSweepOutcome outcome = new ContractSweepOutcome();
			today = today.Date;

			// The list is materialised first because renewing or expiring changes a contract's
			// status while the loop runs.
			foreach (Contract c in Contract.Find(null, ContractStatus.Active).ToList())
			{
				// A contract ending today is still in force; it expires from the day after.
				// Open-ended contracts are never swept.
				if (!c.EndDate.HasValue || c.EndDate.Value.Date >= today)
					continue;

				// A failed automatic renewal, for example a milestone contract, falls through and
				// expires the contract instead.
				if (c.Renewal == ContractRenewal.Automatic && Renew(c, null, userId, true) == null)
				{
					outcome.Renewed++;
					outcome.RenewedCodes.Add(c.Code);
					continue;
				}

				Move(c, ContractStatus.Expired, userId, ContractEventKind.Expired,
					string.Format(Translator.GetString("Reached its end date ({0:yyyy-MM-dd}) without renewal"), c.EndDate.Value));
				outcome.Expired++;
				outcome.ExpiredCodes.Add(c.Code);
			}

			return outcome;
		}

		public string Suspend(Contract contract, long userId, string note)
		{
			if (!ContractLifecycle.CanMove(contract.Status, ContractStatus.Suspended))
				return Translator.GetString("Only an active contract can be suspended.");
			Move(contract, ContractStatus.Suspended, userId, ContractEventKind.Suspended, note);
			return null;
		}

		public string Resume(Contract contract, long userId)
		{
			if (contract.Status != ContractStatus.Suspended)
				return Translator.GetString("Only a suspended contract can be resumed.");
			Move(contract, ContractStatus.Active, userId, ContractEventKind.Resumed, null);
			return null;
		}

		public string Terminate(Contract contract, long userId, string reason)
		{
			if (!ContractLifecycle.CanMove(contract.Status, ContractStatus.Terminated))
				return Translator.GetString("This contract cannot be terminated from its current state.");
			if (string.IsNullOrWhiteSpace(reason))
				return Translator.GetString("A termination needs a reason.");

			contract.TerminatedAt = DateTime.Now;
			contract.TerminationReason = reason.Trim();
			Move(contract, ContractStatus.Terminated, userId, ContractEventKind.Terminated, reason.Trim());

			// What was planned stops; what was already sitting in the inbox is the operator's call.
			BusinessDomain.DataAccessProvider.ReplacePlannedContractSchedule(contract.Id, new object[0]);
			return null;
		}

		public string Delete(Contract contract)
		{
			if (contract.Status != ContractStatus.Draft)
				return Translator.GetString("Only a draft can be deleted. Terminate the contract instead.");
			Contract.Delete(contract.Id);
			return null;
		}

		/// <summary>The shared step of <see cref="Activate"/> and approval: into force, then schedules and tariff checks.</summary>
		private void EnterIntoForce(Contract contract, IList<ContractLine> lines, IList<ContractScheduleEntry> milestones,
			long userId, string note)
		{
			contract.ActivatedAt = DateTime.Now;
			// The status is committed before the schedule is built, so the scheduler and the
			// conflict check see the contract as active.
			Move(contract, ContractStatus.Active, userId, ContractEventKind.Activated, note);

			List<ContractScheduleEntry> built = ContractSchedule.Build(contract, lines, milestones, null);
			BusinessDomain.DataAccessProvider.ReplacePlannedContractSchedule(contract.Id, built.Cast<object>());

			AnnotateTariffConflicts(contract, lines, userId);

			// Empty schedules write no event, which also keeps Min and Max off an empty list,
			// where they would throw.
			if (built.Count > 0)
				Note(contract.Id, ContractEventKind.ScheduleBuilt, userId,
					string.Format("{0}: {1}", Translator.GetString("Instalments"), built.Count),
					Newtonsoft.Json.JsonConvert.SerializeObject(new
					{
						entries    = built.Count,
						total      = built.Sum(e => e.Amount),
						firstDue   = built.Min(e => e.DueDate),
						lastDue    = built.Max(e => e.DueDate)
					}));
		}

		/// <summary>
		/// Notes, on both contracts, an item priced by two tariffs of the same customer active for the same period.
		/// </summary>
		/// <remarks>
		/// The two tariffs are listed on the item with no order of preference: the sales module applies the most
		/// recently activated one. Noting it here keeps an overlap between two services' agreements visible
		/// without having to check every new price against the register.
		/// </remarks>
		private static void AnnotateTariffConflicts(Contract contract, IList<ContractLine> lines, long userId)
		{
			var mine = new HashSet<long>(lines.Where(l => l.IsActive && l.Kind == ContractLineKind.Tariff && l.GoodId.HasValue)
				.Select(l => l.GoodId.Value));
			if (mine.Count == 0)
				return;

			// Only active contracts of the same side and partner are compared, and each overlap is
			// noted on both contracts.
			foreach (Contract other in Contract.Find(contract.Side, ContractStatus.Active, contract.PartnerId))
			{
				if (other.Id == contract.Id)
					continue;

				var shared = ContractLine.GetForContract(other.Id)
					.Where(l => l.IsActive && l.Kind == ContractLineKind.Tariff && l.GoodId.HasValue && mine.Contains(l.GoodId.Value))
					.Select(l => Warehouse.Business.Entities.Item.GetById(l.GoodId.Value)?.Name ?? l.Description)
					.Distinct().ToList();
				if (shared.Count == 0)
					continue;

				string items = string.Join(", ", shared);
				Note(contract.Id, ContractEventKind.TariffConflict, userId,
					string.Format(Translator.GetString("Also priced by {0}: {1}. This contract applies, being the most recently activated."),
						other.Code, items));
				Note(other.Id, ContractEventKind.TariffConflict, userId,
					string.Format(Translator.GetString("Also priced by {0}: {1}. That contract applies, being the most recently activated."),
						contract.Code, items));
			}
		}

		private void Move(Contract contract, ContractStatus to, long userId, ContractEventKind kind, string note)
		{
			ContractStatus from = contract.Status;
			contract.Status = to;
			contract.UpdatedAt = DateTime.Now;
			contract.UserId = userId;
			contract.CommitChanges();

			Note(contract.Id, kind, userId, note, Newtonsoft.Json.JsonConvert.SerializeObject(new { from = (int)from, to = (int)to }));
		}

		private static void Note(long contractId, ContractEventKind kind, long userId, string note, string data = null)
		{
			new ContractEvent
			{
				ContractId = contractId,
				Kind = kind,
				At = DateTime.Now,
				UserId = userId,
				Note = note,
				Data = data
			}.Commit();
		}

		/// <returns>
		/// An error, localised, when the contract cannot be saved the way it stands;
		/// null when it can. Checked on the application tier so the rule does not depend on
		/// which window is calling.
		/// <para>
		/// <paramref name="milestones"/> carries the project instalments: the same collection the
		/// scheduler uses to price them, validated here rather than in each caller so saving, activating
		/// and amending all enforce the same rules.
		/// </para>
		/// </returns>
		private static string Validate(Contract contract, IList<ContractLine> lines, IList<ContractScheduleEntry> milestones,
			bool forActivation)
		{
			if (contract.PartnerId <= 0)
				return Translator.GetString("Choose the partner the contract is signed with.");
			if (string.IsNullOrWhiteSpace(contract.Title))
				return Translator.GetString("The contract needs a title.");
			if (contract.CurrencyId <= 0)
				return Translator.GetString("Choose the contract currency.");
			if (contract.StartDate == default(DateTime))
				return Translator.GetString("The start date is required.");
			if (contract.EndDate.HasValue && contract.EndDate.Value.Date < contract.StartDate.Date)
				return Translator.GetString("The end date cannot be before the start date.");
			if (contract.PeriodCount < 1)
				return Translator.GetString("The period has to be at least one unit long.");
			if (contract.BillingDay < 0 || contract.BillingDay > 31)
				return Translator.GetString("The billing day has to be between 1 and 31, or 0 for the anniversary of the start date.");
			if (contract.NoticeDays < 0)
				return Translator.GetString("The notice period cannot be negative.");

			foreach (ContractLine l in lines)
			{
				if (string.IsNullOrWhiteSpace(l.Description) && !(l.GoodId > 0))
					return Translator.GetString("Every line needs an item or a description.");
				// Tariff lines may have zero quantity: they set a price rather than bill an
				// amount.
				if (l.Quantity <= 0 && l.Kind != ContractLineKind.Tariff)
					return Translator.GetString("Every line needs a quantity greater than zero.");
				if (l.Price < 0)
					return Translator.GetString("A price cannot be negative.");
				if (l.Discount < 0 || l.Discount > 100)
					return Translator.GetString("The discount has to be between 0 and 100.");
				if (l.ValidFrom.HasValue && l.ValidTo.HasValue && l.ValidTo.Value < l.ValidFrom.Value)
					return Translator.GetString("A line cannot stop being valid before it starts.");
			}

			// The project's instalments share the contract total. An edit that takes them past 100%
			// has to be caught here, otherwise the contract is sold above its own value.
			if (contract.BillingMode == ContractBillingMode.Milestones && milestones != null)
			{
				// The small margin above 100 absorbs floating point rounding, so shares such as
				// 33.33, 33.33 and 33.34 that sum to just over 100 are accepted.
				if (milestones.Sum(m => m.SharePercent) > 100.0001)
					return Translator.GetString("The milestone percentages add up to more than 100.");
				foreach (ContractScheduleEntry m in milestones)
					if (m.DueDate == default(DateTime))
						return Translator.GetString("Every milestone needs a date.");
			}

			// A draft may be saved incomplete; the location and line requirements below apply only
			// when activating or amending.
			if (!forActivation)
				return null;

			if (contract.BillingMode != ContractBillingMode.None && !(contract.LocationId > 0))
				return Translator.GetString("Choose the location where the contract's documents are created.");

			if (contract.BillingMode == ContractBillingMode.Periodic)
			{
				if (!lines.Any(l => l.IsActive && l.Kind == ContractLineKind.Recurring))
					return Translator.GetString("A contract billed by period needs at least one recurring line.");
				if (lines.Any(l => l.IsActive && l.Kind == ContractLineKind.Recurring && !(l.GoodId > 0)))
					return Translator.GetString("Every recurring line needs an item from the catalogue: it becomes a document line.");
			}

			if (contract.BillingMode == ContractBillingMode.Milestones)
			{
				if (!lines.Any(l => l.IsActive && l.Kind == ContractLineKind.OneOff))
					return Translator.GetString("A contract billed by milestones needs at least one one-off line.");
				if (lines.Any(l => l.IsActive && l.Kind == ContractLineKind.OneOff && !(l.GoodId > 0)))
					return Translator.GetString("Every one-off line needs an item from the catalogue: it becomes a document line.");
				if (milestones == null || milestones.Count == 0)
					return Translator.GetString("A contract billed by milestones needs at least one milestone.");
			}

			if (contract.BillingMode == ContractBillingMode.None && !lines.Any(l => l.IsActive))
				return Translator.GetString("A contract needs at least one line before it can be activated.");

			return null;
		}
	}
}
