/*
 * Abstract provider with one process-wide current instance, set through SetCurrent. Subclasses
 * call RegisterLoadHandler to hook PaymentProcessor.Load. On each load, if hotel-link bill sending
 * is enabled, the handler appends a hidden, enabled processor. That processor is built from the
 * configuration and the current provider's matching processor type. SetCurrent must be called
 * before a load fires, because the handler calls GetCurrent without a null check.
 */
using System;
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Data;

abstract class PaymentProcessorProvider
{
    public abstract HotelLinkPaymentProcessor[] GetProcessorTypes();
    public static PaymentProcessorProvider GetCurrent() { return current; }
    public static void SetCurrent(PaymentProcessorProvider provider) { current = provider; }
    public abstract CustomerRecord CreateReservationSources(Payment payment, Warehouse.AdvancedOperations.HotelLink.HotelReservationSearchType[] searchTypes, Func<string, Warehouse.AdvancedOperations.HotelLink.HotelReservationSearchType, CustomerRecord[]> findCustomers);
    public abstract void ShowError (Func<string> message, ErrorSeverity severity);

    public abstract bool IsActive ();
    private static PaymentProcessorProvider current;

    protected static void RegisterLoadHandler()
    {
        // Removing before adding leaves at most one subscription, even when registration runs
        // repeatedly.
        PaymentProcessor.Load -= OnPaymentProcessorsLoad;
        PaymentProcessor.Load += OnPaymentProcessorsLoad;
    }

    private static void OnPaymentProcessorsLoad(object sender, CollectionEventArgs<PaymentProcessor> args)
    {
        var config = HotelLinkConfiguration.Addin;
        if (!config.SendBillsEnabled)
            return;
        var processor = GetCurrent().GetProcessorTypes().FirstOrDefault(x => x.GetLinkType() == config.Type);
        // Without a type matching the configured link type, the collection stays unchanged.
        if (processor == null)
            return;
        args.Collection.Add(new PaymentProcessor()
        {
            Enabled = true,
            Hidden = true,
            Name = config.Type.ToString(),
            PaymentTypeIds = config.PaymentTypeIds,
            TypeName = processor.TypeName,
            DisplayTypeName = processor.DisplayTypeName
        });
    }
}
