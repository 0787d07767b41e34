using Warehouse.Business;
using Warehouse.Business.Licensing;
using Warehouse.Data;
using Warehouse.Exchange.Dialogs;
using Warehouse.Exchange.Exchangers;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.OS;
using Warehouse.Presentation.Widgets;
using Warehouse.Business.Exchange;
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Mono.Addins;
using Warehouse.Exchange.Accounting;
using Warehouse.Exchange.Accounting.To1C;
using Warehouse.Business.Entities;
using Warehouse.Data.Model;
using Warehouse.Business.Operations;
using Warehouse.Business.Documents;
using Warehouse.Component;
using GLib;

namespace Warehouse.Exchange
{
	[Extension("/Warehouse/Presentation/Menu")]
	// ReSharper disable once UnusedType.Global
	partial class MenuLauncher : IMenuLauncher
	{
		FrmMain _mainForm;

		public MenuLauncher()
		{
		}

		public void Initialize(FrmMain mainForm)
		{
			this._mainForm = mainForm;
			OSIntegration osi = PresentationDomain.OSIntegration;
			MenuItemBase mi = null;
			mi = osi
				.CreateMenuItem(Translator.GetString(1002151), () => Translator.GetString(1003579), new MenuItemBase[0]);
			mi.Activated += exportToAccounting_Activated;
			mainForm.MainMenu.InsertBefore("sep_before_about", mi);

			mi = osi
				.CreateMenuItem(Translator.GetString(1003395), () => Translator.GetString(1002168), new MenuItemBase[0])
				.SetImage("export.png");
			mi.Activated += importDataToUT_Activated;
			mainForm.MainMenu.InsertBefore("sep_before_about", mi);

			// Add export action for operation lists
			ChooseOperation.ChooseOperationOpened += (sender, args) =>
			{
				// The export button is only added when an exporter exists and the user has the
				// ".Export" permission for this list.
				if (BusinessDomain.DataExporters.Count == 0)
					return;
				var choose = sender as Choose;
				string permissionKey = choose?.EditPermissionKey;
				if (permissionKey == null || !BusinessDomain.LoggedInUser.HasAccess(permissionKey + ".Export"))
					return;
				var btn = new PictureButton(Translator.GetString(1002576));
				btn.SetImage(FormHelper.LoadImage("ico_export_excel.png"));
				btn.Show();
				btn.Clicked += (o, eventArgs) =>
				{
					var selectedOperations = choose.SelectedObjects;
					var allVisibleOperations = choose.AllVisibleObjects;
					var exportArgs = new OperationsExportingEventArgs(allVisibleOperations, selectedOperations);
					ChooseOperation_OperationsExporting(sender, exportArgs);
				};
				choose.AdditionalButtons.PackStart(btn, false, true, 0);
			};
			ChooseOperation.ChooseOperationExporting += ChooseOperation_OperationsExporting;
		}

		static void exportToAccounting_Activated(object sender, EventArgs e)
		{
#if EXPORT_1C
			using (DialogBase dlg = AccountingConfiguration.Addin.AccountingProgram == AccountingPrograms.OneC
				                        ? new ExportTo1C()
				                        : (DialogBase)new ExportToAccounting())
#else
			using (DialogBase dlg = new ExportToAccounting())
#endif
				if (dlg.Run() == Gtk.ResponseType.Apply)
				{
					PresentationDomain.ShowSettings(typeof(AccountingSettingsPage));
				}
		}

		static void importDataToUT_Activated(object sender, EventArgs e)
		{
			OperationType operationType;
			bool markOperationAsDrafts;
			using (var chooseImportType = new ChooseOperationImportType())
			{
				if (chooseImportType.Run() != Gtk.ResponseType.Ok)
					return;
				operationType = chooseImportType.SelectedItem;
				markOperationAsDrafts = chooseImportType.CreateOperationsAsDrafts;
			}
			var opSettings = new ImportSettings
				             {
					             State = new StateHolder { OperationType = operationType }
				             };

			// Import rows are keyed by OperationNumber, so rows sharing a number become one
			// operation; a dictionary keeps only one group per number.
			var operations = new Dictionary<long, List<OperationExchangeDataModel>>();
			FormHelper.ImportData<OperationExchangeDataModel>(null, (o, args) =>
				           {
					           // group the rows by operation number
					           var op = args.Entity;
					           List<OperationExchangeDataModel> list;
					           if (!operations.TryGetValue(op.OperationNumber, out list))
					           {
						           list = new List<OperationExchangeDataModel>();
						           operations[op.OperationNumber] = list;
					           }
					           list.Add(op);
				           }, opSettings);

			using (var msgProgress = new MessageProgress(Translator.GetString(1003401), Translator.GetString(1002637),
				       "export.png"))
			{
				var input = new StateHolder { MessageProgress = msgProgress };
				bool operationCanceled = false;
				// Any response from the progress dialog counts as cancel.
				msgProgress.Response += (o, args) => operationCanceled = true;
				msgProgress.CustomProgressText = true;
				DateTime startTime = DateTime.Now;


				int processed = 0;


				foreach (KeyValuePair<long, List<OperationExchangeDataModel>> qp in operations)
				{
					msgProgress.Show();
					// Progress is counted per document, not per row, so 100% means every grouped
					// operation has been handled.
					msgProgress.Progress = (++processed) * 100.0 / operations.Count;

					msgProgress.ProgressText = string.Format(Translator.GetString(1004916), processed, operations.Count);
					// The time-left estimate only shows after 50 documents, so it is not based on
					// too few samples; processed - 1 counts only the finished documents.
					if (processed > 50)
					{
						msgProgress.ProgressText +=
							Environment.NewLine + Translator.ToFriendlyTimeLeftString(startTime, processed - 1, operations.Count);
					}
					// Pumps pending GTK events so the progress dialog redraws and its cancel
					// response can set operationCanceled during this loop.
					ComponentHelper.ProcessUIEvents();

					var qpRows = qp.Value;
					// The operation header comes from the first row of the group; every row in the
					// group then adds its own detail to that one operation.
					Operation operation = qpRows[0].CreateOperation(opSettings.FileName);

					foreach (var qpRow in qpRows)
					{
						qpRow.CreateOperationDetail(operation);
					}

					// A failed validation ends the whole import, not just this document; documents
					// already committed stay committed.
					if (!operation.Validate(FormHelper.InteractiveValidationCallback, input))
					{
						return;
					}

					if (markOperationAsDrafts)
					{
						operation.SetState(OperationState.Draft);
					}

					try
					{
						// The workflow manager can veto a single document; a veto skips it without
						// an error message and the import goes on.
						if (!BusinessDomain.WorkflowManager.BeforeOperationImported(operation))
							continue;

						switch (operation.OperationType)
						{
							case OperationType.Transfer:
							case OperationType.ServicesTransfer:
								{
									((Transfer)operation)
										.CommitChanges(BusinessDomain.CanIncreaseStoreAvailabilityOnTransfer(operation), true);
									break;
								}
							default:
								{
									operation.Commit();
									break;
								}
						}
						var receiptOperation = operation as IReceiptOperation;
						if (receiptOperation?.Receipt != null)
						{
							ECRReceipt.OnCashReceiptCreated(operation, receiptOperation.Receipt, null,
								ECRReceiptType.Fiscal);
						}

						if (!markOperationAsDrafts)
						{
							ChooseOperation_OperationExport(operation, input);
						}
					}
					catch (InsufficientItemAvailabilityException ex)
					{
						operation.LogChanges(true, true);
						FormHelper.InteractiveValidationCallback(new ValidationErrorArgs(
							string.Format(Translator.GetString(1005726), ex.ItemName),
							ErrorSeverity.Warning, -1, input));
					}
					catch (DataValidationException ex)
					{
						operation.LogChanges(true, true);
						FormHelper.InteractiveValidationCallback(new ValidationErrorArgs(ex.Message,
							ErrorSeverity.Warning, -1, input));
					}
					catch (Exception ex)
					{
						operation.LogChanges(true, true);
						FormHelper.InteractiveValidationCallback(new ValidationErrorArgs(
							Translator.GetString(1004805),
							ErrorSeverity.Warning, -1, input));
						ErrorHandling.LogException(ex, null, ErrorSeverity.Warning);
					}

					// Cancel is only checked after the current document is finished, so a document
					// is never left half committed.
					if (operationCanceled)
					{
						return;
					}
				}
			}
		}

		static void ChooseOperation_OperationsExporting(object sender, OperationsExportingEventArgs args)
		{
			var selectedOperations = args.SelectedObjects;
			var allVisibleOperations = args.AllVisibleObjects;

			IList<object> objectsToExport;
			// With nothing selected, or everything selected, the user is not asked and all visible
			// operations are exported.
			if (selectedOperations.Count == 0)
			{
				objectsToExport = allVisibleOperations;
			}
			else if (selectedOperations.Count == allVisibleOperations.Count)
			{
				objectsToExport = allVisibleOperations;
			}
			else
			{
				// Ask what to export

				using (var m = new Message(Translator.GetString(1002483), Translator.GetString(1003060),
					       Translator.GetString(1004033), "question", false)
				       {
					       Buttons = MessageButtons.CancelAndChoose
				       })
				{
					m.SetButtonText(MessageButtons.NoAndChoose, Translator.GetString(1002450, 1002439));
					m.SetButtonText(MessageButtons.YesAndChoose, Translator.GetString(1003907));
					var response = m.Run();
					// Ok exports only the selection, Yes exports everything visible, and any other
					// response cancels the export.
					if (response == Gtk.ResponseType.Ok)
					{
						objectsToExport = selectedOperations;
					}
					else if (response == Gtk.ResponseType.Yes)
					{
						objectsToExport = allVisibleOperations;
					}
					else
					{
						return;
					}
				}
			}


			var exportList =
				new BindingListModel<OperationExchangeDataModel>(objectsToExport
						.Select(
							o =>
							{
								var operation = o as Operation;
								if (operation != null)
								{
									// Details are loaded so the export has each operation's line
									// items, not just its header.
									operation.LoadDetails(false);
									return operation;
								}
								var invoice = o as Invoice;
								if (invoice != null)
								{
									operation = invoice.GetOperation();
									// An invoice is exported as its operation, but with the
									// invoice's own number and date in place of the operation's.
									operation.SetPropertyValue(Operation.NUMBER_PROPERTY_NAME, invoice.Number);
									operation.SetPropertyValue(Operation.DATE_PROPERTY_NAME, invoice.Date);
									return operation;
								}
								// Objects that are neither operations nor invoices are dropped by
								// the Where that follows.
								return null;
							}).Where(o => o != null).SelectMany(OperationExchangeDataModel.Create), true);

			if (exportList.Count == 0)
				return;
			// The file name and title use the type of the first row, which assumes the list holds
			// one operation type.
			string operationTypeString = Str.CamelSpace(exportList[0].OperationType);

			FormHelper.ExportData<OperationExchangeDataModel>(
				new FileNameFormat(operationTypeString.ToLowerInvariant().Replace(' ', '_')),
				operationTypeString,
				new DataExchangeSet(Translator.GetString(1002439), null, false, null, exportList)
				);


			// Notify the dialog about the partners of the exported operations
			var choose = sender as Choose;
			choose?.OnExported(exportList.Select(i => i.PartnerId).Distinct().ToList());
		}


	}
}
