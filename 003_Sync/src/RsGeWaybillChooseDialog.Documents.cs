using System.Linq;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component;

/// <summary>
/// The chooser's loader thread: finds, for each waybill the grid has drawn, the local operation
/// the waybill was imported into (the operation property that keeps the waybill's id), and has
/// the grid drawn again with it.
/// </summary>
internal sealed partial class RsGeWaybillChooseDialog
{
	private void LoadDocuments()
	{
		while (true)
		{
			_theadTerminator.WaitOne();
			if (_closing)
				return;

			WaybillState state;
			lock (_cachedOperationsToLoad)
			{
				if (_cachedOperationsToLoad.Count == 0)
				{
					_theadTerminator.Reset();
					if (_closing)
						return;
					continue;
				}
				state = _cachedOperationsToLoad.Dequeue();
			}

			OperationProperty property = OperationProperty.GetAll(key: StringResources.GetString(-1678075867),
				stringValueExact: OperationProperty.ToStringValue((long?) state.GetWaybillId())).FirstOrDefault();
			if (property?.OperationType == null || property.OperationNumber == null)
				continue;

			state.SetOperationProperty(property);
			state.SetOperation(Operation.GetById(property.OperationType.Value, property.OperationNumber.Value));
			state.SetMarked(state.GetOperation() != null);
			ComponentHelper.Invoke(() =>
			{
				if (_closing)
					return;
				grid.QueueDraw();
				SelectionChanged();
			}, false, false);
		}
	}
}
