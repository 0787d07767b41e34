/*
 * Declares a Mono.Addins extension point where add-ins check a payment window's payments against
 * total, received amount and payment type.
 */
using Mono.Addins;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Data.DataBinding;

namespace Warehouse.Presentation.Dialogs
{
    [TypeExtensionPoint(Path = "/Warehouse/Payment/Validator")]
    public interface IPaymentValidator 
    {
        bool Validate(EditNewPaymentBase paymentWindow, BindList<Payment> payments, double total, double amountReceived, long paymentTypeIdReceived);

    }
}
