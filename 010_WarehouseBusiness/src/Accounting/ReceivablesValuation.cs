using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Data;

namespace Warehouse.Business.Accounting
{
    /// <summary>
    /// Valoración de cartera: partidas vivas clasificadas por antigüedad de vencimiento,
    /// vencido sobre total y antigüedad media, partiendo de los saldos vivos de
    /// <see cref="Warehouse.Data.OpenItemRow"/>.
    ///
    /// Vencimiento = vencimiento propio del documento o, si no lo tiene, fecha del
    /// documento + días del contrato o del cliente.
    /// </summary>
    public sealed class ReceivablesValuation
    {
        /// <summary>Cortes de antigüedad en días: al día, 1-30, 31-60, 61-90 y más de 90.</summary>
        public static readonly int[] BucketLimits = { 0, 30, 60, 90 };

        /// <summary>Subida del vencido superior a esto (puntos porcentuales) marca incumplimiento.</summary>
        public const double GrowthThreshold = 5.0;

        /// <summary>Vencido sobre total por encima de esto marca incumplimiento.</summary>
        public const double ShareThreshold = 10.0;

        /// <summary>Lado de la valoración: neto de clientes (cobrar) o de proveedores (pagar).</summary>
        public enum Side { Receivable = 1, Payable = 2 }

        public sealed class Item
        {
            public long PartnerId { get; set; }
            public string PartnerName { get; set; } = string.Empty;
            public string GroupName { get; set; } = string.Empty;
            public long Document { get; set; }
            public DateTime DocumentDate { get; set; }
            public string AccountCode { get; set; } = string.Empty;
            public string AccountName { get; set; } = string.Empty;
            public double Amount { get; set; }
            public DateTime DueDate { get; set; }
            public DueDateSource DueFrom { get; set; }
            public int DaysOverdue { get; set; }
            public int Bucket { get; set; }
            public string ContractCode { get; set; } = string.Empty;

            /// <summary>Vencida: más de cero días desde su vencimiento.</summary>
            public bool IsOverdue { get { return Bucket > 0; } }
        }

        public Side Which { get; set; }

        /// <summary>Control account whose open items were valued, when known.</summary>
        public string ControlAccountCode { get; set; } = string.Empty;

        /// <summary>Fecha de valoración (también la de envejecido).</summary>
        public DateTime AsOf { get; set; }

        /// <summary>Items vivos.</summary>
        public List<Item> Items { get; } = new List<Item>();

        /// <summary>Saldos vivos contrarios al lado (anticipos), con Amount en valor absoluto.</summary>
        public List<Item> Advances { get; } = new List<Item>();

        public double AdvancesTotal { get; set; }

        /// <summary>Saldo neto: cartera viva menos anticipos.</summary>
        public double LedgerBalance { get { return System.Math.Round(Total - AdvancesTotal, 2); } }

        /// <summary>Cartera total (items vivos).</summary>
        public double Total { get; set; }

        /// <summary>Cartera vencida (bucket > 0 en el corte).</summary>
        public double Overdue { get; set; }

        /// <summary>Porcentaje vencido sobre total.</summary>
        public double OverduePercent { get { return ReceivablesValuation.Percent(Overdue, Total); } }

        /// <summary>Volumen del periodo usado para la antigüedad media.</summary>
        public double Turnover { get; set; }

        /// <summary>Antigüedad media en días: total vivo / (volumen del año / 365).</summary>
        public double CycleDays { get; set; }

        /// <summary>Total envejecido por bucket (índice de <see cref="BucketLimits"/>).</summary>
        public double[] Buckets { get; } = new double[5];

        /// <summary>% vencido al cierre del año anterior (línea base del incumplimiento). 0 si no hay.</summary>
        public double OverduePercentAtYearStart { get; set; }

        /// <summary>Importe vencido a más de 90 días.</summary>
        public double OverNinety { get { return Buckets[4]; } }

        /// <summary>Subida de más de <see cref="GrowthThreshold"/> puntos sobre el año anterior.</summary>
        public bool GrowthBreach { get { return OverduePercent - OverduePercentAtYearStart > GrowthThreshold; } }

        /// <summary>Vencido sobre total por encima de <see cref="ShareThreshold"/>.</summary>
        public bool ShareBreach { get { return OverduePercent > ShareThreshold; } }

        /// <summary>Totales por auxiliar (cliente/proveedor), para el desglose del lado.</summary>
        public List<AccountTotal> BySubaccount { get; } = new List<AccountTotal>();

        /// <summary>Mayores deudores pendientes, descendente.</summary>
        public List<PartnerTotal> TopPartners { get; } = new List<PartnerTotal>();

        /// <summary>Total y vencido de una cuenta auxiliar.</summary>
        public sealed class AccountTotal
        {
            public string AccountCode { get; set; } = string.Empty;
            public string AccountName { get; set; } = string.Empty;
            public double Total { get; set; }
            public double Overdue { get; set; }

            public double OverduePercent { get { return ReceivablesValuation.Percent(Overdue, Total); } }
        }

        /// <summary>Pendiente de un cliente/proveedor en una cuenta auxiliar.</summary>
        public sealed class PartnerTotal
        {
            public long PartnerId { get; set; }
            public string PartnerName { get; set; } = string.Empty;
            public string AccountCode { get; set; } = string.Empty;
            public double Total { get; set; }
            public double Overdue { get; set; }
            public int OldestDays { get; set; }
        }

        /// <summary>Porcentaje part/whole a dos decimales; 0 cuando whole es cero.</summary>
        public static double Percent(double part, double whole)
        {
            // Guards the division: an empty portfolio reports 0 % rather than NaN or infinity, so
            // the breach flags stay false on a zero total.
            return Number.IsZero(whole) ? 0 : Math.Round(part * 100d / whole, 2);
        }

        /// <summary>
        /// Vencimiento de un item y su origen: primero el vencimiento propio del
        /// documento, después los días de pago del contrato y, por último, los del cliente.
        /// </summary>
        public static (DateTime, DueDateSource) DueDateOf(OpenItemRow row)
        {
            // A null row yields DateTime.MinValue, so the caller's day count becomes very large
            // and the item lands in the over-90 bucket.
            if (row == null)
                return (DateTime.MinValue, DueDateSource.Document);

            if (row.DocumentDueDate.HasValue)
                return (row.DocumentDueDate.Value.Date, DueDateSource.Document);

            // Zero or negative payment days are skipped and fall through to the next source, so a
            // contract with 0 days defers to the partner's terms.
            if (row.ContractPaymentDays.HasValue && row.ContractPaymentDays.Value > 0)
                return (row.DocumentDate.Date.AddDays(row.ContractPaymentDays.Value), DueDateSource.Contract);

            if (row.PartnerPaymentDays.HasValue && row.PartnerPaymentDays.Value > 0)
                return (row.DocumentDate.Date.AddDays(row.PartnerPaymentDays.Value), DueDateSource.Partner);

            // With no terms at all the item is due on its document date, so it starts ageing the
            // day after issue.
            return (row.DocumentDate.Date, DueDateSource.Document);
        }

        /// <summary>
        /// Índice de bucket de una antigüedad en días.
        /// </summary>
        public static int BucketOf(int daysOverdue)
        {
            // Items due today or later are bucket 0 (current). For example, 0 → 0, 1..30 → 1,
            // 31..60 → 2, 61..90 → 3 and 91+ → 4. The limits are inclusive upper bounds.
            if (daysOverdue <= 0)
                return 0;
            for (var i = 1; i < BucketLimits.Length; i++)
                if (daysOverdue <= BucketLimits[i])
                    return i;
            // Past the last limit, the index equals the limit count (4), which is the last slot of
            // the five-element Buckets array.
            return BucketLimits.Length;
        }

        /// <summary>
        /// Construye la valoración con los items ya emparejados: el vencimiento se calcula
        /// por item (<see cref="DueDateOf"/>).
        /// <paramref name="turnover"/> es el volumen del periodo usado para la antigüedad
        /// media; <paramref name="overduePercentAtYearStart"/>, el vencido de la valoración de
        /// cierre del año anterior (línea base del incumplimiento); <paramref name="topCount"/>,
        /// cuántos mayores deudores conservar.
        /// </summary>
        public static ReceivablesValuation Build(
            Side side,
            DateTime asOf,
            IEnumerable<OpenItemRow> rows,
            double turnover,
            double overduePercentAtYearStart,
            int topCount = 10)
        {
            var valuation = new ReceivablesValuation
            {
                Which = side,
                AsOf = asOf.Date,
                Turnover = turnover,
                OverduePercentAtYearStart = Math.Round(overduePercentAtYearStart, 2)
            };

            foreach (var row in rows ?? Enumerable.Empty<OpenItemRow>())
            {
                var due = DueDateOf(row);
                // The cast truncates toward zero, and due dates are midnight, so this is whole
                // calendar days. A negative value means the item is not yet due.
                var days = (int)(valuation.AsOf - due.Item1).TotalDays;
                var item = new Item
                {
                    PartnerId = row.PartnerId,
                    PartnerName = row.PartnerName,
                    GroupName = row.GroupName,
                    Document = row.Document,
                    DocumentDate = row.DocumentDate.Date,
                    AccountCode = row.AccountCode,
                    AccountName = row.AccountName,
                    Amount = row.Outstanding,
                    DueDate = due.Item1,
                    DueFrom = due.Item2,
                    ContractCode = row.ContractCode,
                    DaysOverdue = days,
                    Bucket = BucketOf(days)
                };

                // A balance on the opposite side (for example a customer prepayment) is kept apart
                // as an advance. It never counts toward Total, Overdue or the buckets, and it only
                // reduces LedgerBalance.
                if (item.Amount < 0)
                {
                    item.Amount = -item.Amount;
                    // Advances are forced into bucket 0 so IsOverdue is false for them, even when
                    // their due date has passed.
                    item.Bucket = 0;
                    valuation.Advances.Add(item);
                    valuation.AdvancesTotal += item.Amount;
                }
                else
                {
                    valuation.Items.Add(item);
                    valuation.Total += item.Amount;
                    valuation.Buckets[item.Bucket] += item.Amount;
                    if (item.IsOverdue)
                        valuation.Overdue += item.Amount;
                }
            }

            // Sums are rounded once at the end, not per item, to avoid accumulating per-item
            // rounding drift.
            valuation.Total = Math.Round(valuation.Total, 2);
            valuation.Overdue = Math.Round(valuation.Overdue, 2);
            valuation.AdvancesTotal = Math.Round(valuation.AdvancesTotal, 2);
            for (var i = 0; i < valuation.Buckets.Length; i++)
                valuation.Buckets[i] = Math.Round(valuation.Buckets[i], 2);

            // Example: a total of 50 000 with turnover of 365 000 means 1 000 per day, giving 50.0
            // cycle days. Zero turnover gives 0 instead of dividing by zero.
            valuation.CycleDays = Number.IsZero(turnover) ? 0 : Math.Round(valuation.Total / (turnover / 365d), 1);

            // Desglose por auxiliar y mayores deudores, sobre los items vivos ya calculados.
            foreach (var group in valuation.Items.GroupBy(item => item.AccountCode))
            {
                valuation.BySubaccount.Add(new AccountTotal
                {
                    AccountCode = group.Key,
                    AccountName = group.First().AccountName,
                    Total = Math.Round(group.Sum(item => item.Amount), 2),
                    Overdue = Math.Round(group.Where(item => item.IsOverdue).Sum(item => item.Amount), 2)
                });
            }
            // Subaccounts are sorted by total descending, so the largest balances come first in
            // the breakdown.
            valuation.BySubaccount.Sort((a, b) => b.Total.CompareTo(a.Total));
            // Partners are grouped per (partner, account), so a partner with items on two
            // subaccounts appears as two entries.
            foreach (var partner in valuation.Items
                .GroupBy(item => new { item.PartnerId, item.AccountCode })
                .Select(group => new PartnerTotal
                {
                    PartnerId = group.Key.PartnerId,
                    PartnerName = group.First().PartnerName,
                    AccountCode = group.Key.AccountCode,
                    Total = Math.Round(group.Sum(item => item.Amount), 2),
                    Overdue = Math.Round(group.Where(item => item.IsOverdue).Sum(item => item.Amount), 2),
                    OldestDays = group.Max(item => item.DaysOverdue)
                })
                .OrderByDescending(partner => partner.Total)
                .Take(topCount <= 0 ? 10 : topCount))
            {
                // A topCount of zero or less falls back to 10 rather than returning no debtors.
                valuation.TopPartners.Add(partner);
            }

            return valuation;
        }

        /// <summary>
        /// Valoración del lado contra el backend actual: saldos vivos de
        /// <c>DataProvider.GetOpenItems</c> a la fecha, volumen del año para la
        /// antigüedad media y % vencido de la valoración de cierre del año anterior.
        /// </summary>
        public static ReceivablesValuation For(Side side, DateTime asOf, int topCount = 10)
        {
            var provider = BusinessDomain.DataAccessProvider;
            var isReceivable = side == Side.Receivable;
            // The operation type code 2 is used for receivables and 1 for payables. The same
            // mapping appears in ControlAccountFor and must stay consistent with it.
            var operType = isReceivable ? 2 : 1;
            var controlAccountId = ControlAccountFor(side);
            // Without an active control rule, an empty valuation is returned with Total 0, so the
            // percentages and breach flags evaluate to 0 and false.
            if (controlAccountId <= 0)
                return new ReceivablesValuation { Which = side, AsOf = asOf.Date };

            // The end is set to 23:59:59 of the valuation day, so movements dated on asOf are
            // included in the open items and turnover.
            var end = asOf.Date.AddDays(1).AddSeconds(-1);
            var yearStart = new DateTime(asOf.Year, 1, 1);
            // One second before January 1 is the previous year's closing instant. Its overdue
            // percentage becomes the baseline for GrowthBreach.
            var yearEndPrevious = yearStart.AddSeconds(-1);

            var rows = provider.GetOpenItems(controlAccountId, end, isReceivable, operType);
            var turnover = provider.GetControlAccountTurnover(controlAccountId, yearStart, end, isReceivable);
            // The baseline build passes zero turnover and a top count of 1 because only its
            // OverduePercent is used.
            var yearStartValuation = Build(side, yearEndPrevious.Date,
                provider.GetOpenItems(controlAccountId, yearEndPrevious, isReceivable, operType), 0, 0, 1);

            var valuation = Build(side, asOf, rows, turnover, yearStartValuation.OverduePercent, topCount);
            // The turnover covers January 1 through asOf, so the daily volume uses that day count.
            var periodDays = (asOf.Date - yearStart).TotalDays + 1;
            valuation.CycleDays = Number.IsZero(turnover) ? 0 : Math.Round(valuation.Total / (turnover / periodDays), 1);
            var account = Account.GetById(controlAccountId);
            valuation.ControlAccountCode = account == null ? string.Empty : account.Code;
            return valuation;
        }

        /// <summary>Cuenta de la regla activa de importe bruto: debe para cobrar, haber para pagar.</summary>
        public static long ControlAccountFor(Side side)
        {
            var operType = side == Side.Receivable ? 2 : 1;
            var leg = side == Side.Receivable ? PostingLeg.Debit : PostingLeg.Credit;
            // The first active gross-amount rule on the matching leg wins. If several qualify, the
            // result depends on the order returned by GetForOperType.
            var rule = PostingRule.GetForOperType(operType).FirstOrDefault(candidate =>
                candidate.IsActive && candidate.Leg == leg && candidate.AmountKind == AmountKind.Gross);
            return rule == null ? 0 : rule.AccountId;
        }
    }
}
