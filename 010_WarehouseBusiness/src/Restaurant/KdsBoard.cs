/*
 * Turns the flat kitchen-screen rows into tickets for display. Rows are grouped by KeyOf into
 * orders, and each order is sorted by save time and cut into courses. Inside each course,
 * components are moved under their combo parent. Pending counts and ages are then rolled up from
 * lines to courses to tickets. ToLine builds each display line and splits its note through
 * KdsNote, so readiness is only read here and never written.
 */
using Warehouse.Data;

namespace Warehouse.Business.Restaurant
{
    /// <summary>
    /// Группирует строки экрана кухни в заказы: фастфуд — по чеку, ресторан — по месту,
    /// партнеру и оператору.
    ///
    /// Здесь только представление: состояние готовности живет на строке, и единственный
    /// способ его менять — <see cref="KdsService.Mark(int, IList{long}, bool)"/>.
    /// </summary>
    public static class KdsBoard
    {
        /// <summary>
        /// Строки заказа, сохраненные с разницей не больше этого интервала, попадают в одну партию.
        /// </summary>
        public static readonly TimeSpan CourseTolerance = TimeSpan.FromSeconds(3);

        /// <summary>
        /// Null input gives an empty list. Every ticket gets at least one course, because each
        /// group from GroupBy has at least one row.
        /// </summary>
        public static List<KdsTicket> Group(IEnumerable<KdsRow> rows)
        {
            List<KdsTicket> tickets = new List<KdsTicket>();
            foreach (IGrouping<string, KdsRow> order in (rows ?? Enumerable.Empty<KdsRow>()).GroupBy(KeyOf))
            {
                // Sorting by SavedAt and then DetailId fixes the order of lines and makes the
                // first row the earliest one, so the header fields and OpenedAt below come from
                // it.
                List<KdsRow> ticketRows = order.OrderBy(r => r.SavedAt).ThenBy(r => r.DetailId).ToList();
                KdsRow head = ticketRows[0];
                // OrderId is the first non-empty OrderId in time order. If there is none, a
                // fast-food ticket (OperType 2) falls back to its Acct as text, and any other
                // ticket to an empty string.
                KdsTicket ticket = new KdsTicket
                {
                    Key = order.Key,
                    OperType = head.OperType,
                    Acct = head.Acct,
                    LocationId = head.LocationId,
                    LocationName = head.LocationName,
                    PartnerId = head.PartnerId,
                    PartnerName = head.PartnerName,
                    OperatorId = head.OperatorId,
                    OperatorName = head.OperatorName,
                    OrderId = ticketRows.Select(r => r.OrderId).FirstOrDefault(o => !String.IsNullOrEmpty(o)) ?? (head.OperType == 2 ? head.Acct.ToString() : String.Empty),
                    OpenedAt = head.SavedAt,
                };

                KdsCourse course = null;
                foreach (KdsRow row in ticketRows)
                {
                    // A course is measured from its first row, not from the previous row. Rows
                    // saved at 0 s, 2 s and 4 s put the first two in course 1 (2 − 0 ≤ 3) and the
                    // third in course 2 (4 − 0 > 3). A gap of exactly 3 s stays in the same
                    // course.
                    if (course == null || row.SavedAt - course.StartedAt > CourseTolerance)
                    {
                        // Number is 1-based and follows the order in which courses are created.
                        course = new KdsCourse { Number = ticket.Courses.Count + 1, StartedAt = row.SavedAt };
                        ticket.Courses.Add(course);
                    }
                    course.Lines.Add(ToLine(row));
                }

                foreach (KdsCourse one in ticket.Courses)
                {
                    // Nesting runs per course but is given all the ticket's rows, so a component
                    // whose parent was saved in another course can still be labelled with the
                    // parent's name.
                    NestComponents(one, ticketRows);
                    one.AgeSeconds = OldestPending(one.Lines);
                }
                List<KdsLine> all = ticket.Courses.SelectMany(c => c.Lines).ToList();
                // Header-only combo parents are made prepared in ToLine, so they never raise
                // PendingCount.
                ticket.PendingCount = all.Count(l => !l.Prepared);
                ticket.AgeSeconds = OldestPending(all);
                tickets.Add(ticket);
            }

            // Заказ, ждущий дольше всех, — наверху: его и разбирают первым. Готовые — внизу.
            return tickets
                .OrderBy(t => t.PendingCount == 0 ? 1 : 0)
                .ThenByDescending(t => t.AgeSeconds)
                .ThenBy(t => t.OpenedAt)
                .ToList();
        }

        /// <summary>
        /// Ставит ингредиенты комбо (<see cref="KdsLine.ParentDetailId"/>) сразу за их родителем.
        /// Ингредиент, чей родитель не в этой партии, подписывается именем родителя.
        /// </summary>
        static void NestComponents(KdsCourse course, List<KdsRow> ticketRows)
        {
            List<KdsLine> sourceLines = course.Lines;
            // A course with no components keeps its line order untouched.
            if (sourceLines.All(l => !l.IsComponent)) return;

            // Only non-component lines can be parents; if two share a DetailId, the first one
            // wins.
            Dictionary<long, KdsLine> parents = sourceLines
                .Where(l => !l.IsComponent)
                .GroupBy(l => l.DetailId)
                .ToDictionary(g => g.Key, g => g.First());

            List<KdsLine> ordered = new List<KdsLine>();
            HashSet<KdsLine> placed = new HashSet<KdsLine>();
            foreach (KdsLine line in sourceLines)
            {
                // A component already placed after its parent is skipped when the outer loop
                // reaches it.
                if (placed.Contains(line)) continue;
                if (line.IsComponent)
                {
                    // Ингредиент с родителем в этой партии ставится вместе с родителем.
                    if (!parents.ContainsKey(line.ParentDetailId))
                    {
                        // The parent is looked up among all rows of the ticket. If it is found and
                        // the name does not already start with the parent's name, the component is
                        // shown as, for example, 'Burger menu › Fries'.
                        KdsRow host = ticketRows.FirstOrDefault(r => r.DetailId == line.ParentDetailId);
                        if (host != null && !line.ItemName.StartsWith(host.ItemName, StringComparison.Ordinal))
                            line.ItemName = host.ItemName + " › " + line.ItemName;
                        ordered.Add(line);
                        placed.Add(line);
                    }
                    // A component whose parent is in this course is not added here; it is added
                    // when its parent line is reached.
                    continue;
                }
                ordered.Add(line);
                placed.Add(line);
                // Components follow their parent in their own course order, and their ids are
                // recorded in ComponentIds.
                foreach (KdsLine ing in sourceLines.Where(l => l.IsComponent && l.ParentDetailId == line.DetailId))
                {
                    ordered.Add(ing);
                    placed.Add(ing);
                    line.ComponentIds.Add(ing.DetailId);
                }
            }
            // Lines has no setter, so the course's own list is cleared and refilled with the new
            // order.
            sourceLines.Clear();
            sourceLines.AddRange(ordered);
        }

        /// <summary>
        /// Fast-food rows (OperType 2) are keyed by Acct; every other type is keyed by location,
        /// partner and operator. For example, location 4, partner 17 and operator 3 give
        /// 'r:4:17:3'. The 's:' and 'r:' prefixes keep the two kinds of key apart.
        /// </summary>
        public static string KeyOf(KdsRow row)
        {
            return row.OperType == 2
                ? "s:" + row.Acct
                : "r:" + row.LocationId + ":" + row.PartnerId + ":" + row.OperatorId;
        }

        /// <summary>
        /// Returns the largest AgeSeconds among unprepared lines, or 0 when all are prepared or
        /// there are none. Ticket sorting relies on that 0 for finished tickets.
        /// </summary>
        static int OldestPending(IEnumerable<KdsLine> lines)
        {
            List<KdsLine> pending = lines.Where(l => !l.Prepared).ToList();
            return pending.Count == 0 ? 0 : pending.Max(l => l.AgeSeconds);
        }

        static KdsLine ToLine(KdsRow row)
        {
            // The raw note is split into modifiers, free note and change note, so the line carries
            // the parts rather than the stored string.
            KdsNote.Parts note = KdsNote.Parse(row.Note);
            return new KdsLine
            {
                DetailId = row.DetailId,
                OperType = row.OperType,
                ItemId = row.ItemId,
                ItemName = row.ItemName,
                Quantity = row.Quantity,
                Modifiers = note.Modifiers,
                Note = note.Note,
                ChangeNote = note.ChangeNote,
                GroupId = row.GroupId,
                GroupCode = row.GroupCode,
                SavedAt = row.SavedAt,
                AgeSeconds = row.AgeSeconds,
                ParentDetailId = row.ParentDetailId,
                HeaderOnly = row.HeaderOnly,
                // Родительская строка комбо, показанная только заголовком, считается готовой
                // и отдельной кнопки не имеет.
                Prepared = row.Prepared || row.HeaderOnly,
                CanMark = row.CanMark && !row.HeaderOnly,
            };
        }
    }
}
