/*
 * Wraps a shared document as an operation held in memory. The supplier name, number and address
 * are put into the partner, location and user name fields, and each detail line is wrapped in a
 * SharedDocumentPriceOutDetail. detailsLoaded is set here and LoadDetailsInternal does nothing, so
 * the details come only from the document.
 */
using System.Linq;
using Warehouse.Data.DataBinding;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Exchange;
using Warehouse.Business.Operations;
using Warehouse.Sync.Common.Exchange;

internal sealed class SharedDocumentOperation : Operation<SharedDocumentPriceOutDetail>
{
	public SharedDocumentOperation ()
	{
	}
	public SharedDocumentOperation (SharedDocumentDescription doc)
	{
		
		partnerName = doc.SupplierName;
		location = doc.SupplierNumber;
		userName = doc.SupplierAddress;
		// Null or empty document details give an empty list instead of a null one.
		if(doc.Details != null && doc.Details.Count > 0) {
			details = new BindList<SharedDocumentPriceOutDetail>(doc.Details.Select(x => new SharedDocumentPriceOutDetail(x)));
		}
		else {
			details = new BindList<SharedDocumentPriceOutDetail>();
        }
		detailsLoaded = true;
	}
	protected override void LoadDetailsInternal (bool useTransaction)
	{
	}
}
