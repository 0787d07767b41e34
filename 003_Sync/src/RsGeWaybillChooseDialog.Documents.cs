using System.Collections.Generic;
using Warehouse.Business.Entities;

/// <summary>
/// The chooser's loader thread: finds, for each waybill the grid has drawn, the local operation
/// the waybill was imported into (the operation property that keeps the waybill's id), and has
/// the grid drawn again with it.
/// </summary>
internal sealed partial class RsGeWaybillChooseDialog
{
	private void LoadDocuments()
	{
		LookUpImportedOperations(_cachedOperationsToLoad, _theadTerminator, () => _closing,
			state => new KeyValuePair<string, string>(StringResources.GetString(-1678075867), OperationProperty.ToStringValue((long?) state.GetWaybillId())),
			(state, property, operation) =>
			{
				state.SetOperationProperty(property);
				state.SetOperation(operation);
				state.SetMarked(operation != null);
			}, SelectionChanged);
	}
}
