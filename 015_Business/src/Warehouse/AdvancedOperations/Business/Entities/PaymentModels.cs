/*
 * Plain data classes that are filled from database rows: each mapped property carries a DbColumn
 * attribute naming the DataField it is read from. PaymentAccountSummary holds income and expense
 * totals and gets them through BusinessDomain.DataAccessProvider, passing itself as the row type.
 * PaymentChangeEntry describes one recorded change to a payment.
 */
using System;
using System.Collections.Generic;
using Warehouse.Business;
using Warehouse.Data;

namespace Warehouse.AdvancedOperations.Business.Entities
{
    public class PaymentAccountSummary
    {
        [DbColumn(DataField.sfPaymentAccount)]
        public long PaymentAccountId { get; set; }

        [DbColumn(DataField.sfPaymentAccountName)]
        public string PaymentAccountName { get; set; }

        [DbColumn(DataField.sfTurnoverType)]
        public string TurnoverTypeName { get; set; }

        [DbColumn(DataField.sfPaymentType)]
        public string PaymentTypeName { get; set; }

        [DbColumn(DataField.sfLocation)]
        public string LocationName { get; set; }

        [DbColumn(DataField.sfTotalIncome)]
        public double Income { get; set; }

        [DbColumn(DataField.sfTotalExpense)]
        public double Expense { get; set; }

        /// <summary>
        /// Computed on each read and has no DbColumn, so it is not loaded from a column; Income 150
        /// and Expense 40 give 110.
        /// </summary>
        public double Balance => Income - Expense;

        /// <summary>
        /// The four flags go unchanged to the provider and choose which of account, turnover type,
        /// payment type and location the totals are split by.
        /// </summary>
        public static List<PaymentAccountSummary> GetAll(bool perPaymentAccount, bool perTurnoverType, bool perPaymentType, bool perLocation)
        {
            return BusinessDomain.DataAccessProvider.GetPaymentAccountSummary<PaymentAccountSummary>(perPaymentAccount, perTurnoverType, perPaymentType, perLocation);
        }
    }

    public class PaymentChangeEntry
    {
        [DbColumn(DataField.sfPayment)]
        public long PaymentId { get; set; }

        [DbColumn(DataField.sfOperationId)]
        public long OperationId { get; set; }

        [DbColumn(DataField.sfOperType)]
        public int OperType { get; set; }

        [DbColumn(DataField.sfAmount)]
        public double Amount { get; set; }

        /// <summary>
        /// Read from the sfLevel column despite the property name.
        /// </summary>
        [DbColumn(DataField.sfLevel)]
        public int Mode { get; set; }

        [DbColumn(DataField.sfPaymentChangePaymentType)]
        public long PaymentTypeId { get; set; }

        [DbColumn(DataField.sfUserName)]
        public string UserName { get; set; }

        [DbColumn(DataField.sfLogTime)]
        public DateTime UserRealTime { get; set; }

        /// <summary>
        /// Read from sfModTime, while UserRealTime above comes from sfLogTime.
        /// </summary>
        [DbColumn(DataField.sfModTime)]
        public DateTime CreatedAt { get; set; }
    }
}
