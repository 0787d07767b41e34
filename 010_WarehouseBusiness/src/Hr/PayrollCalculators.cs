namespace Warehouse.Business.Hr
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// The payroll calculators available, keyed by the jurisdiction each implements. One is built
    /// in as the fallback; an add-on registers more under its own jurisdiction.
    /// </summary>
    public static class PayrollCalculators
    {
        private static readonly List<IPayrollCalculator> calculators = new List<IPayrollCalculator>();
        /// <summary>
        /// The fallback is never stored in the list, so Register cannot replace it and Registered
        /// never includes it.
        /// </summary>
        private static readonly IPayrollCalculator fallback = new ComponentPayrollCalculator();

        public static void Register(IPayrollCalculator calculator)
        {
            if (calculator is null)
                return;

            lock (calculators)
            {
                // Jurisdictions are unique regardless of case: registering again replaces the
                // earlier calculator instead of adding a second one.
                calculators.RemoveAll(existing => string.Equals(existing.Jurisdiction, calculator.Jurisdiction, StringComparison.OrdinalIgnoreCase));
                calculators.Add(calculator);
            }
        }

        public static IEnumerable<IPayrollCalculator> Registered
        {
            get
            {
                lock (calculators)
                {
                    // Returns a copy, so callers can enumerate it without holding the lock while
                    // other threads register.
                    return calculators.ToList();
                }
            }
        }

        /// <summary>
        /// Resolves a calculator, falling back to the generic one if no registered calculator commits to
        /// the locale's country. The locale is matched whole ("es-ES") before its language ("es").
        /// </summary>
        public static IPayrollCalculator Resolve(string? locale)
        {
            if (string.IsNullOrWhiteSpace(locale))
                return fallback;

            lock (calculators)
            {
                IPayrollCalculator? exact = calculators.FirstOrDefault(calculator => string.Equals(calculator.Jurisdiction, locale, StringComparison.OrdinalIgnoreCase));

                if (exact is not null)
                    return exact;

                // Either '-' or '_' separates the parts: "es_ES" and "es-ES" both fall back to
                // "es".
                string language = locale.Split(new char[] { '-', '_' })[0];
                IPayrollCalculator? byLanguage = calculators.FirstOrDefault(calculator => string.Equals(calculator.Jurisdiction, language, StringComparison.OrdinalIgnoreCase));

                if (byLanguage is not null)
                    return byLanguage;
            }

            return fallback;
        }

        /// <summary>
        /// The calculator for the deployment's current localization, or the generic one if it
        /// cannot be determined.
        /// </summary>
        public static IPayrollCalculator ResolveCurrent()
        {
            try
            {
                // Any failure while reading the configuration gives the generic calculator, so
                // computing a payroll never stops at this point.
                return Resolve(BusinessDomain.AppConfiguration?.Localization);
            }
            catch
            {
                return fallback;
            }
        }
    }
}
