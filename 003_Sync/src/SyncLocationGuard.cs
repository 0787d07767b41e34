/*
 * Limits what a replicated client may do with operations, payments and transfers, depending on
 * whether the locations involved are managed locally according to the client managing adapter.
 * Initialize binds the guard to a DataProvider: on a replica database it forces local usage,
 * otherwise it fetches the adapter. It also subscribes to LocationAdded so that new locations get
 * a managing replica, and Deinitialize undoes this. Several checks exit early when a sync is
 * running or there is no replica id. The pending waits poll every 100 ms through overridable
 * wait-token hooks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Sync.Common;

internal abstract class SyncLocationGuard : IDataWorkflowExtender
{
    #region Constructors

    protected SyncLocationGuard()
    {
    }

    #endregion

    #region Variables

    /// <summary>
    /// Recomputed on every read. It is Guid.Empty on a replica database, otherwise the adapter's
    /// replica id, or null when no adapter was obtained. Null makes most checks allow the action.
    /// </summary>
    private Guid? _replicaId
    {
        get
        {
            if (_forceLocalUsage)
            {
                return Guid.Empty;
            }

            return _clientManagingAdapter?.GetReplicaId(false);
        }
    }

    private bool _forceLocalUsage;
    private IClientManagingAdapter _clientManagingAdapter;
    private DataProvider _dataProvider;
    /// <summary>
    /// Locations already warned about in CanEditPayment, so the warning appears once per location
    /// for the life of the guard.
    /// </summary>
    private readonly HashSet<long> _pendingEditPaymentWarningReports = new HashSet<long>();

    #endregion

    #region Methods: IDataWorkflowExtender

    /// <summary>
    /// Allowed outright during a running sync, without a replica id, or for a local location.
    /// Otherwise it returns false and sets exactly one message: the pending text when the operation
    /// can still proceed in editing mode (saved) or pending mode (new), else the unavailable text.
    /// </summary>
    public bool CanUseLocationInOperation(Operation operation, long locationId, out string unavailableTextMessage, out string pendingTextMessage)
    {
        unavailableTextMessage = null;
        pendingTextMessage = null;

        var type = operation.OperationType;

        // if unrestricted edit available, ignore the rest
        if (DatabaseRegistry.IsUnrestrictedEditAvailable(type))
        {
            return true;
        }

        if (SyncManager.IsRunning())
        {
            return true;
        }

        if (_replicaId == null)
        {
            return true;
        }

        if (_clientManagingAdapter?.AllLocalLocations.Contains(locationId) ?? false)
        {
            return true;
        }

        if (operation.State == SaveState.Saved)
        {
            if (DatabaseRegistry.IsPendingEditAvailable(type))
            {
                pendingTextMessage = Translator.GetString("You are selecting a location that you are not going to insert the item. In this case this operation can be performed only in editing mode.");
            }
            else
            {
                unavailableTextMessage = Translator.GetString("You are not allowed to select location which you are not going to insert the item.");
            }
        }
        else
        {
            if (DatabaseRegistry.IsPendingCreationAvailable(type, locationId))
            {
                pendingTextMessage = Translator.GetString("You are selecting a location that you are not going to insert the item. In this case this operation can be performed only in pending mode.");
            }
            else
            {
                unavailableTextMessage = Translator.GetString("You are not allowed to select location which you are not going to insert the item.");
            }
        }

        return false;
    }

    #region Pending Status Handling

    public bool WaitForPendingOperationToComplete(Operation operation, int waitSecondCount)
    {
        // Returns true at once when the operation is already saved or the connection is
        // disconnected, so no wait happens offline.
        if (operation.State == SaveState.Saved || DatabaseSyncManager.GetState() == ConnectionMode.Disconnected)
        {
            return true;
        }

        // The count is applied as milliseconds: passing 5000 sets the deadline five seconds from
        // now.
        var endAt = DateTime.Now.AddMilliseconds(waitSecondCount);

        object waitToken;
        CreateWaitToken(out waitToken);

        try
        {
            // Each pass checks the token, sleeps 100 ms and reloads the id from the detail. A
            // cancelled token or a failed refresh ends the wait with false. The body runs at least
            // once, even when the deadline has already passed.
            do
            {
                if (!IsWaitActive(waitToken))
                {
                    return false;
                }

                System.Threading.Thread.Sleep(100);

                if (!operation.RefreshIDByDetail())
                {
                    return false;
                }
            }
            while (operation.State != SaveState.Saved && DateTime.Now < endAt);
        }
        finally
        {
            // Released in finally, so a token from a derived class is freed on every exit,
            // including the early returns.
            ReleaseWaitToken(waitToken);
        }

        return operation.State == SaveState.Saved;
    }

    public bool WaitForPendingOperationToComplete(long operationDetailId, int waitSecondCount)
    {
        var endAt = DateTime.Now.AddMilliseconds(waitSecondCount);

        // A positive id means the operation is stored. A null or non-positive id here leads into
        // the polling loop.
        var operationId = Operation.GetIdByDetailId(operationDetailId);

        // If the operation is already loaded or there is no connection, return.
        if (operationId > 0 || DatabaseSyncManager.GetState() == ConnectionMode.Disconnected)
        {
            return true;
        }

        object waitToken;
        CreateWaitToken(out waitToken);

        try
        {
            do
            {
                if (!IsWaitActive(waitToken))
                {
                    return false;
                }

                System.Threading.Thread.Sleep(100);

                operationId = Operation.GetIdByDetailId(operationDetailId);

                // A null id while polling ends the wait with false, while a non-positive id keeps
                // polling until the deadline.
                if (operationId == null)
                {
                    return false;
                }
            }
            while (operationId <= 0 && DateTime.Now < endAt);
        }
        finally
        {
            ReleaseWaitToken(waitToken);
        }

        return operationId > 0;
    }

    /// <summary>
    /// Default hooks create no token, never cancel and release nothing, so the base class waits
    /// only on the deadline.
    /// </summary>
    protected virtual void CreateWaitToken(out object waitToken)
    {
        waitToken = null;
    }

    protected virtual bool IsWaitActive(object waitToken)
    {
        return true;
    }

    protected virtual void ReleaseWaitToken(object waitToken)
    {
    }

    #endregion

    public void Initialize(DataProvider dataProvider)
    {
        // On a replica database no adapter is fetched and _replicaId reads Guid.Empty, which turns
        // off the managing-replica assignment in the LocationAdded handler.
        _forceLocalUsage = DatabaseSyncManager.IsReplicaDatabase(dataProvider);

        if (!_forceLocalUsage)
        {
            _clientManagingAdapter = ClientSessionHelper.GetClientAdapter(dataProvider);
        }

        _dataProvider = dataProvider;

        _dataProvider.LocationAdded += _dataProvider_LocationAdded;
    }

    private void _dataProvider_LocationAdded(object sender, LocationAddedArgs e)
    {
        // Read once, because the property recomputes on each access.
        var replicaId = _replicaId;
        if (replicaId == null || replicaId == Guid.Empty)
        {
            return;
        }

        // With numbering per location, the new location is managed by this client's replica.
        // Otherwise the current sync replica id takes priority, and this client's id is used when
        // that is Guid.Empty.
        if (BusinessDomain.AppConfiguration.DocumentNumbersPerLocation)
        {
            _clientManagingAdapter.SetManagingReplicaForLocation(e.LocationId, replicaId.Value);
        }
        else
        {
            _clientManagingAdapter.SetManagingReplicaForLocation(e.LocationId, SyncManager.GetCurrentReplicaId() != Guid.Empty ? SyncManager.GetCurrentReplicaId() : replicaId.Value);
        }
    }

    public void Deinitialize()
    {
        // The adapter is cleared even when no provider was bound, so _replicaId becomes null
        // unless local usage was forced.
        _clientManagingAdapter = null;

        if (_dataProvider == null)
        {
            return;
        }

        _dataProvider.LocationAdded -= _dataProvider_LocationAdded;

        _dataProvider = null;
    }

    /// <summary>
    /// Once the early exits are passed, annulled operations are refused and transfers pass only
    /// when both ends share a managing replica. Bookings pass when every detail location is local
    /// or unknown. Other operations pass for unrestricted-edit types, for local locations, or for
    /// pending-editable types.
    /// </summary>
    public bool CanEditOperation(object context, out string message, out bool acceptedByDefault)
    {
        message = null;
        acceptedByDefault = false;

        if (SyncManager.IsRunning())
        {
            return true;
        }

        if (_replicaId == null)
        {
            return true;
        }

        var operation = context as Operation;

        if (operation == null)
        {
            return true;
        }

        if (operation.OperationState == OperationState.Deleted)
        {
            message = Translator.GetString("Annuled operations cannot ether edited or annulled.");

            return false;
        }

        var transfer = context as Transfer;

        if (transfer != null)
        {
            // if exception happenes, do not continue processing further
            try
            {
                // An ArgumentException while loading details refuses the edit with no message.
                transfer.LoadDetails(false);
            }
            catch (ArgumentException)
            {
                return false;
            }

            // Unmapped or unparseable locations stay Guid.Empty, so two unmapped ends count as the
            // same region. If the source is mapped to replica A and the target is unmapped, A is
            // compared with Empty and the edit is refused with acceptedByDefault set.
            var sourceGuid = Guid.Empty;
            var targetGuid = Guid.Empty;

            try
            {
                string guidValue = null;

                if (_clientManagingAdapter?.LocationsManagement.TryGetValue(transfer.SourceLocationId, out guidValue) ?? false)
                {
                    Guid.TryParse(guidValue, out sourceGuid);
                }

                if (_clientManagingAdapter?.LocationsManagement.TryGetValue(transfer.TargetLocationId, out guidValue) ?? false)
                {
                    Guid.TryParse(guidValue, out targetGuid);
                }
            }
            catch (Exception ex)
            {
                ErrorHandling.LogException(ex);

                return true;
            }

            var result = sourceGuid == targetGuid;

            if (!result)
            {
                message = Translator.GetString("Transfers between different regions cannot be modified.");

                acceptedByDefault = true;
            }

            return result;
        }

        var booking = context as Booking;

        if (booking != null)
        {
            booking.LoadAdditionalDetails(false);

            // All() is true for a booking with no additional details. With a null adapter, any
            // detail makes it false and the checks continue.
            if (booking.AdditionalDetails.All(p => _clientManagingAdapter?.AllLocalOrUnknownLocations.Contains(p.LocationId) ?? false))
            {
                return true;
            }
        }

        if (DatabaseRegistry.IsUnrestrictedEditAvailable(operation.OperationType))
        {
            return true;
        }

        bool isLocal;

        try
        {
            isLocal = _clientManagingAdapter?.AllLocalLocations.Contains(operation.LocationId) ?? false;
        }
        catch (Exception ex)
        {
            ErrorHandling.LogException(ex);

            return true;
        }

        // A non-local location is accepted only when its type allows pending edits.
        if (!isLocal && DatabaseRegistry.IsPendingEditAvailable(operation.OperationType))
        {
            return true;
        }

        return isLocal;
    }

    public bool RequestOperationEdit(Operation operation)
    {
        return Helper.RequestOperationEdit(operation);
    }

    public void RequestOperationAnnul(Operation operation)
    {
        Helper.RequestOperationAnnul(operation);
    }

    public HashSet<long> GetAllOperationAnnulmentRequests(OperationType type)
    {
        return Helper.GetAllOperationAnnulmentRequests(type);
    }

    public HashSet<long> GetAllOperationEditRequests(OperationType type)
    {
        return Helper.GetAllOperationEditRequests(type);
    }

    /// <summary>
    /// Never blocks the edit. At most it sets a one-time warning for a location not known to be
    /// local or unknown, and a null adapter also counts as not known. Errors are logged and
    /// allowed.
    /// </summary>
    public bool CanEditPayment(Payment payment, out string message)
    {
        message = null;

        if (payment.OperationType == OperationType.ChangeExchangeRateToUSD)
        {
            return true;
        }

        if (SyncManager.IsRunning())
        {
            return true;
        }

        if (_replicaId == null)
        {
            return true;
        }

        try
        {
            // prevent duplicate message showing
            if (!_pendingEditPaymentWarningReports.Contains(payment.LocationId))
            {
                if (_clientManagingAdapter?.AllLocalOrUnknownLocations.Contains(payment.LocationId) != true)
                {
                    message = Translator.GetString("This payment belongs to another branch so editing this payment will happen with pending status.");

                    _pendingEditPaymentWarningReports.Add(payment.LocationId);
                }
            }
        }
        catch (Exception ex)
        {
            ErrorHandling.LogException(ex);

            return true;
        }

        return true;
    }

    /// <summary>
    /// Returns false, making no request, for exchange-rate payments, during a sync, without a
    /// replica id, for local-or-unknown locations or on an error. Only the remaining payments reach
    /// Helper.RequestPaymentEdit.
    /// </summary>
    public bool RequestPaymentEdit(Payment payment)
    {
        if (payment.OperationType == OperationType.ChangeExchangeRateToUSD)
        {
            return false;
        }

        if (SyncManager.IsRunning())
        {
            return false;
        }

        if (_replicaId == null)
        {
            return false;
        }

        try
        {
            if (_clientManagingAdapter?.AllLocalOrUnknownLocations.Contains(payment.LocationId) ?? false)
            {
                return false;
            }
        }
        catch (Exception ex)
        {
            ErrorHandling.LogException(ex);

            return false;
        }

        return Helper.RequestPaymentEdit(payment);
    }

    public HashSet<string> GetAllPaymentEditRequests()
    {
        return Helper.GetAllPaymentEditRequests();
    }

    public void OnDocumentAdded(InvoiceBase invoice, Operation operation)
    {
        Helper.RequestDocumentNumberRefresh(invoice as Invoice, operation);
    }

    public void OnTransformationAdded(Transformation transformation, Operation operation, Operation recosumationOperation)
    {
        Helper.RequestTransformationNumberRefresh(transformation, operation, recosumationOperation);
    }

    /// <summary>
    /// Stock increases only when the transfer's target is local. Errors and non-transfer contexts
    /// allow it, and a null adapter refuses it.
    /// </summary>
    public bool CanIncreaseStoreAvailabilityOnTransfer(object context)
    {
        var replicaId = _replicaId;
        if (replicaId == null)
        {
            return true;
        }

        var transfer = context as Transfer;

        bool result;
        if (transfer != null)
        {
            try
            {
                result = _clientManagingAdapter?.AllLocalLocations.Contains(transfer.TargetLocationId) ?? false;
            }
            catch (Exception ex)
            {
                ErrorHandling.LogException(ex);

                result = true;
            }
        }
        else
        {
            return true;
        }

        return result;
    }

    /// <summary>
    /// Same check for annulment, but here the source location must be local.
    /// </summary>
    public bool CanIncreaseStoreAvailabilityOnTransferAnnul(object context)
    {
        var replicaId = _replicaId;
        if (replicaId == null)
        {
            return true;
        }

        var transfer = context as Transfer;

        bool result;
        if (transfer != null)
        {
            try
            {
                result = _clientManagingAdapter?.AllLocalLocations.Contains(transfer.SourceLocationId) ?? false;
            }
            catch (Exception ex)
            {
                ErrorHandling.LogException(ex);
                result = true;
            }
        }
        else
        {
            return true;
        }

        return result;
    }

    public HashSet<long> GetAllLocationsWithOperationsAccess()
    {
        // Operation access is reported only while sync is paused and not running; in any other
        // state the set is empty.
        if (SyncManager.IsRunning() || !SyncManager.IsPaused())
        {
            return new HashSet<long>();
        }

        try
        {
            return _clientManagingAdapter?.AllLocalLocations ?? new HashSet<long>();
        }
        catch (Exception ex)
        {
            ErrorHandling.LogException(ex);

            return new HashSet<long>();
        }
    }

    /// <summary>
    /// Without an adapter this returns the current time; with an adapter but no recorded sync, one
    /// day ago.
    /// </summary>
    public DateTime GetDatabaseLastSyncTime()
    {
        if (_clientManagingAdapter == null)
        {
            return DateTime.Now;
        }

        var time = SyncManager.GetLastSyncTime();

        if (time == null)
        {
            return DateTime.Now.AddDays(-1);
        }

        return time.Value;
    }

    #endregion
}
