using System;

namespace Warehouse.Business.Accounting
{
    /// <summary>Una cuenta de la balanza con cuatro columnas: apuntes del periodo y acumulado de apertura + periodo.</summary>
    public class TrialBalanceRow
    {
        public double PeriodDebit { get; set; }
        public double PeriodCredit { get; set; }
        public double AccumulatedDebit { get; set; }
        public double AccumulatedCredit { get; set; }
        /// <summary>
        /// Reparto del saldo neto, redondeado a dos decimales, en dos lados mutuamente
        /// excluyentes: positivo o cero → columna debe, negativo → columna haber.
        /// Una cuenta con saldo deudor de 4453,24 muestra 4453,24 en el debe y
        /// 0,00 en el haber; una acreedora de -120,00, 0,00 y 120,00. Nunca
        /// debe y haber a la vez en la misma cuenta.
        /// </summary>
        internal static void Split(double net, out double debit, out double credit)
        {
            // Rounding happens before the sign test, so a tiny negative residue such as -0.004
            // becomes 0 and lands in the debit column as 0.00.
            net = Math.Round(net, 2);
            if (net >= 0)
            {
                debit = net;
                credit = 0;
            }
            else
            {
                debit = 0;
                // Credit is stored as a positive magnitude. Callers must not negate it again.
                credit = -net;
            }
        }

        public string Code { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
    }
}
