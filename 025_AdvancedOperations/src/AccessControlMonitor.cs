/*
 * Watches access-control devices in two ways, while the licence consumer is a valid commercial
 * one. A periodic System.Threading.Timer drains each controller's event log into the application
 * log. A handler on the device manager's AfterOperationFinalized event asks for a scanned card for
 * each marked sale property, then enables that card on every capable controller in a background
 * action. Start must run before either path works, and Stop undoes both. The timer field and
 * timerSyncroot are shared by Start, Stop and the tick, so a tick and a Stop never overlap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Warehouse.AdvancedOperations;
using Warehouse.AdvancedOperations.Business;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Business.Licensing;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Presentation;
using Convert = System.Convert;

static partial class AccessControlMonitor
{
    /// <summary>
    /// Null while stopped. Start uses it to avoid creating a second timer, and the tick checks it
    /// under timerSyncroot to see whether Stop has already run.
    /// </summary>
    private static Timer accessControlTimer;
    /// <summary>
    /// Each tick holds this lock for its whole run, and Stop holds it while disposing, so ticks run
    /// one at a time and a disposal waits for a running tick.
    /// </summary>
    private static readonly object timerSyncroot = new object();
    
    public static void Start(bool postponeFirstLaunch)
    {
        // Removing the handler before adding it keeps a single subscription when Start is called
        // again, including when the timer already exists and the method returns early below.
        BusinessDomain.DeviceManager.AfterOperationFinalized -= DeviceManager_AfterOperationFinalized;
        BusinessDomain.DeviceManager.AfterOperationFinalized += DeviceManager_AfterOperationFinalized;

        if (accessControlTimer != null)
            return;

        // The licence warning comes only with an immediate start; a postponed start shows none.
        if (!postponeFirstLaunch)
            ShowLicenseLimitationsWarning();
        
        // The due time is 5000 ms when postponed, otherwise 0 so the first poll is queued at once.
        // The period converts the configured seconds to milliseconds, so 30 gives 30000, and a
        // period of 0 makes the timer fire only once.
        accessControlTimer = new Timer(
            AccessControlAutoCheckoutTimerTick,
            null,
            postponeFirstLaunch ? 5000 : 0,
            AccessControlConfiguration.Addin.AccessControlManagerPollInterval * 1000
        );
    }

    public static void Stop()
    {
        // The handler is detached before the timer check, so it is removed on every call even when
        // no timer exists.
        BusinessDomain.DeviceManager.AfterOperationFinalized -= DeviceManager_AfterOperationFinalized;

        if (accessControlTimer == null)
            return;

        lock (timerSyncroot)
        {
            // Disarming under the lock waits for any running tick to finish; a callback that is
            // already queued then finds the field null and returns.
            accessControlTimer.Change(-1, -1);
            accessControlTimer.Dispose();
            accessControlTimer = null;
        }
    }

    /// <summary>
    /// The poll of the access controllers, every AccessControlManagerPollInterval seconds: with a valid licence, each enabled
    /// access controller that keeps events is connected, and its events are read oldest first, written to the application
    /// log and deleted from it until it has none left. A device that fails is logged and the next one is read.
    /// </summary>
    private static void AccessControlAutoCheckoutTimerTick(object state)
    {
        // The licence is rechecked on every tick, before the lock is taken, so an invalid licence
        // stops the polling work while the timer keeps firing.
        if (AccessControlConfiguration.Consumer?.Status != LicenseConsumerStatus.ValidCommercial)
            return;

        lock (timerSyncroot)
        {
            if (accessControlTimer == null)
                return;

            DeviceManagerBase deviceManager = BusinessDomain.DeviceManager;
            // Only devices that can read their oldest event are polled here; other access
            // controllers are reached only by the finalize handler.
            foreach (Device device in Device.GetAll().Where(o => o.Enabled && o.DriverInfo.IsAccessControllerDriver
                && o.DriverInfo.SupportedCommands.Contains(DeviceCommands.AccessControllerReadEventOldest)))
            {
                IAccessController accessController = null;
                try
                {
                    accessController = (IAccessController)deviceManager.ConnectDevice(device);
                    // Read and delete alternate, so an event is removed from the controller only
                    // after its log entry was added. If logging throws, the event stays and is
                    // read again on the next tick.
                    while (true)
                    {
                        Dictionary<AccessControllerInformation, string> controllerEvent = null;
                        deviceManager.TryDeviceCommand(delegate { accessController.ReadOldestEvent(out controllerEvent); });
                        // A result without the Event key means the controller has no events left,
                        // and ends the work on this device.
                        if (!controllerEvent.TryGetValue(AccessControllerInformation.Event, out string eventTime))
                            break;

                        ApplicationLogEntry.AddNew(string.Format(Translator.GetString("Access controller {0}: card {1} at {2}, result {3}"), device.Name,
                            controllerEvent[AccessControllerInformation.AccessCode], eventTime, controllerEvent[AccessControllerInformation.CommandResult]));
                        deviceManager.TryDeviceCommand(accessController.DeleteOldestEvent);
                    }
                }
                catch (Exception ex)
                {
                    // A failure ends the current device only; the remaining devices are still
                    // polled in this tick.
                    ErrorHandling.LogException(ex);
                }
                finally
                {
                    // accessController stays null if ConnectDevice threw, so only a connected
                    // device is disconnected.
                    if (accessController != null)
                        deviceManager.DisconnectDevice((IConnectableDevice)accessController);
                }
            }
        }
    }

    private static void ShowLicenseLimitationsWarning()
    {
        // The flag makes the dialog appear at most once until something resets it. It is set only
        // after the dialog call returns.
        if (AccessControlConfiguration.LicenseLimitationWarningDisplayed)
            return;

        if (AccessControlConfiguration.Consumer?.Status == LicenseConsumerStatus.ValidCommercial)
            return;
        
        LicenseManager.ShowErrorDialog(Translator.GetString("The access control of operations is disabled due to license limitations (demo)"));
        AccessControlConfiguration.LicenseLimitationWarningDisplayed = true;
    }

    private static void DeviceManager_AfterOperationFinalized(object sender, FinalizeOperationEventArgs e)
    {
        if (AccessControlConfiguration.Consumer?.Status != LicenseConsumerStatus.ValidCommercial)
            return;

        // Only finalisations whose Action bit mask includes SendUsersToCardReader go on.
        if ((e.Options.Action & FinalizeAction.SendUsersToCardReader) == 0)
            return;

        DeviceManagerBase deviceManager = BusinessDomain.DeviceManager;
        // Only details with loaded properties are checked for card-reader properties. i is the
        // line's own item or, when that is null, the cached item with the same id, and it is
        // handed to the scan dialog.
        foreach (SaleDetail saleDetail in e.Options.Sale.Details.Where(o => o.HasLoadedProperties))
        {
            Item i = saleDetail.Item ?? Item.Cache.GetById(saleDetail.ItemId);
            // Each matching property asks for its own card scan, so a line with two such
            // properties shows two dialogs.
            foreach (OperationProperty saleUserToSend in saleDetail.Properties.Where(o => o.Key == OperationProperties.AccessControlUsersToCardReader))
            {
                using (ScanCardDialog dialog = new ScanCardDialog(i))
                {
                    // Closing the dialog any other way skips this property: nothing is saved and
                    // no controller is told about it.
                    if (dialog.Run() != Gtk.ResponseType.Ok)
                        continue;

                    // The scanned code is committed before the background work is queued; the
                    // delegate below reads StringValue only when it runs.
                    saleUserToSend.StringValue = dialog.GetScannedCode();
                    saleUserToSend.CommitChanges();
                }

                // The delegate captures saleDetailCopy and saleUserToSend and reads them later,
                // inside the background action.
                SaleDetail saleDetailCopy = saleDetail;
                FormHelper.InvokeBackgroundAction(new Action(
                    delegate
                    {
                        foreach (Device device in Device.GetAll().Where(o => o.Enabled && o.DriverInfo.IsAccessControllerDriver))
                        {
                            IAccessController accessController;
                            // Controllers that cannot enable a card are skipped.
                            if (!device.DriverInfo.SupportedCommands.Contains(DeviceCommands.AccessControllerEnableCard))
                            {
                                continue;
                            }

                            accessController = null;
                            try
                            {
                                accessController = (IAccessController)deviceManager.ConnectDevice(device);
                                // The hardware info supplies CardRecordSize, which sets how many
                                // access-level slots are sent to the controller.
                                Dictionary<AccessControllerInformation, string> hardwareInfo = new Dictionary<AccessControllerInformation, string>();
                                deviceManager.TryDeviceCommand(
                                    delegate { accessController.ReadAccessControllerHardwareInfo(hardwareInfo); });

                                string accessControlCardData = saleUserToSend.StringValue;

                                // The level stays 0 when the line has no AccessControlLevelFrom
                                // property or its IntValue is null.
                                int accessLevel = 0;
                                OperationProperty accessControlLevelProperty = saleDetailCopy.Properties.FirstOrDefault(
                                    o => o.Key == OperationProperties.AccessControlLevelFrom);
                                if (accessControlLevelProperty != null)
                                {
                                    if (accessControlLevelProperty.IntValue.HasValue)
                                        accessLevel = (int)accessControlLevelProperty.IntValue.Value;
                                }

                                // Every slot gets the same level: a CardRecordSize of "4" with
                                // level 2 gives {0:2, 1:2, 2:2, 3:2}. A missing key or a
                                // non-numeric size throws; the exception is logged below and this
                                // controller is skipped.
                                Dictionary<int, int> accessLevelIndex = new Dictionary<int, int>();
                                for (int index = 0; index < Convert.ToInt32(hardwareInfo[AccessControllerInformation.CardRecordSize]); index++)
                                    accessLevelIndex[index] = accessLevel;

                                deviceManager.TryDeviceCommand(
                                    delegate { accessController.EnableCard(accessControlCardData, "/", accessLevelIndex); });
                            }
                            catch (Exception ex)
                            {
                                // A failing controller is logged and the loop moves on to the next
                                // one.
                                ErrorHandling.LogException(ex);
                            }
                            finally
                            {
                                if (accessController != null)
                                    deviceManager.DisconnectDevice((IConnectableDevice)accessController);
                            }
                        }
                    }
                ), null, "AccessControlAutoCheckout EnableCard", Translator.GetString("Register cards on access controller"));
            }
        }
    }
}
