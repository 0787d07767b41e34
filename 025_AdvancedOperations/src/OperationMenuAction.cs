/*
 * Adds a "Z-Report" entry to entity context menus. AvailableForSelection offers it only for a
 * non-empty selection of operations that share one operation type with a known operation number,
 * and that type must list the "CashierTurnover" add-on property. Execute then sends the daily Z
 * report command to a cash receipt printer driver.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Mono.Addins;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Presentation;

[Extension("/Warehouse/Presentation/EntityMenuAction")]
sealed class OperationMenuAction : IEntityMenuAction
{
	#region IEntityMenuAction Members

	public int Priority
	{
		get { return 5; }
	}

	public string MenuLabel
	{
		get { return Translator.GetString("Z-Report"); }
	}

	public Gtk.Widget GetMenuImage()
	{
		return FormHelper.LoadImage("cashierTurnover");
	}

	public bool AvailableForSelection(List<SourceItemId> selectedEntities)
	{
		if (selectedEntities.Count == 0) { return false; }

		foreach (SourceItemId entity in selectedEntities)
		{
			// One entity with operation number -1 disables the action for the whole selection.
			if (entity.Table == DbTable.Operations && entity.GetLongValue(DataField.OperationNumber) == -1)
			{
				return false;
			}
		}

		// Remembers the type of the first entity so every later entity can be compared with it.
		OperationType? operationType = null;
		foreach (SourceItemId entity in selectedEntities)
		{
			if (entity.Table != DbTable.Operations) { return false; }

			object value;
			if (!entity.TryGetValue(DataField.OperationType, out value) || value == null) { return false; }

			OperationType entityType;
			try
			{
				// Enum.ToObject converts the stored numeric value. Its exceptions are logged and
				// the action is hidden instead of being rethrown.
				entityType = (OperationType)Enum.ToObject(typeof(OperationType), value);
			}
			catch (Exception ex)
			{
				ErrorHandling.LogException(ex, null, ErrorSeverity.FatalError);
				return false;
			}

			if (operationType == null)
			{
				operationType = entityType;
			}
			else if (operationType != entityType)
			{
				return false;
			}
		}

		// Reached with null only if no entity set a type, which the loop rules out for a non-empty
		// list. The check keeps Value below safe.
		if (operationType == null) { return false; }

		return OperationProperty.GetAddonProperties(operationType.Value, true).Contains("CashierTurnover");
	}

	/// <summary>
	/// Prints the daily Z report of the fiscal printer the turnover went through; nothing is done
	/// without one that has the command.
	/// </summary>
	public EntityMenuActionResult Execute(List<SourceItemId> selectedEntities, string sourceInfo)
	{
		// The sales data controller is preferred if it also implements the printer controller
		// interface. Otherwise the cash receipt printer driver is used.
		var printer = (BusinessDomain.DeviceManager.SalesDataControllerDriver as ICashReceiptPrinterController) ?? BusinessDomain.DeviceManager.CashReceiptPrinterDriver as ICashReceiptPrinterController;
		if (printer == null || !printer.SupportedCommands.Contains(DeviceCommands.DailyZReport))
			return EntityMenuActionResult.NotPerformed;

		// The command runs inside two device manager wrappers. The two out values of DailyZReport
		// are discarded, and only the wrappers' boolean result decides Success or NotPerformed.
		return BusinessDomain.DeviceManager.TryReceiptPrinterCommand(error => BusinessDomain.DeviceManager.TryDeviceCommand(() =>
			printer.DailyZReport(false, out _, out _), false, true), true, true)
			? EntityMenuActionResult.Success
			: EntityMenuActionResult.NotPerformed;
	}

	#endregion
}
