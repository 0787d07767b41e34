/*
 * Runs a chosen list of end-of-day reports from the touch screen. RunReport first asks for a
 * login, whose kind depends on whether the run covers all users and on the touch screen settings.
 * When the list holds the tax credit code, it then stops while restaurant orders are still open,
 * asking EndOfDayCheck once per operator. The reports run on a background worker behind a progress
 * dialog: each code is printed as a built-in report or handed to a matching add-in action.
 * Openings are printed and the run is logged last.
 */
#region Usings

using System;
using System.Collections.Generic;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.TouchScreen;
using System.Linq;
using Gtk;
using Mono.Addins;

#endregion

internal sealed class EndOfDayReports : ReportPrinter
{
	#region Variables

	/// <summary>
	/// Report codes in run order; each is tried as a ReportTypes value first and then matched
	/// against a custom action's Type.
	/// </summary>
	private readonly int[] endOfDayReports;

	/// <summary>
	/// Filled on the first call to GetCustomActions from the add-in extension path and reused by
	/// every later call.
	/// </summary>
	private static List<ICustomEndOfDayAction> _customEndOfDayActions;

	#endregion

	#region Constructors

	public EndOfDayReports(bool manager, string reportName, params int[] endOfDayReports) : base(manager, reportName)
		=> this.endOfDayReports = endOfDayReports;

	#endregion

	#region Methods

	public static List<ICustomEndOfDayAction> GetCustomActions()
		=> _customEndOfDayActions ?? (_customEndOfDayActions = AddinManager.GetExtensionObjects<ICustomEndOfDayAction>("/Warehouse/EndOfDayReport/Custom").ToList());

	public void RunReport(long userId)
	{
		#region Login

		// ForAllUsers comes from the base class; it picks the manager branch here and selects
		// which user id goes to PrintOpenings below.
		if (ForAllUsers)
		{
			if (TouchScreenConfiguration.AllowManagerEndOfDayReports)
			{
				using (var managerLogin = UserLoginBase.Create(UserLoginBase.LoginAction.CloseOperator))
				{
					if (managerLogin.Run() != ResponseType.Ok)
						return;
				}
			}
			else
			{
				MessageError.ShowDialog(Translator.GetString("The end of day reports require a manager login. Please logout and then log back in as a manager."));

				// Declared outside the using block, so the login dialog is disposed before any
				// error dialog is shown.
				bool hasAccess;
				using (var managerLogin = UserLoginBase.Create(UserLoginBase.LoginAction.ForceManagerLogin))
				{
					if (managerLogin.Run() != ResponseType.Ok)
						return;

					// Access is judged on the user picked in the dialog, not on the user already
					// logged in.
					hasAccess = managerLogin.SelectedUser.HasAccess(StringDecoder.Decode(-56697598));
				}

				if (!hasAccess)
				{
					MessageError.ShowDialog(Translator.GetString("You do not have permission to do this."));
					return;
				}
			}
		}
		else
		{
			if (TouchScreenConfiguration.AllowOperatorEndOfDayReports)
			{
				using (var operatorLogin = UserLoginBase.Create(UserLoginBase.LoginAction.CloseOperator))
				{
					if (operatorLogin.Run() != ResponseType.Ok)
						return;
				}
			}
			else
			{
				MessageError.ShowDialog(Translator.GetString("The end of day reports for the operator require an operator login. Please logout and then log back in as an operator."));

				bool hasAccess;
				// This branch also uses the ForceManagerLogin action, with its own permission key.
				using (var operatorLogin = UserLoginBase.Create(UserLoginBase.LoginAction.ForceManagerLogin))
				{
					if (operatorLogin.Run() != ResponseType.Ok)
						return;

					hasAccess = operatorLogin.SelectedUser.HasAccess(StringDecoder.Decode(-56697408));
				}

				if (!hasAccess)
				{
					MessageError.ShowDialog(Translator.GetString("You do not have permission to do this."));
					return;
				}
			}
		}

		#endregion

		#region Check orders and sales

		const int taxCreditType = 6;

		// The order and sale checks and the final openings print run only when code 6 is among the
		// requested reports.
		if (endOfDayReports.Contains(taxCreditType))
		{
			if (ForAllUsers)
			{
				var operators = new List<Tuple<string, long>>();

				FormHelper.InvokeBackgroundAction(
					() =>
					{
						var dataQuery = ReportProvider.CreateDataQuery();

						dataQuery.Filters.Add(new DataFilter(DataFilterLogic.Equal, DataField.OperationUserId) { Values = new object[] { userId } });
						// Keeps only sales whose options have the Unpaid bit set.
						dataQuery.Filters.Add(new DataFilter(DataFilterLogic.BitwiseAnd, DataField.OperationOptions) { Values = new object[] { OperationOption.Unpaid } });

						var sales = Sale.GetAll(
							dataQuery,
							(OperationType)(-1),
							(OperationDocumentState)(-1)
						);

						if (sales.Count > 0)
							operators = sales.GroupBy(sale => sale.UserName).Select(x => new Tuple<string, long>(x.Key, x.First().UserId)).OrderBy(a => a.Item2).ToList();

						var restaurantOrders = RestaurantOrder.Get();

						if (restaurantOrders.Count > 0)
						{
							var locationIds = new HashSet<long>(Entity.Get(true).Where(entity => entity.Type == "Location").Select(entity => entity.EntityId));

							// Union compares the tuples by value, so an operator found in both
							// sales and orders with the same name and id appears once.
							operators = restaurantOrders.Where(a => locationIds.Contains(a.LocationId)).GroupBy(a => a.UserName)
								.Select(x => new Tuple<string, long>(x.Key, x.First().UserId)).Union(operators).OrderBy(a => a.Item2).ToList();
						}
					},
					null,
					"warning",
					Translator.GetString("Running Built-In Report...")
				);

				if (operators.Count > 0)
				{
					var msg = string.Format(Translator.GetString(
@"{0}

You may need to override the Fiscal Register operator to clear this invoice (TouchScreen > General > Fiscal Register Operator Code),
or these orders may not show up on the cash flow report but may appear on the Z-Report.
"),
						"Paid Orders for these operators have no Sales:\n" + string.Join(Environment.NewLine, operators.Select(userName => userName.Item1))
					);

					// The dialog starts with only an OK button, and the run goes on only on a Yes
					// response; the Yes button is added only when operator end-of-day reports are
					// allowed.
					using (var continueDialog = new Message(Translator.GetString("Do you wish to continue?"), "warning", msg, "Delete.png") { Buttons = MessageButtons.OK })
					{
						if (TouchScreenConfiguration.AllowOperatorEndOfDayReports)
						{
							continueDialog.Buttons |= MessageButtons.Yes;
							continueDialog.SetButtonText(MessageButtons.Yes, Translator.GetString(StringDecoder.Decode(-56704294)));
						}

						if (continueDialog.Run() != ResponseType.Yes)
							return;
					}

					var @continue = true;

					// Every operator is checked even after one fails, and openings are printed for
					// each one that passes; the run stops after the loop if any failed.
					foreach (var tuple in operators)
					{
						if (!EndOfDayCheck(tuple.Item2))
						{
							@continue = false;
						}
						else
						{
							FormHelper.InvokeBackgroundAction(
								() => PrintOpenings(null, tuple.Item2),
								null,
								"warning",
								Translator.GetString("Running Built-In Report...")
							);
						}
					}

					if (!@continue)
						return;
				}
			}
			else
			{
				if (!EndOfDayCheck(BusinessDomain.LoggedInUser.Id))
					return;

				// (This program keeps no cash shifts, so none is ended before the reports.)

			}
		}

		#endregion

		#region Show report(s)

		var progress = new MessageProgress(Translator.GetString("Running report..."), String.Empty, "warning", false);

		try
		{
			progress.Show();

			// Reports run off the UI thread while the UI stays responsive, polling every
			// millisecond until the worker is done; a report that fails is thrown again here.
			ComponentHelper.RunBackgroundAction(() =>
			{
				foreach (var i in endOfDayReports)
				{
					// The progress message and progress bar callbacks let the worker update the
					// dialog. A code that is neither a built-in report nor any add-in action's
					// Type is skipped silently.
					if (!TryPrintReport((ReportTypes)i,
						message => progress.Message = message,
						userId,
						report_progress => ReportProgress(progress, report_progress))
					)
					{
						var action = GetCustomActions().FirstOrDefault(a => a.Type == i);
						if (action != null)
						{
							// The message is set through ComponentHelper.Invoke because this code
							// runs on the worker, not on the UI thread.
							ComponentHelper.Invoke(() => progress.Message = action.ProgressMessage, false, false);

							action.Run(userId, run_progress => ReportProgress(progress, run_progress));
						}
					}
				}
			}, null, 1);
		}
		finally
		{
			// Disposed even when a report throws, so the progress dialog never stays open.
			progress.Dispose();
		}

		#endregion

		#region Print openings

		if (endOfDayReports.Contains(taxCreditType))
		{
			// For an all-users run the given user id goes in the first argument; otherwise the
			// logged-in user's id goes in the second.
			FormHelper.InvokeBackgroundAction(
				() => PrintOpenings(ForAllUsers ? userId : (long?)null, ForAllUsers ? (long?)null : BusinessDomain.LoggedInUser.Id),
				null,
				"warning",
				Translator.GetString("Running Built-In Report...")
			);
		}

		#endregion

		ApplicationLogEntry.AddNew(
			string.Format(Translator.GetString("Running Daily Report, Manager: {0}"), Title));

	}

	/// <summary>
	/// Returns true when the operator has no restaurant orders. Otherwise it shows one error
	/// listing their order locations, distinct and sorted, and returns false.
	/// </summary>
	private static bool EndOfDayCheck(long operatorId)
	{
		var locations = new List<string>();

		FormHelper.InvokeBackgroundAction(
			() =>
			{
				var restaurantOrders = RestaurantOrder.Get(null, null, operatorId);

				if (restaurantOrders.Count > 0)
					locations = restaurantOrders.GroupBy(a => a.Location).Select(x => x.Key).OrderBy(location => location).ToList();
			},
			null,
			"warning",
			Translator.GetString("Running Built-In Report...")
		);

		if (locations.Count == 0)
			return true;

		var msg = string.Format(Translator.GetString("This report cannot be shown due to department printing. Please close orders or sales.\n\n{0}"), "Paid Orders for these operators have no Sales:\n" + string.Join(Environment.NewLine, locations));

		MessageError.ShowDialog(msg);
		return false;
	}

	/// <summary>
	/// Forwards a report's progress value to the dialog's progress bar through
	/// ComponentHelper.Invoke.
	/// </summary>
	private static void ReportProgress(MessageProgress progress, double report_progress) => ComponentHelper.Invoke(() => progress.Progress = report_progress, true, false);

	#endregion
}
