using System.Collections.Generic;
using Warehouse.Data;

namespace Warehouse.Business.Accounting
{
    /// <summary>
    /// Ledger ("mayor") of an account: every movement with a running balance. The balance respects the
    /// account's natural nature — for debit-nature accounts it runs DebitMinusCredit, for credit-nature
    /// ones CreditMinusDebit, so a positive balance always means the account is operating in its
    /// natural sense (a sign change means something unusual, e.g. a negative cash account).
    /// </summary>
    public static class AccountLedger
    {
        /// <summary>
        /// Whether an account is debit-nature. Debit (1) and credit (2) are explicit; any other
        /// nature falls back to the account's type: assets and expenses are debit-nature.
        /// </summary>
        public static bool IsDebitNature(int accountType, int nature)
        {
            if (nature == (int)AccountNature.Debit) return true;
            if (nature == (int)AccountNature.Credit) return false;
            // Any nature other than debit or credit, including mixed, is decided by the account
            // type. Every type other than asset and expense counts as credit-nature.
            return accountType == (int)AccountType.Asset || accountType == (int)AccountType.Expense;
        }

        /// <summary>
        /// Convenience overload for callers without the nature at hand: the account's type decides.
        /// </summary>
        public static bool IsDebitNature(int accountType)
        {
            return IsDebitNature(accountType, (int)AccountNature.NotSet);
        }

        /// <summary>A negative balance in the natural sense — the account is flipping into the opposite kind.</summary>
        public static bool IsAgainstNature(double naturalBalance, int nature)
        {
            // A mixed-nature account is never reported as against nature, whatever the sign of its
            // balance.
            return nature != (int)AccountNature.Mixed && naturalBalance < 0;
        }

        /// <summary>Human label for the account's nature — the one the ledger opens under.</summary>
        public static string NatureName(int accountType, int nature)
        {
            if (nature == (int)AccountNature.Mixed) return Translator.GetString("Mixed");
            return IsDebitNature(accountType, nature)
                ? Translator.GetString("Debit nature")
                : Translator.GetString("Credit nature");
        }

        /// <summary>
        /// Builds the ledger report. <paramref name="movements"/> must be in chronological order.
        /// </summary>
        public static Report Build(IEnumerable<JournalLineRow> movements, double openingDebitMinusCredit,
            int accountType, int nature = (int)AccountNature.NotSet)
        {
            // Debit-nature accounts keep the raw debit-minus-credit sense (sign +1); credit-nature
            // ones flip it (sign -1), so the opening, every running balance and the closing are
            // all in the natural sense. Example: a credit-nature account with an opening
            // debit-minus-credit of -500 opens at 500.
            int sign = IsDebitNature(accountType, nature) ? 1 : -1;
            var report = new Report { Opening = sign * openingDebitMinusCredit };
            double running = report.Opening;
            // With null movements the report still carries the opening balance as its closing,
            // with no rows and zero totals.
            if (movements != null)
            {
                foreach (var m in movements)
                {
                    // The running balance is cumulative, so each row is correct only when the
                    // movements come in chronological order. The totals stay raw debit and credit,
                    // not signed.
                    running += sign * (m.Debit - m.Credit);
                    report.TotalDebit += m.Debit;
                    report.TotalCredit += m.Credit;
                    report.Rows.Add(new Row { Movement = m, Balance = running });
                }
            }
            report.Closing = running;
            return report;
        }

        /// <summary>
        /// Human name of the subsystem an operation type belongs to — used to tell the
        /// accountant which module to run when a journal is not balanced.
        /// </summary>
        public static string SubsystemName(int sourceOperType)
        {
            // Accounting-module operation types are checked first. Codes that match none of them
            // fall through to the commercial document types below.
            switch (sourceOperType)
            {
                case 9005:
                    return Translator.GetString("Accounting");

                case 9018:
                case 9019:
                case 9020:
                    return Translator.GetString("Cash");

                case 9001:
                case 9002:
                    return Translator.GetString("Finance");

                case 9003:
                    return Translator.GetString("Payroll");

                case 9004:
                case 9022:
                case 9023:
                    return Translator.GetString("Fixed assets");

                // These map to the same label as 9001 and 9002, under a separate case group.
                case 9024:
                case 9025:
                    return Translator.GetString("Finance");

                case 9999:
                    return Translator.GetString("Year-end close");

                case 9013:
                case 9014:
                case 9015:
                    return Translator.GetString("Journal");

                case 9006:
                case 9007:
                case 9008:
                case 9009:
                case 9010:
                case 9030:
                case 9031:
                    return Translator.GetString("Inventory");
            }

            switch (sourceOperType)
            {
                case 2:
                case 9:
                case 16:
                case 26:
                case 27:
                case 34:
                    return Translator.GetString("Sales");
                case 1:
                case 39:
                    return Translator.GetString("Purchases");
                case 3:
                case 4:
                case 11:
                case 15:
                case 17:
                case 24:
                case 25:
                    return Translator.GetString("Inventory");
                // Any type not listed, including unknown codes, is labelled "Other" rather than
                // raising an error.
                default:
                    return Translator.GetString("Other");
            }
        }

        public sealed class Row
        {
            public JournalLineRow Movement { get; set; }
            public double Balance { get; set; }
        }

        public sealed class Report
        {
            public List<Row> Rows { get; } = new List<Row>();
            public double Opening { get; set; }
            public double TotalDebit { get; set; }
            public double TotalCredit { get; set; }
            public double Closing { get; set; }
        }
    }
}
