/*
 * End-of-day action, registered as an add-in extension. It reports itself available for manager
 * reports but not operator reports, and only when at least one TerminalPaymentProcessor is
 * configured. Run groups terminal processors by endpoint URL and waits on one processor's
 * background job per group, reporting progress before each wait.
 */
using Warehouse.Business;
using Warehouse.Business.Payments;
using Warehouse.Presentation;
using Mono.Addins;
using System;
using System.Collections.Generic;
using System.Linq;

[Extension("/Warehouse/EndOfDayReport/Custom")]
internal sealed class SettlePaymentProcessorsAction : ICustomEndOfDayAction
{
    public SettlePaymentProcessorsAction() {
    }

    public int Order {
        get {
            return 3;
        }
    }

    public int Type {
        get {
            return 1010;
        }
    }

    public bool Available {
        get {
            // The predicate delegate is created once, cached in a static field and reused on later
            // reads.
            return BusinessDomain.PaymentProcessors.Any(PaymentProcessorPredicateCache.AvailabilityPredicate ?? (PaymentProcessorPredicateCache.AvailabilityPredicate = new Func<PaymentProcessorBase, bool>(PaymentProcessorPredicateCache.Instance.IsPaymentProcessor)));
        }
    }

    public bool AvailableForOperatorReport {
        get {
            return false;
        }
    }

    public bool AvailableForManagerReport {
        get {
            return true;
        }
    }

    public string ActionLabel {
        get {
            return Translator.GetString(ResourceStrings.GetLocalizedString(1533592777), null) + ResourceStrings.GetLocalizedString(1533592830);
        }
    }

    public string ProgressMessage {
        get {
            return Translator.GetString(ResourceStrings.GetLocalizedString(1533592747), null);
        }
    }

    public void Run(long reportId, Action<double> progressCallback) {
        // Grouping means processors that share an endpoint are waited on only once, through the
        // group's first member.
        List<IGrouping<string, TerminalPaymentProcessor>> groups = BusinessDomain.PaymentProcessors.OfType<TerminalPaymentProcessor>().GroupBy(processor => processor.GetEndpointUrl()).ToList();
        for (int index = 0; index < groups.Count; index++) {
            // Progress is the share of groups done before this one. With two groups it reports 0
            // and then 0.5, and with no groups it reports nothing.
            progressCallback((double)index / groups.Count);
            groups[index].First().WaitForBackgroundJob();
        }
    }

    [Serializable]
    private sealed class PaymentProcessorPredicateCache
    {
        public static Func<PaymentProcessorBase, bool> AvailabilityPredicate;
        public static readonly PaymentProcessorPredicateCache Instance = new PaymentProcessorPredicateCache();

        public PaymentProcessorPredicateCache() {
        }

        internal bool IsPaymentProcessor(PaymentProcessorBase processor) {
            return processor is TerminalPaymentProcessor;
        }
    }
}
