using System;

namespace Warehouse.Business.Accounting
{
    /// <summary>
    /// The expense dimensions the books answer by, and where their codes came from.
    ///
    /// The element is a posting rule's own code when the rule carries one; a debit rule posted
    /// for a depreciation run falls back to the depreciation element; a debit rule posted for a
    /// payroll run falls back to the element of its kind.
    ///
    /// The cost centre is the rule's own dimension when it carries one, and otherwise the dimension
    /// the emitter can name for itself.
    /// </summary>
    public static class ExpenseDimensions
    {
        /// <summary>Elemento de Gasto: Depreciación.</summary>
        public const string DepreciationElement = "700100";

        /// <summary>Elemento de gasto for gross salaries.</summary>
        public const string SalaryElement = "500001";

        /// <summary>Elemento de gasto for vacations.</summary>
        public const string VacationElement = "500900";

        /// <summary>A rule's element, or the fallback when the rule names none.</summary>
        public static string ElementFor(PostingRule rule, string fallback = null)
        {
            // The rule's code is trimmed before use, and a code that is only whitespace counts as
            // missing.
            if (rule != null && !string.IsNullOrWhiteSpace(rule.ElementCode)) return rule.ElementCode.Trim();
            return fallback ?? string.Empty;
        }

        /// <summary>A rule's cost centre, or the dimension the emitter knows for this line.</summary>
        public static long CostCenterFor(PostingRule rule, long fallback = 0)
        {
            // A cost centre id of zero or below on the rule means none, so the fallback is used.
            return rule != null && rule.CostCenterId > 0 ? rule.CostCenterId : fallback;
        }

        /// <summary>The catalogue element a payroll rule files a personnel actuation under.</summary>
        public static string PayrollElement(PostingRule rule)
        {
            if (rule == null) return string.Empty;
            if (!string.IsNullOrWhiteSpace(rule.ElementCode)) return rule.ElementCode.Trim();
            // Credit legs never receive a payroll element by default; only debit legs are
            // expensed.
            if (rule.Leg != PostingLeg.Debit) return string.Empty;
            switch (rule.AmountKind)
            {
                case AmountKind.PayrollGross: return SalaryElement;
                case AmountKind.PayrollVacationProvision: return VacationElement;
                default: return string.Empty;
            }
        }

        /// <summary>The catalogue element a depreciation rule files an amortisation under.</summary>
        public static string DepreciationElementFor(PostingRule rule)
        {
            if (rule == null) return string.Empty;
            if (!string.IsNullOrWhiteSpace(rule.ElementCode)) return rule.ElementCode.Trim();
            // Only a debit leg falls back to the depreciation element; a credit leg with no code
            // gets none.
            return rule.Leg == PostingLeg.Debit ? DepreciationElement : string.Empty;
        }

        /// <summary>A code's partida: its first two characters, empty while the code is too short to have one.</summary>
        public static string PartidaOf(string elementCode)
        {
            string code = (elementCode ?? string.Empty).Trim();
            // Example: "700100" gives "70"; a code of one character, or only whitespace, gives an
            // empty string.
            return code.Length < 2 ? string.Empty : code.Substring(0, 2);
        }
    }
}
