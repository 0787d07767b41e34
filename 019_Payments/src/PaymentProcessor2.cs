/*
 * Pairs a new card payment with an entry chosen in a dialog and finalizes the pairing once the
 * payment is saved. ProcessPayment runs first: it filters payments, collects log ids already used
 * by sibling payments, shows the selection dialog and stores the choice in TransactionNumber as
 * "LOGID|sequence|code". After the payment is saved, PaymentCommitted parses that string, deletes
 * the referenced log entry and rewrites the number as "FISCAL|code". These prefixes carry the
 * state between the two calls and also stop a payment from being paired twice.
 */
using Warehouse.Business.EventLog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Mono.Addins;
using Newtonsoft.Json;
using Warehouse.Business;
using Warehouse.Business.Entities;
using static Warehouse.Business.BusinessDomain;
using Warehouse.Business.Payments;
using Warehouse.Component;
using Warehouse.Data;

/// <summary>
/// Mono.Addins discovers this class through this extension path, so the path must match the host's
/// extension point.
/// </summary>
[Extension("/Warehouse/Business/PaymentProcessor")]
sealed class PaymentProcessor2 : LicensedProcessorBase
{
    public PaymentProcessor2() : base()
    {
    }
    public override bool IsSelectable
    {
        get
        {
            return true;
        }
    }
    public override string TypeName
    {
        get
        {
            return "Pos";
        }
    }
    public override string DisplayTypeName
    {
        get
        {
            return "POS";
        }
    }
    public override bool UsesPaymentType
    {
        get
        {
            return true;
        }
    }
    public override bool UsesTerminalId
    {
        get
        {
            return true;
        }
    }
    public override string TerminalIdLabel
    {
        get
        {
            return Translator.GetString("Account {0}, Serial number:", DisplayTypeName);
        }
    }
    public override bool UsesDescription
    {
        get
        {
            return true;
        }
    }
    public override string Description
    {
        get
        {
            return "Know Your Customer";
        }
    }
    public override bool UsesLink
    {
        get
        {
            return true;
        }
    }
    public override string LinkText
    {
        get
        {
            return "Pos Financijska Kartica";
        }
    }
    public override string LinkUrl
    {
        get
        {
            return "https://www.financijskakartica.com";
        }
    }
    public override bool UsesShowPhoneNumber
    {
        get
        {
            return true;
        }
    }
    public override bool UsesShowConfirmation
    {
        get
        {
            return true;
        }
    }
    public override bool UsesShowClientName
    {
        get
        {
            return true;
        }
    }
    public override PaymentProcessorResult ProcessPayment(Payment payment)
    {
        // Only unsaved (Id not positive), positive-sign card payments with a non-zero quantity and
        // a payment type listed in the configured PaymentTypes parameter are handled; a number
        // already carrying a LOGID| or FISCAL| prefix means pairing has already happened.
        if (payment == null || payment.Id > 0 || payment.Mode != PaymentMode.Card || payment.Sign <= 0
            || payment.Quantity.IsZero()
            || !((long[]) connectParams [ PaymentProcessorParameters.PaymentTypes ]).Contains(payment.TypeId)
            || (payment.TransactionNumber != null && (payment.TransactionNumber.StartsWith("LOGID|")||payment.TransactionNumber.StartsWith("FISCAL|"))))
        {
            return PaymentProcessorResult.NotSupported;
        }
        BusinessDomain.FeedbackProvider.TrackEvent("Plugins","Pos","Pokusaj uparivanja");

        if (CheckLicense())
            return PaymentProcessorResult.NotSupported;

        // Log ids already claimed by other payments of the same operation are passed to the dialog
        // so one entry is not paired twice; for example "LOGID|42|AB12" yields 42, while other or
        // malformed numbers are skipped.
        HashSet<long> ignoreLogIds;
        if (payment.ParentOperation != null)
            ignoreLogIds = new HashSet<long>(payment.ParentOperation.Payments.Select(p =>
                       {
                           string transactionNumber = p.TransactionNumber;
                           if (transactionNumber == null || !transactionNumber.StartsWith("LOGID|"))
                           {
                               return (long?)null;
                           }
                           // Substring(6) drops the six-character "LOGID|" prefix; this parsing
                           // must stay in step with the format written below and parsed again in
                           // PaymentCommitted.
                           String[] parts = transactionNumber.Substring(6).Split('|');
                           if (parts.Length != 2)
                           {
                               return (long?)null;
                           }

                           long oldLogId;
                           if (!long.TryParse(parts[0], out oldLogId))
                           {
                               return (long?)null;
                           }

                           return (long?)oldLogId;
                       }
                ).Where(p => p.HasValue).Cast<long>());
        else
            ignoreLogIds = new HashSet<long>();

        using (MobileMoneyPaymentDialog transaction = new MobileMoneyPaymentDialog(connectParams, payment, ignoreLogIds))
        {
            if ((int) transaction.Run() == (int) Gtk.ResponseType.Ok)
            {
                PaymentRecord2 logEntry = transaction.GetSelectedEntry();
                payment.TransactionNumber = "LOGID|" + logEntry.GetSequence().ToString (CultureInfo.InvariantCulture)
                                                     + "|" + logEntry.GetCode();
          
                // The payment cannot exceed the selected entry: with quantity 100 and entry amount
                // 80 the quantity becomes 80 and Failed is returned even though the pairing is
                // stored, so the caller sees the change; quantity 80 against an entry of 100 is
                // left as is and returns Success.
                bool quantityChanged = payment.Quantity > logEntry.GetAmount();
                if (quantityChanged)
                {
                    payment.Quantity = logEntry.GetAmount();
                }

                BusinessDomain.FeedbackProvider.TrackEvent("Plugins","Pos","(i) PosFinancijskaKartica uparivanje uspjesno");

                return quantityChanged ? PaymentProcessorResult.Failed : PaymentProcessorResult.Success;
            }
        }

        // Reached when the dialog closes with any response other than Ok.
        BusinessDomain.FeedbackProvider.TrackEvent("Plugins","Pos","(x) PosFinancijskaKartica uparivanje neuspjesno");

        return PaymentProcessorResult.Failed;
    }

    public override PaymentProcessorResult PaymentCommitted(Payment payment)
    {
        // Only saved card payments that have a transaction number are considered; numbers without
        // the LOGID| prefix fall through to NotSupported.
        if (payment == null || payment.Id <= 0 || payment.Mode != PaymentMode.Card || payment.TransactionNumber == null)
        {
            return PaymentProcessorResult.NotSupported;
        }
        if (payment.TransactionNumber.StartsWith("LOGID|"))
        {
            String[] parts = payment.TransactionNumber.Substring(6).Split('|');
            if (parts.Length != 2)
            {
                return PaymentProcessorResult.Failed;
            }

            long oldLogId;
            if (!long.TryParse(parts[0], out oldLogId))
            {
                return PaymentProcessorResult.Failed;
            }

            // For "LOGID|42|AB12" entry 42 is deleted and the number becomes "FISCAL|AB12"; a zero
            // or negative id skips the delete but still rewrites the number.
            if (oldLogId > 0)
            {
                InternalLogEntry.Delete(new long[] { oldLogId });
            }

            payment.TransactionNumber = "FISCAL|" + parts[1];
            payment.CommitChanges();
            BusinessDomain.FeedbackProvider.TrackEvent("Plugins","Pos","Placanje uspjesno");
            return PaymentProcessorResult.Success;
        }
        return PaymentProcessorResult.NotSupported;
    }
}
