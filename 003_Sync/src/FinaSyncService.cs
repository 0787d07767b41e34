/*
 * Runs a background sender that pushes committed sales, and later their payments, through a
 * connector built from local settings. Domain events start the sender when a workstation
 * initializes with complete settings. They stop it and dispose the connector when the database
 * changes or the domain shuts down. Sale commits signal the shared event to wake the sender early;
 * otherwise it polls every 30 seconds, or every 5 minutes after errors.
 */
using System;
using System.Linq;
using System.Threading;
using Warehouse.Data;
using Warehouse.Business;
using Warehouse.Sync.Common;
using Warehouse.Sync.Common.Fina;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;

sealed partial class FinaSyncService
{
	private static FinaConnector FinaConnector;
	private static FinaConnectorSettings Settings;
	private static Thread SenderThread;
	private static bool Aborted;
	private static readonly CacheRefreshChecker changeChecker = new("FinaConnectorSettings", false);
	private static readonly AutoResetEvent are = new(false);
	
	
	public static void SubscribeEvents()
	{
		BusinessDomain.WorkstationInitialized += BusinessDomainWorkstationInitialized;
		BusinessDomain.ChangingDatabase += BusinessDomainChangingDatabase;
		BusinessDomain.Deinitialized += BusinessDomainDeinitialized;
		Sale<SaleDetail>.Committed += SaleSaleCommitted;
	}
	
	private static void BusinessDomainWorkstationInitialized(object sender, System.EventArgs e)
	{
		Settings = FinaConnectorSettings.GetFromLocalConfig();
		// A connector and sender are created only when URL, username and password are all
		// non-blank; otherwise the commit handler returns early because the connector is null, so
		// sales are not marked for sending.
		if(Settings != null && !string.IsNullOrWhiteSpace(Settings.ApiUrl) && !string.IsNullOrWhiteSpace(Settings.Username) && !string.IsNullOrWhiteSpace(Settings.Password))
		{
			FinaConnector = Settings.CreateConnector();
			InitThread();
		}
	}
	
	private static void BusinessDomainChangingDatabase(object sender, System.EventArgs e)
	{
		// The sender is stopped before the connector is disposed, so a running pass is not left
		// using it.
		TerminateThread();
		FinaConnector?.Dispose();
		FinaConnector = null;
		Settings = null;
	}
	
	private static void BusinessDomainDeinitialized(object sender, System.EventArgs e)
	{
		TerminateThread();
		FinaConnector?.Dispose();
		FinaConnector = null;
		Settings = null;
	}


	private static void SaleSaleCommitted(object sender, Sale<SaleDetail> oper)
	{
		if(FinaConnector == null || BusinessDomain.CurrentWorkstation == null)
			return;

		// If previous commit failed before remote call, the same sale can keep old sync property values.
		// Reset property values on each commit so queue processing starts fresh.
		oper.SetPropertyValue(FinaPropertyStatusName, null, save: true);
		oper.SetPropertyValue(FinaPropertyName, BusinessDomain.CurrentWorkstation.Id, save: true);

		are.Set();
	}

	private static void InitThread()
	{
		if(SenderThread == null)
		{
			Aborted = false;
			SenderThread = new Thread(SenderThreadImpl) { Name = "Fina Sender", IsBackground = true };
			SenderThread.Start();
		}
	}


	private static void TerminateThread()
	{
		Aborted = true;
		// Setting the event ends any pending wait so the loop sees Aborted promptly; the join then
		// waits up to 5 seconds before aborting the thread.
		are.Set();
		if(SenderThread != null && !SenderThread.Join(5000))
			SenderThread.Abort();
		SenderThread = null;
	}
	
	
	/// <summary>
	/// Compares only URL, username and password; two nulls are equal, one null is not.
	/// </summary>
	private static bool IsSettingsEqual(FinaConnectorSettings left, FinaConnectorSettings right)
	{
		if(left == null && right == null)
			return true;
		if(left == null || right == null)
			return false;

		return left.ApiUrl == right.ApiUrl
			&& left.Username == right.Username
			&& left.Password == right.Password;
	}

	private static void SenderThreadImpl()
	{
		while(!Aborted)
		{
			try
			{
				if(BusinessDomain.CurrentWorkstation == null)
				{
					are.WaitOne(30000);
					continue;
				}

				// When the stored settings changed, the old connector is disposed and replaced by
				// a new one, or by null when the new settings are incomplete, which makes the loop
				// idle below.
				if(changeChecker.CheckCollectionChanged())
				{
					var newSettings = FinaConnectorSettings.GetFromLocalConfig();
					if(!IsSettingsEqual(Settings, newSettings))
					{
						FinaConnector?.Dispose();
						Settings = newSettings;
						if(newSettings != null && !string.IsNullOrWhiteSpace(newSettings.ApiUrl) && !string.IsNullOrWhiteSpace(newSettings.Username) && !string.IsNullOrWhiteSpace(newSettings.Password))
							FinaConnector = newSettings.CreateConnector();
						else
							FinaConnector = null;
					}
				}

				if(FinaConnector == null)
				{
					are.WaitOne(30000);
					continue;
				}

				var hasErrors = false;

				// Both queues run in ascending operation number order; the second one sends
				// payments for sales that already have a document id.
				var postingProperties = GetQueue(null).OrderBy(x => x.OperationNumber).ToList();
				var unfisPostingProperties = GetQueue(FinaUnfisPropertyStatusName).OrderBy(x => x.OperationNumber).ToList();

				foreach(var prop in postingProperties)
				{
					if(!prop.OperationNumber.HasValue || prop.OperationNumber == -3)
						continue;

					var oper = Sale.GetById(prop.OperationNumber.Value);
					if(oper == null)
					{
						prop.Status = OperationProperty.StatusType.Deleted;
						prop.StringValue = "Saleoperation not Foundt!";
						prop.CommitChanges();
						continue;
					}

					// Process sale
					try
					{
						// A false result or an exception marks the pass as failed, but the
						// remaining sales are still tried.
						if(!FinaConnector.SendSale(oper))
							hasErrors = true;
					}
					catch(System.Exception ex)
					{
						ErrorHandling.LogException(ex, severity: ErrorSeverity.Medium);
						                                                             hasErrors = true;
					}
				}

				foreach(var prop in unfisPostingProperties)
				{
					if(!prop.OperationNumber.HasValue || prop.OperationNumber == -3)
						continue;

					var oper = Sale.GetById(prop.OperationNumber.Value);
					if(oper == null)
					{
						prop.Status = OperationProperty.StatusType.Deleted;
						prop.StringValue = "Saleoperation not Foundt!";
						prop.CommitChanges();
						continue;
					}

					// Process sale
					try
					{
						var fisProp = oper.GetIntPropertyValue("FinaDocId");
						// A missing FinaDocId property counts as 0, and then payments cannot be
						// sent, so a log entry is added and the pass is marked failed.
						var fisId = (int?) fisProp ?? 0;
						if(fisId == 0)
						{
							// Create error log 
							var text = string.Format("Can't remove existing FIS from FINA! Operation id: {0}", oper.Id);
							ApplicationLogEntry.AddNew(text);

							hasErrors = true;
							continue;
						}

						// Process payments
						if(FinaConnector.SendPayments(oper, fisId))
						{
							oper.SetPropertyValue(FinaPropertyStatusName, FinaPaymentsPropertyStatusName, save: true);
						}
						else
							hasErrors = true;
					}
					catch(System.Exception ex)
					{
						ErrorHandling.LogException(ex, severity: ErrorSeverity.Medium);
						hasErrors = true;
					}
				}

				// When the service is disabled the loop ends, and clearing SenderThread lets a
				// later InitThread start a new sender.
				if(!ServiceHelper.CheckServiceEnabled(ServiceType.FinaConnector))
				{
					Aborted = true;
					SenderThread = null;
					break;
				}

				are.WaitOne(hasErrors ? 300000 : 30000);	// Have errors -> wait 5 min or when Sale committed
			}
			catch(System.Exception ex)
			{
				ErrorHandling.LogException(ex, severity: ErrorSeverity.Medium);
				// An unexpected failure in a pass is logged, and the sender pauses 5 minutes, or
				// until signalled, before retrying.
				are.WaitOne(300000);
			}
		}
	}
}
