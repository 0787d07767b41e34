/*
 * Builds a modal dialog with two notebook pages: requests waiting for an answer, which the
 * logged-in user can approve, reject or withdraw, and requests already decided within a chosen
 * date range. Both lists are filled from ApprovalService, and each row is mapped back to its
 * ApprovalInstance through the rows dictionary, which Selected uses to find what was picked. Each
 * decision button hands one ApprovalDecisions delegate to DecideSelected, which calls it with the
 * request id, the user id and the trimmed note. It then reports any error, warning or pending next
 * step, clears the note and reloads the pending list. The decided page loads each time its tab is
 * switched to and again after a date is picked, and History on either page reads the recorded
 * actions through the data access provider and shows them in a message dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Approvals;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Data;

namespace Warehouse.Presentation.Dialogs
{
    /// <summary>
    /// The screen where pending approvals are decided. The rules that decide what needs one live in
    /// AxisWeb, so this only ever shows what waits here and records the answer.
    /// </summary>
    public class EditApprovals : DialogBase
    {
        /// <summary>
        /// Built in code by InitializeForm below, not loaded from a UI file.
        /// </summary>
        Gtk.Dialog dlgEditApprovals;
        Gtk.Notebook notebook;
        Gtk.ListBox lstPending;
        Gtk.ListBox lstDecided;
        Gtk.Label lblPendingInfo;
        Gtk.Label lblDecidedInfo;
        Gtk.Entry txtNote;
        Gtk.Button btnApprove;
        Gtk.Button btnReject;
        Gtk.Button btnWithdraw;
        Gtk.Button btnHistory;
        Gtk.Button btnClose;
        Gtk.Button btnFrom;
        Gtk.Button btnTo;

        public override Gtk.Dialog DialogControl { get { return dlgEditApprovals; } }

        /// <summary>The decided requests shown, from this to the next (inclusive). Defaults to the last 30 days.</summary>
        private DateTime from = DateTime.Today.AddDays(-30);
        /// <summary>
        /// Held as a date at midnight; LoadDecided widens it to the last second of that day so the
        /// whole day is included.
        /// </summary>
        private DateTime to = DateTime.Today;

        /// <summary>Each row remembers its request, so the selection can tell what was chosen.</summary>
        private readonly Dictionary<Gtk.ListBoxRow, ApprovalInstance> rows = new Dictionary<Gtk.ListBoxRow, ApprovalInstance>();

        public EditApprovals()
        {
            Initialize();
        }

        /// <summary>The name of what is being decided, or just the raw value if it is unknown.</summary>
        public static string TargetName(string targetType) => targetType switch
        {
            "Waste" => Translator.GetString("Waste"),
            "WriteOff" => Translator.GetString("Write-off"),
            "StockTaking" => Translator.GetString("Stock-taking"),
            "PurchaseOrder" => Translator.GetString("Purchase order"),
            "SalesOrder" => Translator.GetString("Sales order"),
            "TransferOrder" => Translator.GetString("Transfer Order"),
            "WorkOrder" => Translator.GetString("Work order"),
            "PayrollRun" => Translator.GetString("Payroll"),
            "Overtime" => Translator.GetString("Overtime"),
            "Contract" => Translator.GetString("Contract"),
            _ => targetType,
        };

        /// <summary>
        /// Any status other than Pending, Approved or Rejected falls through to the last arm and is
        /// shown as Withdrawn.
        /// </summary>
        private static string StatusName(ApprovalStatus status) => status switch
        {
            ApprovalStatus.Pending => Translator.GetString("Pending"),
            ApprovalStatus.Approved => Translator.GetString("Approved"),
            ApprovalStatus.Rejected => Translator.GetString("Rejected"),
            _ => Translator.GetString("Withdrawn"),
        };

        /// <summary>
        /// Builds the whole widget tree first and calls LoadPending last, because loading writes to
        /// lblPendingInfo and sets the sensitivity of the decision buttons, which must exist by
        /// then.
        /// </summary>
        protected override void InitializeForm()
        {
            dlgEditApprovals = new Gtk.Dialog
            {
                Modal = true,
                TransientFor = PresentationDomain.MainForm?.Window,
                DefaultWidth = 820,
                DefaultHeight = 600,
            };

            var main = new Gtk.Box(Gtk.Orientation.Vertical, 8) { MarginTop = 12, MarginBottom = 12, MarginStart = 12, MarginEnd = 12, Vexpand = true };

            notebook = new Gtk.Notebook { Vexpand = true };

            // The requests waiting for an answer
            var pendingBox = new Gtk.Box(Gtk.Orientation.Vertical, 6) { MarginTop = 8, MarginStart = 4, MarginEnd = 4 };
            lblPendingInfo = new Gtk.Label { Xalign = 0, Wrap = true };
            lblPendingInfo.AddCssClass("axis-muted");
            pendingBox.Append(lblPendingInfo);

            lstPending = new Gtk.ListBox { SelectionMode = Gtk.SelectionMode.Single, Name = "lstApprovalsPending" };
            // Each change of selection re-evaluates which decision buttons apply; with nothing
            // selected they are all disabled.
            lstPending.RowSelected += (o, e) => UpdateButtons();
            pendingBox.Append(new Gtk.ScrolledWindow { Child = lstPending, Vexpand = true, HasFrame = true });

            var noteBox = new Gtk.Box(Gtk.Orientation.Horizontal, 6);
            noteBox.Append(new Gtk.Label(Translator.GetString("Note")) { Xalign = 0 });
            // The dialog itself never checks the note; whatever the decision call does with an
            // empty note comes back as a result, which DecideSelected shows.
            txtNote = new Gtk.Entry { Hexpand = true, MaxLength = 500, Name = "txtApprovalNote", PlaceholderText = Translator.GetString("Required to reject") };
            noteBox.Append(txtNote);
            pendingBox.Append(noteBox);

            var decisionBox = new Gtk.Box(Gtk.Orientation.Horizontal, 6);
            btnApprove = CreateButton("Ok.png", Translator.GetString("Approve"), "btnApprovalApprove");
            // Each ApprovalDecisions method is passed as a delegate taking the request id, the
            // deciding user's id and the note, and returning an ApprovalDecisionResult.
            btnApprove.Clicked += (o, e) => DecideSelected(ApprovalDecisions.Approve);
            decisionBox.Append(btnApprove);

            btnReject = CreateButton("Cancel.png", Translator.GetString("Reject"), "btnApprovalReject");
            btnReject.Clicked += (o, e) => DecideSelected(ApprovalDecisions.Reject);
            decisionBox.Append(btnReject);

            btnWithdraw = CreateButton("Clear.png", Translator.GetString("Withdraw"), "btnApprovalWithdraw");
            // Withdraw uses the Cancel decision; UpdateButtons enables it only for the user who
            // started the request.
            btnWithdraw.Clicked += (o, e) => DecideSelected(ApprovalDecisions.Cancel);
            decisionBox.Append(btnWithdraw);

            // An expanding empty box pushes the History button to the right edge.
            decisionBox.Append(new Gtk.Box(Gtk.Orientation.Horizontal, 0) { Hexpand = true });

            btnHistory = CreateButton("Report.png", Translator.GetString("History"), "btnApprovalHistory");
            // With no row selected Selected returns null and ShowHistory does nothing.
            btnHistory.Clicked += (o, e) => ShowHistory(Selected(lstPending));
            decisionBox.Append(btnHistory);

            pendingBox.Append(decisionBox);

            notebook.AppendPage(pendingBox, new Gtk.Label(Translator.GetString("Pending")));

            // What has already been decided, for looking up who answered what
            var decidedBox = new Gtk.Box(Gtk.Orientation.Vertical, 6) { MarginTop = 8, MarginStart = 4, MarginEnd = 4 };
            var periodBox = new Gtk.Box(Gtk.Orientation.Horizontal, 6);
            lblDecidedInfo = new Gtk.Label { Xalign = 0, Hexpand = true };
            lblDecidedInfo.AddCssClass("axis-muted");
            periodBox.Append(lblDecidedInfo);
            btnFrom = new Gtk.Button { Name = "btnApprovalsFrom" };
            btnFrom.Clicked += (o, e) => PickDate(true);
            periodBox.Append(btnFrom);
            btnTo = new Gtk.Button { Name = "btnApprovalsTo" };
            btnTo.Clicked += (o, e) => PickDate(false);
            periodBox.Append(btnTo);
            decidedBox.Append(periodBox);

            lstDecided = new Gtk.ListBox { SelectionMode = Gtk.SelectionMode.Single, Name = "lstApprovalsDecided" };
            // Activating a row (double-click or Enter) opens its history, the same as the History
            // button below.
            lstDecided.ListRowActivated += (o, e) => ShowHistory(Selected(lstDecided));
            decidedBox.Append(new Gtk.ScrolledWindow { Child = lstDecided, Vexpand = true, HasFrame = true });

            var decidedButtons = new Gtk.Box(Gtk.Orientation.Horizontal, 6);
            decidedButtons.Append(new Gtk.Box(Gtk.Orientation.Horizontal, 0) { Hexpand = true });
            var decidedHistory = CreateButton("Report.png", Translator.GetString("History"), "btnApprovalDecidedHistory");
            decidedHistory.Clicked += (o, e) => ShowHistory(Selected(lstDecided));
            decidedButtons.Append(decidedHistory);
            decidedBox.Append(decidedButtons);

            notebook.AppendPage(decidedBox, new Gtk.Label(Translator.GetString("Decided")));
            // Page index 1 is the Decided tab, so the list is reloaded each time it is shown and
            // includes decisions just made on the first tab. Until then the From/To buttons have
            // no label.
            notebook.SwitchPage += (o, e) => { if (e.PageNum == 1) LoadDecided(); };

            main.Append(notebook);

            var footer = new Gtk.Box(Gtk.Orientation.Horizontal, 6);
            footer.Append(new Gtk.Box(Gtk.Orientation.Horizontal, 0) { Hexpand = true });
            btnClose = CreateButton("Exit.png", Translator.GetString("Close"), "btnApprovalsClose");
            btnClose.Clicked += (o, e) => dlgEditApprovals.Respond(Gtk.ResponseType.Close);
            footer.Append(btnClose);
            main.Append(footer);

            dlgEditApprovals.ContentArea.Append(main);

            base.InitializeForm();
            InitializeFormStrings();
            // Only the pending list is loaded up front.
            LoadPending();
        }

        protected override void InitializeFormStrings()
        {
            dlgEditApprovals.Title = Translator.GetString("Approvals");
        }

        /// <summary>
        /// Icon and text side by side, with a fixed widget name on each button.
        /// </summary>
        private static Gtk.Button CreateButton(string image, string text, string name)
        {
            var box = new Gtk.Box(Gtk.Orientation.Horizontal, 4) { Halign = Gtk.Align.Center };
            box.Append(FormHelper.LoadImage(image, 24, 24));
            box.Append(new Gtk.Label(text));
            return new Gtk.Button { Child = box, HeightRequest = 34, Name = name };
        }

        /// <summary>
        /// Builds one row: the description (or the target name when there is none) with the amount
        /// on the first line, and who asked and when below it. The row is also registered in rows
        /// so the selection can be traced back to its request. For example, a decided waste request
        /// reads "Approved · Waste, requested by &lt;user&gt; on &lt;date&gt;".
        /// </summary>
        private Gtk.ListBoxRow AddRow(Gtk.ListBox list, ApprovalInstance instance, bool showStatus)
        {
            var row = new Gtk.Box(Gtk.Orientation.Vertical, 2) { MarginTop = 6, MarginBottom = 6, MarginStart = 8, MarginEnd = 8 };

            var title = new Gtk.Box(Gtk.Orientation.Horizontal, 8);
            var target = new Gtk.Label(string.IsNullOrEmpty(instance.TargetDescription) ? TargetName(instance.TargetType) : instance.TargetDescription)
            {
                Xalign = 0,
                Hexpand = true,
                Ellipsize = Pango.EllipsizeMode.End,
            };
            target.AddCssClass("heading");
            title.Append(target);
            title.Append(new Gtk.Label(Currency.ToString(instance.Amount)));
            row.Append(title);

            // An unknown or deleted user id leaves the requester blank instead of failing.
            var requester = User.GetById(instance.StartedBy)?.Name ?? string.Empty;
            var details = string.Format(Translator.GetString("{0}, requested by {1} on {2}"), TargetName(instance.TargetType), requester, BusinessDomain.GetFormattedDateTime(instance.StartedAt));
            // The decided list puts the status first; the pending list instead appends the
            // approval definition's name when one is set.
            if (showStatus)
                details = StatusName(instance.Status) + " · " + details;
            else if (!string.IsNullOrEmpty(instance.DefinitionName))
                details = details + " · " + instance.DefinitionName;

            var subtitle = new Gtk.Label(details) { Xalign = 0, Wrap = true };
            subtitle.AddCssClass("axis-muted");
            row.Append(subtitle);

            var listRow = new Gtk.ListBoxRow { Child = row };
            // The indexer assignment means re-adding the same row object replaces its entry
            // instead of throwing.
            rows[listRow] = instance;
            list.Append(listRow);
            return listRow;
        }

        /// <summary>
        /// Removes the first child until none is left, so nothing is skipped the way removing while
        /// walking the children could.
        /// </summary>
        private static void ClearList(Gtk.ListBox list)
        {
            Gtk.Widget child;
            while ((child = list.FirstChild) != null)
                list.Remove(child);
        }

        private void LoadPending()
        {
            ClearList(lstPending);
            // Oldest requests come first, so the longest-waiting one is at the top.
            var pending = new ApprovalService().Pending();
            foreach (var instance in pending.OrderBy(i => i.StartedAt))
                AddRow(lstPending, instance, false);

            lblPendingInfo.SetText(pending.Count == 0
                ? Translator.GetString("Nothing is waiting for approval. The rules that decide what needs it are set in AxisWeb (Approvals).")
                : string.Format(Translator.GetString("{0} requests waiting. Approving a waste, write-off or stock-taking turns its draft into a stock movement."), pending.Count));
            // Reloading leaves no row selected, so the buttons go back to disabled.
            UpdateButtons();
        }

        private void LoadDecided()
        {
            // The button labels are refreshed here, so they always show the range that was
            // queried.
            btnFrom.Label = string.Format(Translator.GetString("From {0}"), BusinessDomain.GetFormattedDate(from));
            btnTo.Label = string.Format(Translator.GetString("To {0}"), BusinessDomain.GetFormattedDate(to));

            ClearList(lstDecided);
            // The end is moved to one second before the next midnight; a "to" of day D at 00:00
            // becomes D at 23:59:59, so decisions made during D are included.
            var decided = new ApprovalService().Decided(from, to.AddDays(1).AddSeconds(-1));
            // Newest first, ordered by completion time, or by start time for a request that has no
            // completion time.
            foreach (var instance in decided.OrderByDescending(i => i.CompletedAt ?? i.StartedAt))
                AddRow(lstDecided, instance, true);

            lblDecidedInfo.SetText(string.Format(Translator.GetString("{0} requests in the period"), decided.Count));
        }

        /// <summary>
        /// Opens the date picker on the current start or end. Any response other than Ok leaves
        /// both dates unchanged and does not reload.
        /// </summary>
        private void PickDate(bool start)
        {
            using (var dlg = new ChooseDate(start ? from : to))
            {
                if (dlg.Run() != Gtk.ResponseType.Ok)
                    return;

                if (start) from = dlg.Selection.Date; else to = dlg.Selection.Date;
            }

            // If the new start is after the end, or the new end before the start, the two are
            // swapped so the query range stays ordered.
            if (from > to) (from, to) = (to, from);
            LoadDecided();
        }

        /// <summary>
        /// Null when nothing is selected or the selected row has no entry in rows.
        /// </summary>
        private ApprovalInstance Selected(Gtk.ListBox list)
            => list.SelectedRow != null && rows.TryGetValue(list.SelectedRow, out var instance) ? instance : null;

        private void UpdateButtons()
        {
            var instance = Selected(lstPending);
            btnApprove.Sensitive = btnReject.Sensitive = btnHistory.Sensitive = instance != null;
            // A request can only be withdrawn by the user who started it, and only while someone
            // is logged in.
            btnWithdraw.Sensitive = instance != null && BusinessDomain.LoggedUser != null && instance.StartedBy == BusinessDomain.LoggedUser.Id;
        }

        /// <summary>
        /// Runs the given decision on the selected pending request as the logged-in user and shows
        /// its outcome. Without a selection or a logged-in user it returns without any message.
        /// </summary>
        private void DecideSelected(Func<long, long, string, ApprovalDecisionResult> decide)
        {
            var instance = Selected(lstPending);
            if (instance == null || BusinessDomain.LoggedUser == null)
                return;

            ApprovalDecisionResult result;
            try
            {
                // If the call throws, the error dialog is shown and the note and list stay as they
                // were so the user can try again.
                result = decide(instance.Id, BusinessDomain.LoggedUser.Id, txtNote.Text.Trim());
            }
            catch (Exception ex)
            {
                MessageError.ShowDialog(Translator.GetString("An error occurred while saving the decision!"), ErrorSeverity.Error, ex, MessageButtons.OK);
                return;
            }

            // A refused decision keeps the note and the list, so the user can correct the note and
            // retry.
            if (!result.Success)
            {
                MessageError.ShowDialog(result.Error, ErrorSeverity.Warning, null, MessageButtons.OK);
                return;
            }

            if (result.Warning != null)
            {
                // The approval went through but the document it was for could not be changed. Tell the user, do not swallow it.
                MessageError.ShowDialog(string.Format(Translator.GetString("The approval was recorded, but the document could not be applied: {0}"), result.Warning),
                    ErrorSeverity.Warning, null, MessageButtons.OK);
            }
            else if (result.Instance != null && result.Instance.Status == ApprovalStatus.Pending)
            {
                // Reached when the decision succeeded without a warning but the request is still
                // Pending, meaning further steps remain before it is settled.
                MessageError.ShowDialog(Translator.GetString("Your approval was recorded. The request now waits for the next step."), ErrorSeverity.Info, null, MessageButtons.OK);
            }

            // Any outcome that got this far, including one with a warning, clears the note and
            // reloads, so the decided request leaves the pending list.
            txtNote.Text = string.Empty;
            LoadPending();
        }

        /// <summary>Who has decided on this request, who undid it, and what was written.</summary>
        private static void ShowHistory(ApprovalInstance instance)
        {
            if (instance == null)
                return;

            // Each action becomes one line, "date  user — Approved: note", with the ": note" part
            // left off when there is no note.
            var actions = BusinessDomain.DataAccessProvider.GetApprovalActions(instance.Id);
            var lines = actions.Count == 0
                ? Translator.GetString("Nobody has decided yet.")
                : string.Join("\n", actions.Select(a => string.Format("{0}  {1} — {2}{3}", BusinessDomain.GetFormattedDateTime(a.ActedAt),
                    a.UserName, ActionName(a.Action), string.IsNullOrEmpty(a.Note) ? string.Empty : ": " + a.Note)));

            // Uses the same title rule as the rows: the description when set, otherwise the target
            // name.
            var title = string.IsNullOrEmpty(instance.TargetDescription) ? TargetName(instance.TargetType) : instance.TargetDescription;
            MessageError.ShowDialog(title + "\n\n" + lines, ErrorSeverity.Info, null, MessageButtons.OK);
        }

        /// <summary>
        /// Any action other than Approve or Reject is shown as Withdrawn.
        /// </summary>
        private static string ActionName(ApprovalAction action) => action switch
        {
            ApprovalAction.Approve => Translator.GetString("Approved"),
            ApprovalAction.Reject => Translator.GetString("Rejected"),
            _ => Translator.GetString("Withdrawn"),
        };
    }
}
