/*
 * Declares the add-in contracts of the business layer. Each interface marked with the Mono.Addins
 * TypeExtensionPoint attribute is published at the given path, and add-in types implementing it
 * are registered there. IPaymentProcessor carries no such attribute: a processor comes from an
 * addon's CreateProcessor.
 */
using Mono.Addins;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data.DataBinding;

namespace Warehouse.Business
{
    /// <summary>
    /// None is 0, so a default value reads as no error.
    /// </summary>
    public enum ConversionError
    {
        None = 0,
        NothingLeft = 1,
        NothingSelected = 2,
        NotPending = 3
    }

    [TypeExtensionPoint( "/Warehouse/Business/DBUpdaterAddin" )]
    public interface IDBUpdaterAddin
    {
        int Order { get; }

        void Update();
    }

    /// <summary>
    /// Each hook receives the payment it concerns and returns a PaymentProcessorResult.
    /// </summary>
    public interface IPaymentProcessor
    {
        PaymentProcessorResult ProcessPayment( Payment payment );

        PaymentProcessorResult PaymentCommited( Payment payment );

        PaymentProcessorResult PaymentDeleting( Payment payment );
    }

    [TypeExtensionPoint( "/Warehouse/Business/PaymentProcessorAddon" )]
    public interface IPaymentProcessorAddon
    {
        IPaymentProcessor CreateProcessor();
    }

    [TypeExtensionPoint( "/Warehouse/Business/SearchCatalogItemAddin" )]
    public interface ISearchCatalogItemAddin
    {
        int Order { get; }

        string GetCatalog( string input );
    }

    /// <summary>
    /// The Add methods report success as a bool, and SendSaleOperation takes any number of details
    /// through params.
    /// </summary>
    [TypeExtensionPoint( "/Warehouse/Business/SellExtenderAddin" )]
    public interface ISellExtenderAddin
    {
        bool AddSaleOperation( Sale operation );

        bool AddSaleDetail( OperationDetail operationDetail );

        bool AddPayments( BindList<Payment> payments );

        string SendSaleOperation( params OperationDetail[] operationDetails );

        void ClearSaleDetail();
    }
}
