/*
 * Menu action that saves the operation on the current page and then offers to turn it into another
 * operation type. Execute asks for confirmation, subscribes a one-shot handler to OperationSaved,
 * then starts the save. The handler unsubscribes, waits for pending work, reloads the operation
 * and shows the target-type dialog. The two fields keep the pending subscription so a repeated
 * call can detach it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

[Extension("/Warehouse/Presentation/EntityMenuAction")]
internal sealed class SaveOperationMenuAction : IEntityMenuAction
{
	/// <summary>
	/// Handler and page of a save still waiting for OperationSaved. Both are null when nothing is
	/// pending.
	/// </summary>
	private EventHandler<OperationSavedEventArgs> operationSavedHandler;
	private WbpOperationBase savingPage;

	public SaveOperationMenuAction()
	{
	}

	public int Priority
	{
		get { return 3; }
	}

	public string MenuLabel
	{
		get { return Translator.GetString(StringResolver.ResolveString(-1290988251)); }
	}

	public Widget GetMenuImage()
	{
		return FormHelper.LoadLocalImage(StringResolver.ResolveString(-1290945653));
	}

	public bool AvailableForSelection(List<SourceItemId> selection)
	{
		if (selection == null || selection.Count != 1)
			return false;

		SourceItemId item = selection[0];

		// Offered only for unsaved documents with id -1. A missing id becomes 0 and is rejected.
		if (item.Table != DbTable.Document || item.GetLongValue(DataField.ItemId).GetValueOrDefault() != -1)
			return false;

		if (!item.TryGetValue(DataField.ItemLocationId, out object typeValue) || typeValue == null)
			return false;

		// Enum.ToObject converts the boxed numeric value into an OperationType.
		OperationType operationType = (OperationType)Enum.ToObject(typeof(OperationType), typeValue);

		return OperationPageFactory.GetOperationTypes().Any(pair => pair.Key == operationType);
	}

	public EntityMenuActionResult Execute(List<SourceItemId> selection, string source)
	{
		WbpBase currentPage = PresentationDomain.MainForm.WorkBook.CurrentPage as WbpBase;
		WbpOperationBase operationPage = currentPage as WbpOperationBase;

		if (operationPage?.Operation == null)
			return EntityMenuActionResult.None;

		if (!OperationPageFactory.CanTransformOperation(operationPage.Operation))
			return EntityMenuActionResult.None;

		using (Message message = new Message(Translator.GetString(StringResolver.ResolveString(-1290945591)), string.Empty, Translator.GetString(StringResolver.ResolveString(-1290988274)), StringResolver.ResolveString(-1290936915)))
		{
			message.Buttons = MessageButtons.YesNo;

			if (message.Run() != ResponseType.Yes)
				return EntityMenuActionResult.None;
		}

		// Detaches an earlier subscription that never fired, so one save cannot open two dialogs.
		if (operationSavedHandler != null && savingPage != null)
			savingPage.OperationSaved -= operationSavedHandler;

		savingPage = operationPage;

		operationSavedHandler = (sender, e) =>
		{
			// Unsubscribing first makes the handler run at most once.
			savingPage.OperationSaved -= operationSavedHandler;
			operationSavedHandler = null;
			savingPage = null;
			Operation savedOperation = e.Operation;

			// Uses the captured operationPage local, because the savingPage field has just been
			// cleared.
			if (!operationPage.WaitForPendingOperationCompletion(savedOperation, e.LocationId))
				return;

			// Reloading gives the transform check and the dialog the stored state of the
			// operation.
			Operation reloadedOperation = Operation.GetById(savedOperation.OperationType, savedOperation.Id);

			if (!OperationPageFactory.CanTransformOperation(reloadedOperation))
				return;

			using (ChooseTargetOperationDialog dialog = new ChooseTargetOperationDialog(new[] { reloadedOperation }))
				dialog.Run();
		};

		// Subscribed before the save starts, so an OperationSaved raised during OnOperationSave is
		// not missed.
		operationPage.OperationSaved += operationSavedHandler;
		operationPage.OnOperationSave(false);

		return EntityMenuActionResult.NavigateTo;
	}
}
