/*
 * Looks up partner details on a remote service when a partner's TaxNumber or Bulstat is edited.
 * The request runs in the background and is keyed by the sync replica id. A failure sets the
 * suggestion icon's error state and logs the error. On success, the decoded response headers are
 * mapped onto a new Partner that is passed to the callback.
 */
using System;
using System.Collections.Generic;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Suggestion;
using Warehouse.Data;
using Warehouse.Sync.Common;

[Mono.Addins.Extension("/Warehouse/Business/Suggestion/FindEntityByProperty")]
internal sealed class PartnerSuggestionProvider : SuggestionPropertyProvider
{
    public override bool CheckAvailableForProperty(string property, SuggestionEntityType entityType)
    {
        // Only partner entities qualify, and only for these two property names; any other pair
        // returns false.
        if (entityType != SuggestionEntityType.Partner) return false;

        return property == "TaxNumber" || property == "Bulstat";
    }

    public override void GetSuggestedEntityByProperty(string property, System.Action<object> callback)
    {
        // Without a replica id no request is sent: the icon state is reset and the callback is
        // never called.
        if (!SyncManager.GetReplicaId2().HasValue)
        {
            OperationSuggestionProvider.GetIconProvider().Reset();
            return;
        }

        Warehouse.Data.DataHelper.FireAndForget(() =>
        {
            var args = new Dictionary<string, string> {
            { "ReplicaId", SyncManager.GetReplicaId2()?.ToString() ?? string.Empty },
            { "PropertyName",property },
            };
            var client = new RestClient();
            client.SetBaseAddress(new Uri(ClientConfiguration.GetEndpointBase()));
            var dataRequest = new ServiceResponse();
            // The request is posted through the REST client, and its reply is kept as bytes inside
            // the ServiceResponse.
            dataRequest.Execute((body, key, signature, cancellation) => client.PostBytesAltAsync(body, key, signature, cancellation.Token), args, true);
            var message = dataRequest.ExtractErrorMessage();
            // A transport failure and an error message decoded from the reply text are treated
            // alike.
            if (dataRequest.HasFailed() || message != null)
            {
                OperationSuggestionProvider.GetIconProvider().SetError();
                // Uses the call's own exception if there is one; otherwise the decoded message; if
                // that is blank, the timeout text when the call timed out, else an empty message.
                var exception = dataRequest.GetLastError() ?? new System.Exception(string.IsNullOrWhiteSpace(message) ? (dataRequest.IsTimedOut() ? string.Format("Saving for entity '{0}' was canceled.", dataRequest.GetTimeout()) : string.Empty) : message);
                Warehouse.Business.ErrorHandling.LogException(exception, null, ErrorSeverity.Error);
                return;
            }

            BusinessDomain.FeedbackProvider.TrackEvent(StringResources.GetString(-1678076878), StringResources.GetString(-1678091594), null);

            var result = dataRequest.GetHeaders();
            // The name lookup seeds the flag and each later key found sets it; keys that are
            // missing leave their variable null.
            bool atLeastOnePropertyGot = result.TryGetValue("ClientName", out var name);
            if (result.TryGetValue("ClientBulstat", out var bulstat)) atLeastOnePropertyGot = true;
            if (result.TryGetValue("ClientVatNum", out var taxNumber)) atLeastOnePropertyGot = true;
            if (result.TryGetValue("ClientManager", out var liablePerson)) atLeastOnePropertyGot = true;
            if (result.TryGetValue("CompanySettlementAdress", out var city)) atLeastOnePropertyGot = true;
            if (result.TryGetValue("CompanyAdress", out var address)) atLeastOnePropertyGot = true;
            if (result.TryGetValue("ClientE_mail", out var email)) atLeastOnePropertyGot = true;

            // The callback runs on the background task, and only if at least one key was present.
            // For example, a reply holding only ClientVatNum yields a Partner with just TaxNumber
            // set.
            if (atLeastOnePropertyGot) callback(new Partner { Name = name, Bulstat = bulstat, TaxNumber = taxNumber, LiablePerson = liablePerson, City = city, Address = address, Email = email });
        });
    }
}
