/*
 * Maps one coefficient rule keyed by payment type and currency. Rules are saved through
 * CommitChanges and listed or deleted through static calls on BusinessDomain.DataAccessProvider.
 * ResolveCoefficient asks the provider for the coefficient of a payment type and currency pair
 * without loading a rule object.
 */
using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.Business.Journal
{
    // Conversion coefficient for a payment type and currency.
    public class JournalPriceRule
    {
        private long id = -1;

        [DbColumn(DataField.cuentareglacoeficiente__id)]
        public long Id
        {
            get => id;
            set => id = value;
        }

        /// <summary>
        /// PaymentTypeId and CurrencyId start at -1 and Coefficient at 1 until the caller sets
        /// them.
        /// </summary>
        [DbColumn(DataField.cuentareglacoeficiente__tipoPago)]
        public long PaymentTypeId { get; set; } = -1;

        [DbColumn(DataField.cuentareglacoeficiente__moneda)]
        public long CurrencyId { get; set; } = -1;

        [DbColumn(DataField.cuentareglacoeficiente__coeficiente)]
        public decimal Coefficient { get; set; } = 1;

        [DbColumn(DataField.cuentareglacoeficiente__activo)]
        public bool IsActive { get; set; } = true;

        public JournalPriceRule CommitChanges()
        {
            BusinessDomain.DataAccessProvider.AddUpdateJournalPriceRule(this);
            return this;
        }

        public static LazyListModel<JournalPriceRule> GetAll() =>
            BusinessDomain.DataAccessProvider.GetAllJournalPriceRules<JournalPriceRule>();

        public static void Delete(long ruleId) =>
            BusinessDomain.DataAccessProvider.DeleteJournalPriceRule(ruleId);

        /// <summary>
        /// Goes straight to the provider with the two ids; it does not search the list returned by
        /// GetAll.
        /// </summary>
        public static decimal ResolveCoefficient(long paymentTypeId, long currencyId) =>
            BusinessDomain.DataAccessProvider.GetJournalPriceRuleCoefficient(paymentTypeId, currencyId);
    }
}
