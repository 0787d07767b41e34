/*
 * As a Mono.Addins extension, it accepts only Sale operations and, after a restriction-tree access
 * check, opens an invoice dialog for the sale.
 */
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Operations;
using Warehouse.Presentation;

[Extension("/Warehouse/Presentation/DocumentCreator")]
internal sealed class SaleDocumentCreator : IDocumentCreator
{
    public bool SupportsOperaiton(Operation o)
    {
        return o is Sale;
    }

    public void Run(Operation o)
    {
        // Without access the method returns silently and shows no dialog.
        if (!BusinessDomain.RestrictionTree.HasAccess(StringResolver.ResolveString(-1290992141)))
        {
            return;
        }

        using (var dialog = new InvoiceDialog(new Sale[] { (Sale)o }))
        {
            dialog.Run();
        }
    }
}
