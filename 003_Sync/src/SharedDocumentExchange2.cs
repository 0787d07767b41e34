/*
 * Helpers for shared document exchange that keep two lazily created static objects, a client
 * managing adapter and an RsGeConnector, until Reset clears both. SyncWithRetries calls the
 * managing service with the replica id and the last sync tick, and returns null on success or an
 * error text otherwise. GetRsGeConnector reads connector settings from local config, or fetches
 * them through SyncWithRetries as JSON. TryRunWithRsGe runs work against that connector on a
 * background job while the caller polls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Sync.Common;
using Warehouse.Sync.Common.Exchange;
using Warehouse.Sync.Common.RsGe;

internal static partial class SharedDocumentExchange2
{
    private static IClientManagingAdapter? clientManagingAdapter;

    private static RsGeConnector? rsGeConnector;

    public static IClientManagingAdapter GetClientManagingAdapter() =>
        clientManagingAdapter ??= ClientSessionHelper.GetClientAdapter(null);

    /// <summary>
    /// Without a replica id, SyncWithRetries returns null without calling the service.
    /// </summary>
    public static bool HasReplicaId() => GetClientManagingAdapter().GetReplicaId(false) != null;

    public static bool IsInboundOperation(OperationType operationType)
    {
        return operationType == OperationType.Sale || operationType == OperationType.SaleReturn;
    }

    public static bool IsReceiptProtocolOrInvoice(Type type)
    {
        return typeof(Receipt).IsAssignableFrom(type)
            || typeof(Protocol).IsAssignableFrom(type)
            || typeof(InvoiceBase).IsAssignableFrom(type);
    }

    /// <summary>
    /// Polls every 70 ms, calling the waiting callback each pass, until the job finishes or fails
    /// or the timeout in seconds passes; with a 10 s timeout and a 3 s job, about 43 callbacks run
    /// and true is returned. The job is not cancelled when the timeout passes first.
    /// </summary>
    public static bool TryRunWithRsGe(Action<RsGeConnector> action, EventHandler onRsGeSyncWaitingCallback)
    {
        bool onExit = false;
        bool invokeOnExit = false;

        ClientSessionHelper.StartJob(() =>
        {
            try
            {
                var connector = GetRsGeConnector();
                if (connector == null)
                {
                    onExit = true;
                    return;
                }

                action(connector);
                invokeOnExit = true;
            }
            catch (Exception ex)
            {
                ex.LogException();
                onExit = true;
            }
        });

        DateTime dt = DateTime.Now.AddSeconds(SyncConfiguration.GetInstance().ICManagingDefaultTimeout);
        while (dt > DateTime.Now && (!invokeOnExit && !onExit))
        {
            onRsGeSyncWaitingCallback?.Invoke(null, EventArgs.Empty);
            System.Threading.Thread.Sleep(70);
        }
        // True only when the action ran to completion with no exception.
        return invokeOnExit && !onExit == true;
    }

    private static RsGeConnector? GetRsGeConnector()
    {
        if (rsGeConnector == null)
        {
            var connectorDescription = RsGeConnectorDescription.GetFromLocalConfig();
            if (connectorDescription == null)
            {
                var response = new ServiceResponse();
                ManageServiceClient client = response.CreateClient();

                // A non-null result is error text, so null is returned and nothing is cached; the
                // next call fetches again.
                if (SyncWithRetries(response, client.GetRsGeConnectorSettings, new Dictionary<string, string>()) != null)
                {
                    return null;
                }

                connectorDescription = Newtonsoft.Json.JsonConvert.DeserializeObject<RsGeConnectorDescription>(response.GetText());
            }
            // Cached until Reset, so later changes to the settings are not picked up before then.
            rsGeConnector = new RsGeConnector(connectorDescription!.ServiceUser, connectorDescription.ServicePassword, connectorDescription.SellerId, connectorDescription.UserId);
        }
        return rsGeConnector;
    }

    /// <summary>
    /// The parameters dictionary is written to, so the caller's dictionary gets LastSyncTimeTick
    /// and SenderId.
    /// </summary>
    public static string? SyncWithRetries(
        ServiceResponse response,
        Func<byte[], byte[], byte[], byte[]> call,
        Dictionary<string, string>? parameters)
    {
        Guid? id = GetClientManagingAdapter().GetReplicaId(false);
        if (!id.HasValue)
        {
            return null;
        }

        if (parameters == null)
        {
            parameters = new Dictionary<string, string>();
        }

        string? textResponse;
        int attempts = 5;
        do
        {
            long lastSyncTickCount = GetClientManagingAdapter().GetLastSyncTickCount();
            // A negative tick count is sent as 0.
            if (lastSyncTickCount < 0)
            {
                lastSyncTickCount = 0L;
            }

            parameters["LastSyncTimeTick"] = lastSyncTickCount.ToString(CultureInfo.InvariantCulture);
            parameters["SenderId"] = id.ToString()!;
            response.Execute(call, parameters, true);
            if (response.GetResult() == null)
            {
                return "ManagingServiceError";
            }

            if (response.HasFailed())
            {
                if (response.GetLastError() == null)
                {
                    return "ManagingServiceError";
                }

                return response.GetLastError()!.Message;
            }

            textResponse = response.ExtractErrorMessage();
            if (string.IsNullOrWhiteSpace(textResponse))
            {
                return null;
            }

            // Only "KeyExpires" leads to another attempt, with a fresh tick count; any other text
            // is returned at once.
            if (textResponse != "KeyExpires")
            {
                return textResponse;
            }
        }
        while (--attempts > 0);

        // Reached after five "KeyExpires" replies, since --attempts goes 4, 3, 2, 1, 0.
        return textResponse;
    }

    public static void Reset()
    {
        clientManagingAdapter = null;
        rsGeConnector = null;
    }
}
