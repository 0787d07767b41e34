// Runs the stand-in devices on 127.0.0.1 for trying the program by hand: the fiscal printer
// (FakeIclPrinter), the scale, the customer display and the kitchen printer, on the ports given
// as arguments (9101 9102 9103 9104 by default); a device's port setting socket://127.0.0.1:<port>
// points its driver at one. The scale weighs the fifth argument (1.25 by default); what the
// display shows, the kitchen tickets and the fiscal receipts closed are printed when they change.
using System;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace Warehouse.Stubs
{
    static class Program
    {
        static void Main (string [] args)
        {
            int Port (int i) => args.Length > i ? int.Parse (args [i]) : 9101 + i;
            using (var printer = new FakeIclPrinter (Port (0)))
            using (var scale = new FakeScale (Port (1)) { Weight = args.Length > 4 ? double.Parse (args [4], CultureInfo.InvariantCulture) : 1.25 })
            using (var display = new FakeCustomerDisplay (Port (2)))
            using (var kitchen = new FakeKitchenPrinter (Port (3))) {
                Console.WriteLine ("printer {0}, scale {1}, display {2}, kitchen printer {3}", printer.Port, scale.Port, display.Port, kitchen.Port);
                string shown = null;
                int tickets = 0, polls = 0, receipts = 0;
                while (true) {
                    Thread.Sleep (200);
                    string now = display.Upper + " | " + display.Lower;
                    if (now != shown)
                        Console.WriteLine ("display: " + (shown = now));
                    foreach (string [] ticket in kitchen.Tickets.Skip (tickets))
                        Console.WriteLine ("kitchen ticket: " + string.Join (" / ", ticket));
                    tickets = kitchen.Tickets.Length;
                    if (scale.Polls != polls)
                        Console.WriteLine ("scale polled, weight {0}", scale.Weight);
                    polls = scale.Polls;
                    if (printer.ReceiptNumber != receipts)
                        Console.WriteLine ("fiscal receipt {0} closed", receipts = printer.ReceiptNumber);
                }
            }
        }
    }
}
