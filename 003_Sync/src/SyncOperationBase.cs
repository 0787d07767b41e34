/*
 * Drives the creation of a sync replica for a user. A retry loop loads the user's profile, picks a
 * group and replica, and keeps the group within its replica licence. It does so either by removing
 * the only existing replica through the service or by discarding the current area after the user
 * confirms. Once within the licence, it asks the service to add the replica, configures the client
 * adapter from the reply, starts sync, waits for its state and may offer optimization. Subclasses
 * supply the UI, selection and lock steps, and ReleaseLock always runs once the sync phase begins.
 */
using System;
using System.Collections.Generic;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Data.SQL;
using Warehouse.Sync.Common;

internal abstract class SyncOperationBase
{
    protected abstract void ReleaseLock();

    protected abstract void PrepareSync();

    protected abstract void ReportSyncStart(string userName);

    protected abstract void ShowError();

    protected abstract void ShowError(string message);

    protected abstract void BeginSync();

    protected abstract void FillRequest(ServiceResponse response);

    protected abstract void OnSyncCompleted(bool optimize);

    protected abstract void SelectReplica(UserProfileDescription profileDescription, out GroupDescription groupDescription, out ReplicaDescription replicaDescription);

    protected abstract bool Confirm(string message);

    protected abstract void ConfigureAdapter(IClientManagingAdapter adapter, int batchSize, int batchLimit, bool epsdMintySync, Guid replicaId);

    protected abstract bool ConfirmOptimize();

    public string Type
    {
        get { return Translator.GetString("Volume"); }
    }

    public string Description
    {
        get { return Translator.GetString("Volume description"); }
    }

    protected virtual bool HasLocalChanges() => false;

    public bool Create(string userName, bool returnFalseIfFiscalMemoryNotSynchronized)
    {
        UserProfileDescription profileDescription;
        GroupDescription groupDescription;
        ReplicaDescription replicaDescription;

        while (true)
        {
            // The loop continues only while IsManagerBusy reports true; otherwise Create gives up
            // with false, including on retries.
            if (!ClientSessionHelper.IsManagerBusy()) return false;
            profileDescription = LoadUserProfile();

            groupDescription = null;
            replicaDescription = null;
            // A null profile or null Groups skips selection, leaving both descriptions null so the
            // next check returns false.
            if (profileDescription?.Groups != null)
            {
                if (profileDescription.Groups.Length == 0)
                {
                    ShowError(Translator.GetString("Cannot create available area"));
                    // An account with no groups clears the stored access token before failing.
                    SyncConfiguration.GetInstance().ICAccessToken = string.Empty;
                    return false;
                }

                SelectReplica(profileDescription, out groupDescription, out replicaDescription);
            }

            if (groupDescription == null || replicaDescription == null) return false;

            // Support users skip the licence check. Otherwise, for example, CurrentReplicas 3
            // against MaxReplicas 2 falls through to the cleanup below.
            if (ClientConfiguration.IsSupportUser || groupDescription.LicensingStatus.CurrentReplicas <= groupDescription.LicensingStatus.MaxReplicas) break;

            if (groupDescription.Replicas.Length == 1 && Confirm(string.Format(Translator.GetString("The current area \"{0}\" is the only one on your account.\n\nDo you want to remove it and create a new available area for your company?"), groupDescription.Replicas[0].Name)))
            {
                // The token lets the progress handler renew the manager lock while the long call
                // runs; it is released as soon as Execute returns.
                var token = ClientSessionHelper.GetAdapterManager().BeginTokenRequest();

                var response = new ServiceResponse();
                response.SetTimeout(SyncConfiguration.GetInstance().ICManagingDefaultLongTimeout);
                response.AddProgressHandler((sender, e) => ClientSessionHelper.GetAdapterManager().RenewLock(token));
                response.Execute(new Func<byte[], byte[], byte[], byte[]>(response.CreateClient().ChangeGroupReplicas), new Dictionary<string, string> {
                    {"ReplicaId",groupDescription.Replicas[0].Id.ToString() },
                }, true);
                ClientSessionHelper.GetAdapterManager().ReleaseRequest(token);

                if (response.HasFailed() || response.ExtractErrorMessage() != null)
                {
                    ClientSessionHelper.GetAdapterManager().ShowMessage(response.IsTimedOut() ? Translator.GetString("Error has occurred: {0}\n\nPlease contact Syretec Support for assistance.") : Translator.GetString("The following error has occurred: {0}"));
                    // A failed removal restarts the loop from the busy check rather than ending
                    // Create.
                    continue;
                }
            }
            else
            {
                // When this flag is set, Create returns false here instead of asking to delete the
                // current area.
                if (returnFalseIfFiscalMemoryNotSynchronized)
                {
                    ClientSessionHelper.GetAdapterManager().ShowMessage(Translator.GetString("Fiscal memory is not synchronized"));
                    return false;
                }

                if (!Confirm(Translator.GetString("You've connected to your account in iASIS. If you continue, your current area will be deleted and you won't have access to the old data.\n\nDo you want to remove the current area?"))) return false;

                // A failed manager operation retries the whole loop.
                if (!ClientSessionHelper.TryManagerOperation(false, false)) continue;
            }

            // Reloads the profile for the chosen group. The loop exits only when exactly one group
            // comes back and it is now within its licence; anything else repeats the loop,
            // reloading through LoadUserProfile.
            profileDescription = ClientSessionHelper.GetUserProfile(groupDescription.Id, false, false, true);

            if (profileDescription?.Groups != null)
            {
                if (profileDescription.Groups.Length == 1)
                {
                    groupDescription = profileDescription.Groups[0];

                    if (groupDescription.LicensingStatus.CurrentReplicas <= groupDescription.LicensingStatus.MaxReplicas) break;
                }
            }
        }

        // Stays false unless sync reaches a state outside the four listed below and the user
        // accepts optimization.
        var optimize = false;
        try
        {
            BeginSync();
            var request = new ServiceResponse();
            FillRequest(request);
            // Every value is sent as a string, so booleans arrive as "True" or "False";
            // HasLocalChanges defaults to false.
            var args = new Dictionary<string, string>
                {
                    { "DataGroupLocalDescriptionPath", userName },
                    { "ClientInfo", groupDescription.Id.ToString() },
                    { "OfflineCreateAvailable",HasLocalChanges().ToString()},
                    { "Mode",replicaDescription.Mode.ToString()},
                    { "LocalDataOnly",replicaDescription.LocalDataOnly.ToString()},
                    { "Optimize",replicaDescription.Optimize.ToString()},
                    { "OptimizeRunAfter",replicaDescription.OptimizeRunAfter.ToString()},
                    { "OptimizeOperations",replicaDescription.OptimizeOperations.ToString()},
                    { "OptimizeDeletionPeriod",replicaDescription.OptimizeDeletionPeriod.ToString()},
                    { "OptimizePeriodType",replicaDescription.OptimizePeriodType.ToString()},
                    { "OptimizeKeepUnpaidOperations",replicaDescription.OptimizeKeepUnpaidOperations.ToString()},
                    { "OptimizeKeepOperationsBeforeManagerEndOfDayReport",replicaDescription.OptimizeKeepOperationsBeforeManagerEndOfDayReport.ToString()},
                    { "OptimizeKeepOperationsWithCashReceipts",replicaDescription.OptimizeKeepOperationsWithCashReceipts.ToString()},
                };
            request.Execute(new Func<byte[], byte[], byte[], byte[]>(request.CreateClient().AddReplica), args, true);
            // A missing result or a WasError key (its value is ignored) ends Create with false.
            // The finally block still releases the lock, but OnSyncCompleted is skipped.
            if (request.GetResult() == null)
            {
                ShowError();
                return false;
            }

            var result = request.GetHeaders();
            if (result.TryGetValue("WasError", out string wasError))
            {
                ShowError();
                return false;
            }

            if (!returnFalseIfFiscalMemoryNotSynchronized) ReportSyncStart(userName);

            var adapter = ClientSessionHelper.GetClientAdapter(null);
            // The BatchSize and BatchLimit keys must be present in the reply; values that do not
            // parse fall back to 1 and 100 (for example "abc" gives a batch size of 1).
            if (!Int32.TryParse(result["BatchSize"], out var batchSize))
            {
                batchSize = 1;
            }
            if (!Int32.TryParse(result["BatchLimit"], out var batchLimit))
            {
                batchLimit = 100;
            }
            var epsdMintySync = false;
            // This key is optional; if it is absent or cannot be parsed, the flag stays false.
            if (result.ContainsKey("eps_dMintySync"))
            {
                Boolean.TryParse(result["eps_dMintySync"], out epsdMintySync);
            }

            // If the ReplicaId cannot be parsed, replicaId keeps the default Guid.
            Guid.TryParse(result["ReplicaId"], out Guid replicaId);

            // Preparation must come before the adapter is configured, and both before sync starts.
            PrepareSync();
            ConfigureAdapter(adapter, batchSize, batchLimit, epsdMintySync, replicaId);
            SyncManager.StartSync();
            var state = SyncManager.WaitForState();
            // None, Paused, Error and Cancelled end without a prompt. Any other state asks
            // ConfirmOptimize, and acceptance pauses sync.
            switch (state)
            {
                case SyncState.None:
                case SyncState.Paused:
                case SyncState.Error:
                case SyncState.Cancelled:
                    break;
                default:
                    optimize = ConfirmOptimize();
                    if (optimize) SyncManager.PauseSync();
                    break;
            }
        }
        finally
        {
            // Runs on every exit from the try block, including the early false returns and
            // exceptions.
            ReleaseLock();
        }
        OnSyncCompleted(optimize);
        return true;
    }

    /// <summary>
    /// The client adapter must implement ISyncProvisioner; otherwise the cast throws
    /// InvalidCastException.
    /// </summary>
    public void ConvertToBigIds(Action<double> setProgress, DataProvider provider)
    {
        ((ISyncProvisioner)ClientSessionHelper.GetClientAdapter(null)).ConvertToBigIds(setProgress, provider);
    }

    /// <summary>
    /// The default passes no group id. Create calls this at the top of each loop pass.
    /// </summary>
    protected virtual UserProfileDescription LoadUserProfile()
    {
        return ClientSessionHelper.GetUserProfile(null, false, false, true);
    }
}
