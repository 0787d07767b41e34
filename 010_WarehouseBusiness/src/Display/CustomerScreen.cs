/*
 * Keeps one shared state of the display the customer sees and announces each new state through the
 * Changed event. Sale code calls ShowOperation, ShowTotal, ShowPayment and ShowMessage, each of
 * which logs exceptions instead of throwing. Each builds a new state from the operation or from
 * the state before it and hands it to Publish, which drops a state whose content matches what is
 * already showing. Activate and Deactivate count display pages and switch between Off and Idle;
 * while the screen is Off, those Show methods do nothing. Two one-shot timers return a paid screen
 * to Idle and restore what a message covered. The state, page count, timers and covered state are
 * read and written under one lock.
 */
namespace Warehouse.Business.Display;

using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Data;

/// <summary>
/// One row of the order as shown; SameAs compares all six fields and compares the numbers with
/// Equals, so two NaN values count as equal.
/// </summary>
public sealed class CustomerScreenLine
{
    public string Name { get; init; }

    public string Note { get; init; }

    public double Quantity { get; init; }

    public double Price { get; init; }

    public double Total { get; init; }

    public double Discount { get; init; }

    internal bool SameAs(CustomerScreenLine other)
    {
        return other != null
            && this.Name == other.Name
            && this.Note == other.Note
            && this.Quantity.Equals(other.Quantity)
            && this.Price.Equals(other.Price)
            && this.Total.Equals(other.Total)
            && this.Discount.Equals(other.Discount);
    }
}

public sealed class CustomerScreenMessage
{
    public string Title { get; init; } = string.Empty;

    public string Subtitle { get; init; } = string.Empty;

    public CustomerScreenTone Tone { get; init; }

    public int Seconds { get; init; }

    /// <summary>
    /// Seconds is left out of the comparison, so a message that differs only in its duration counts
    /// as the same content and Publish skips it.
    /// </summary>
    internal bool SameAs(CustomerScreenMessage other)
    {
        return other != null && this.Title == other.Title && this.Subtitle == other.Subtitle && this.Tone == other.Tone;
    }
}

public sealed class CustomerScreenState
{
    /// <summary>
    /// A single shared instance; Publish compares by content rather than by reference, so a new Off
    /// state built elsewhere matches it too.
    /// </summary>
    public static readonly CustomerScreenState Off = new CustomerScreenState { Mode = CustomerScreenMode.Off };

    public CustomerScreenMode Mode { get; init; }

    public string Title { get; init; } = string.Empty;

    public IReadOnlyList<CustomerScreenLine> Lines { get; init; } = System.Array.Empty<CustomerScreenLine>();

    public double Subtotal { get; init; }

    public double Discount { get; init; }

    public double Vat { get; init; }

    public double Total { get; init; }

    /// <summary>The line the cashier just touched; a theme decides how it is shown.</summary>
    public int ChangedLine { get; init; } = -1;

    public double Received { get; init; }

    public double Change { get; init; }

    public CustomerScreenMessage Message { get; init; }

    /// <summary>
    /// ChangedLine is not compared, so a new state that differs from the current one only in its
    /// highlighted line is not published.
    /// </summary>
    internal bool SameContent(CustomerScreenState other)
    {
        return other != null && this.Mode == other.Mode && this.Title == other.Title
            && this.Subtotal.Equals(other.Subtotal)
            && ((this.Message == null) ? (other.Message == null) : this.Message.SameAs(other.Message))
            && this.Discount.Equals(other.Discount)
            && this.Vat.Equals(other.Vat)
            && this.Total.Equals(other.Total)
            && this.Received.Equals(other.Received)
            && this.Change.Equals(other.Change)
            && this.Lines.Count == other.Lines.Count
            && this.Lines.Zip(other.Lines, (a, b) => a.SameAs(b)).All(same => same);
    }
}

/// <summary>
/// What is shown to the customer beside the cashier. It only reports what is happening in the sale; nothing here
/// changes the sale.
/// </summary>
public static class CustomerScreen
{
    private static readonly object sync = new object();
    /// <summary>
    /// Starts Off, so the Show methods ignore every call until Activate has run.
    /// </summary>
    private static CustomerScreenState current = CustomerScreenState.Off;
    private static int activePages;
    private static System.Threading.Timer paidTimer;
    private static System.Threading.Timer messageTimer;
    private static CustomerScreenState beneath; // what was on the screen before a message took it

    /// <summary>Raised whenever the state changes.</summary>
    public static event EventHandler<CustomerScreenState> Changed;

    public static CustomerScreenState Current
    {
        get { lock (sync) { return current; } }
    }

    /// <summary>How long an order stays on the screen once it is paid.</summary>
    public static int PaidSeconds { get; set; } = 8;

    public static int MessageSeconds { get; set; } = 6;

    /// <summary>
    /// A screen page came up. The idle screen is shown only when nothing is on the screen yet, so a sale already
    /// in progress stays.
    /// </summary>
    public static void Activate()
    {
        lock (sync)
        {
            activePages++;
        }

        // Checked after the count is raised: a state that is already on the screen, such as a sale
        // in progress, is kept, and only Off turns into Idle.
        if (Current.Mode == CustomerScreenMode.Off)
        {
            Publish(new CustomerScreenState { Mode = CustomerScreenMode.Idle });
        }
    }

    /// <summary>
    /// A page let go of the screen. The screen goes out when the last one does.
    /// </summary>
    public static void Deactivate()
    {
        bool alone;
        lock (sync)
        {
            // Clamped at zero, so an extra Deactivate cannot make the count negative. Example: two
            // pages give a count of 2. The first Deactivate leaves 1 and the screen stays; the
            // second leaves 0 and publishes Off.
            activePages = Math.Max(0, activePages - 1);
            alone = activePages == 0;
        }

        if (alone)
        {
            Publish(CustomerScreenState.Off);
        }
    }

    /// <summary>
    /// Whatever the cashier has built so far — a line scanned, changed or taken off. Never throws: the screen is
    /// something the customer looks at, and it has no business interrupting the sale.
    /// </summary>
    public static void ShowOperation(Warehouse.Business.Operations.Operation operation, string title = null)
    {
        Safe(() => BuildOperation(operation, title));
    }

    private static void BuildOperation(Warehouse.Business.Operations.Operation operation, string title)
    {
        // A null operation or a screen that is Off leaves the display unchanged.
        if (operation == null || !IsOn) return;

        var lines = new List<CustomerScreenLine>();
        double subtotal = 0;
        foreach (var detail in operation.DetailsBase)
        {
            // Skips null details, details whose item id is not positive, and zero quantities, so
            // these neither show as rows nor add to the subtotal.
            if (detail == null || detail.ItemId <= 0 || Number.IsZero(detail.Quantity)) continue;

            // The subtotal sums OriginalTotalPlusVAT, while each row shows TotalPlusVAT; the gap
            // between the subtotal and the operation total becomes the displayed discount.
            subtotal += detail.OriginalTotalPlusVAT;
            lines.Add(new CustomerScreenLine
            {
                Name = detail.UsesPresentation ? detail.UnitItemName : (detail.ItemName2 ?? detail.ItemName ?? string.Empty),
                Note = detail.Note ?? string.Empty,
                Quantity = detail.UnitQuantity,
                Price = detail.UnitPriceOutPlusVAT,
                Total = detail.TotalPlusVAT,
                Discount = detail.Discount
            });
        }

        // With no rows left, Clear shows Idle, except when the screen is Off or Paid, where it
        // changes nothing.
        if (lines.Count == 0)
        {
            Clear();
            return;
        }

        double total = operation.TotalPlusVAT;
        var before = Current;
        // Example: subtotal 100 and total 90 give Discount 10, while a total of 105 clamps
        // Discount to 0. ChangedLine is computed only when rows were already showing under the
        // same title; otherwise it is -1.
        var state = new CustomerScreenState
        {
            Mode = CustomerScreenMode.Order,
            Title = title ?? string.Empty,
            Lines = lines,
            Subtotal = subtotal,
            Discount = Math.Max(0, subtotal - total),
            Vat = operation.VAT,
            Total = total,
            ChangedLine = before.Lines.Count > 0 && before.Title == (title ?? string.Empty) ? FirstDifference(before.Lines, lines) : -1
        };

        // the total state is the same order with its totals, so it is not announced a second time on top of what
        // the order already showed
        if (before.Mode == CustomerScreenMode.Total)
        {
            // While Total is showing, builds the Total state again with the new rows and the
            // amount already shown. If that matches the screen and the operation total has not
            // moved, the Order state is skipped and the screen stays on its total.
            var sameOrder = new CustomerScreenState
            {
                Mode = CustomerScreenMode.Total,
                Title = state.Title,
                Lines = lines,
                Subtotal = state.Subtotal,
                Discount = state.Discount,
                Vat = state.Vat,
                Total = before.Total
            };
            if (before.SameContent(sameOrder) && Number.IsEqualTo(total, before.Total)) return;
        }

        Publish(state);
    }

    /// <summary>
    /// Shows the amount actually asked for, keeping the lines already on the screen.
    /// </summary>
    public static void ShowTotal(double total)
    {
        Safe(() => BuildTotal(total));
    }

    private static void BuildTotal(double total)
    {
        if (!IsOn) return;

        var before = Current;
        // Coming from Order, the subtotal and discount are kept. From any other mode, the subtotal
        // becomes the given total and the discount 0. Example: Order with subtotal 100 and
        // discount 10, then ShowTotal(90), gives 100/10/90. From Idle, ShowTotal(50) gives 50/0/50
        // with no rows.
        Publish(new CustomerScreenState
        {
            Mode = CustomerScreenMode.Total,
            Title = before.Title,
            Lines = before.Lines,
            Subtotal = before.Mode == CustomerScreenMode.Order ? before.Subtotal : total,
            Discount = before.Mode == CustomerScreenMode.Order ? before.Discount : 0,
            Vat = before.Vat,
            Total = total
        });
    }

    public static void ShowPayment(double total, double received)
    {
        Safe(() => BuildPayment(total, received));
    }

    private static void BuildPayment(double total, double received)
    {
        if (!IsOn) return;

        var before = Current;
        // Change is never negative: total 90 and received 100 give 10, while received 80 gives 0.
        var state = new CustomerScreenState
        {
            Mode = CustomerScreenMode.Paid,
            Title = before.Title,
            Lines = before.Lines,
            Subtotal = before.Subtotal,
            Discount = before.Discount,
            Vat = before.Vat,
            Total = total,
            Received = received,
            Change = Math.Max(0, received - total)
        };
        Publish(state);

        lock (sync)
        {
            // Disposes the earlier payment's timer before a new one replaces it, so only the
            // latest payment schedules the return to Idle.
            paidTimer?.Dispose();
            paidTimer = new System.Threading.Timer(_ =>
            {
                // Returns to Idle only if the paid screen is still up; the delay is at least one
                // second even when PaidSeconds is 0 or negative.
                if (Current.Mode == CustomerScreenMode.Paid)
                {
                    Publish(new CustomerScreenState { Mode = CustomerScreenMode.Idle });
                }
            }, null, TimeSpan.FromSeconds(Math.Max(1, PaidSeconds)), System.Threading.Timeout.InfiniteTimeSpan);
        }
    }

    public static void ShowMessage(string title, string subtitle, CustomerScreenTone tone, int seconds = 0)
    {
        Safe(() => BuildMessage(title, subtitle, tone, seconds));
    }

    private static void BuildMessage(string title, string subtitle, CustomerScreenTone tone, int seconds)
    {
        if (!IsOn) return;

        // A positive seconds argument wins; otherwise MessageSeconds is used, raised to at least
        // 1.
        var message = new CustomerScreenMessage { Title = title ?? string.Empty, Subtitle = subtitle ?? string.Empty, Tone = tone, Seconds = seconds > 0 ? seconds : Math.Max(1, MessageSeconds) };

        // the message remembers what it took the place of and gives it back when its time is up
        CustomerScreenState beneath;
        lock (sync)
        {
            var showing = current;
            // When a message is already up, the state under it is kept, so a second message does
            // not bury the order beneath it. Off, Paid or a missing state becomes Idle, so a
            // message shown over a paid screen hands back Idle.
            beneath = showing.Mode == CustomerScreenMode.Message ? CustomerScreen.beneath : showing;
            if (beneath == null || beneath.Mode == CustomerScreenMode.Off || beneath.Mode == CustomerScreenMode.Paid || beneath.Mode == CustomerScreenMode.Message)
            {
                beneath = new CustomerScreenState { Mode = CustomerScreenMode.Idle };
            }
            CustomerScreen.beneath = beneath;
        }

        // Copies the covered order's title, rows and totals, so the lines stay visible alongside
        // the message.
        Publish(new CustomerScreenState { Mode = CustomerScreenMode.Message, Title = beneath.Title, Lines = beneath.Lines, Subtotal = beneath.Subtotal, Discount = beneath.Discount, Vat = beneath.Vat, Total = beneath.Total, Message = message });

        lock (sync)
        {
            messageTimer?.Dispose();
            messageTimer = new System.Threading.Timer(_ =>
            {
                CustomerScreenState gone;
                lock (sync)
                {
                    // If anything replaced the message before its time ran out, the timer leaves
                    // the screen alone.
                    if (current.Mode != CustomerScreenMode.Message) return;

                    gone = CustomerScreen.beneath ?? new CustomerScreenState { Mode = CustomerScreenMode.Idle };
                    // Cleared, so the next message starts from whatever is showing then.
                    CustomerScreen.beneath = null;
                }

                Publish(gone);
            }, null, TimeSpan.FromSeconds(message.Seconds), System.Threading.Timeout.InfiniteTimeSpan);
        }
    }

    public static void Clear()
    {
        var before = Current;
        // Off and Paid are left untouched, so a paid screen stays until its own timer sends it to
        // Idle.
        if (before.Mode == CustomerScreenMode.Off || before.Mode == CustomerScreenMode.Paid) return;

        Publish(new CustomerScreenState { Mode = CustomerScreenMode.Idle });
    }

    private static bool IsOn => Current.Mode != CustomerScreenMode.Off;

    private static void Safe(Action action)
    {
        try
        {
            action();
        }
        catch (Exception ex)
        {
            ErrorHandling.LogException(ex, ErrorSeverity.Error);
        }
    }

    /// <summary>
    /// Example: before A,B,C and after A,X,C gives 1; after A,B,C,D gives 3; after A,B gives 1;
    /// unchanged rows give -1.
    /// </summary>
    private static int FirstDifference(IReadOnlyList<CustomerScreenLine> before, IReadOnlyList<CustomerScreenLine> after)
    {
        for (var i = 0; i < after.Count; i++)
            if (i >= before.Count || !after[i].SameAs(before[i])) return i;

        return after.Count < before.Count ? after.Count - 1 : -1; // a line taken off — the last one says what just went
    }

    private static void Publish(CustomerScreenState state)
    {
        lock (sync)
        {
            // Comparing content rather than reference here means an identical rebuilt state is
            // dropped and listeners are not told twice.
            if (state.SameContent(current)) return;

            current = state;
        }

        try
        {
            // Raised outside the lock with a null sender, on the calling thread or a timer thread;
            // a handler's exception is logged and does not reach the caller.
            Changed?.Invoke(null, state);
        }
        catch (Exception ex)
        {
            ErrorHandling.LogException(ex, ErrorSeverity.Error);
        }
    }
}
