using Mono.Addins;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;

/// <summary>
/// An add-in that edits a property of an operation's line (such as the unit the item is sold in)
/// from the touch-screen order page.
/// </summary>
[TypeExtensionPoint ("/Warehouse/TouchScreen/OperationDetailEditors")]
public interface IOperationDetailEditor
{
	void EditProperty (long locationId, long partnerId, OperationDetail opDetail, string columnName, PriceGroup priceGroup);
}
