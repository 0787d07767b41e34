/*
 * Offers item suggestions by looking up a barcode on a remote server and turning the reply into a
 * suggested new Item. CheckAvailableFor and RunOperationImport use the same test: 13 or 14
 * characters, all digits. Each tries the typed barcode first and then the operation detail's
 * ItemBarcode. RunOperationImport posts the chosen barcode together with the replica id. It fills
 * the inherited currentSuggestion from the reply headers and the detail's code and price, and
 * attaches the built Item. If the call fails, it hides the suggestion and logs a warning instead.
 */
using Mono.Addins;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Business.Suggestion;
using Warehouse.Data;
using Warehouse.Sync.Common;
using Warehouse.Sync.Common.Exchange;

/// <summary>
/// The Mono.Addins Extension attribute registers the class under this suggestion path, so the
/// add-in system can find it.
/// </summary>
[Extension("/Warehouse/Business/Suggestion/FindMissingEntity")]
internal sealed class FindMissingEntitySuggestion : OperationSuggestionProvider
{
    public FindMissingEntitySuggestion()
    {
    }

    public override bool CheckAvailableFor(string barcode, OperationDetail? operationDetail, SuggestionEntityType suggestionEntityType)
    {
        // Only item suggestions qualify, and for any other type neither barcode is checked.
        if (suggestionEntityType != SuggestionEntityType.Item) return false;

        // For example, "5901234123457" passes: it has 13 characters and all are digits.
        // "590123412345A" fails on the letter, and a 12-digit string fails on length.
        if (!string.IsNullOrWhiteSpace(barcode) && barcode.Length >= 13 && barcode.Length <= 14 && barcode.All(char.IsDigit))
            return true;

        // A null operationDetail yields a null barcode here, which the IsNullOrWhiteSpace test
        // rejects.
        barcode = operationDetail?.ItemBarcode;

        if (!string.IsNullOrWhiteSpace(barcode) && barcode.Length >= 13 && barcode.Length <= 14 && barcode.All(char.IsDigit))
            return true;

        return false;
    }

    protected override void RunOperationImport(string barCode, Operation operation, OperationDetail? operationDetail, OperationType operationType, PriceGroup priceGroup)
    {
        string? error;

        // This is the same test as in CheckAvailableFor, so the barcode sent is the one that made
        // the suggestion available. When the typed value fails, this line relies on
        // operationDetail being non-null.
        if (string.IsNullOrWhiteSpace(barCode) || barCode.Length < 13 || barCode.Length > 14 || !barCode.All(char.IsDigit))
        {
            barCode = operationDetail!.ItemBarcode;
        }

        // When GetReplicaId2() returns null, the database group id is sent as an empty string.
        Dictionary<string, string> request = new Dictionary<string, string>
        {
            { SyncParam.DatabaseGroupId, SyncManager.GetReplicaId2()?.ToString() ?? string.Empty },
            { "BarCode", barCode }
        };

        // A new client is built for each lookup and pointed at the configured endpoint base.
        RestClient client = new RestClient();
        client.SetBaseAddress(new Uri(ClientConfiguration.GetEndpointBase()));

        ServiceResponse response = new ServiceResponse();
        // Execute receives a delegate that posts the header, payload and signature, and passes on
        // the cancellation token from the supplied token source.
        response.Execute((header, payload, signature, tokenSource) => client.PostForBytesAsync(header, payload, signature, tokenSource.Token), request, true);

        error = response.ExtractErrorMessage();

        // Either a failed response or an extracted error message counts as failure.
        if (response.HasFailed() || error != null)
        {
            // The suggestion is hidden rather than left with stale values. The logged exception is
            // the last error if there is one, otherwise the error message wrapped in a new
            // Exception.
            currentSuggestion.Visible = false;

            ErrorHandling.LogException(response.GetLastError() ?? new Exception(error), null, ErrorSeverity.Warning);

            return;
        }
        else
        {
            BusinessDomain.FeedbackProvider.TrackEvent("Item information server", "Item information server success", null);

            // The item fields come back as response headers, not as a body.
            Dictionary<string, string> result = response.GetHeaders();

            currentSuggestion.Title = Translator.GetString("Record found");
            currentSuggestion.LongValue = null;
            // LongValue and the old rows are cleared so that values from an earlier lookup do not
            // mix with this one.
            currentSuggestion.Values.Clear();

            if (result.TryGetValue("Name", out string name))
            {
                currentSuggestion.Values.Add(new KeyValuePair<string, string>(Translator.GetString("Name"), name));
            }

            if (result.TryGetValue("BarCode", out string barcode))
            {
                currentSuggestion.Values.Add(new KeyValuePair<string, string>(Translator.GetString("Barcode"), barcode));
            }

            // ItemCode takes precedence, and ItemCatalog is used only when ItemCode is null.
            string? itemCode = operationDetail?.ItemCode ?? operationDetail?.ItemCatalog;

            if (!string.IsNullOrWhiteSpace(itemCode))
            {
                // This same condition is tested again below to decide where the code is stored on
                // the entity. Both places must stay in step so that the label matches the storage.
                string label = BusinessDomain.AppConfiguration.ShowInItemPartnerSettings && operation?.PartnerId > 0
                    ? Translator.GetString("Partner code")
                    : Translator.GetString("Catalog");

                currentSuggestion.Values.Add(new KeyValuePair<string, string>(label, itemCode));
            }

            if (result.TryGetValue("MUnit", out string mUnit))
            {
                currentSuggestion.Values.Add(new KeyValuePair<string, string>(Translator.GetString("Measure unit"), mUnit));
            }

            // Without a detail, the price is 0, so neither the price row nor the price-group price
            // is set.
            double price = operationDetail?.PriceOut ?? 0;

            // The price row is shown only when GetUsePriceIn() returns false. The price-group
            // assignment below does not check this flag.
            if (operationDetail != null && operationDetail.GetUsePriceIn() == false
                && price > 0)
            {
                currentSuggestion.Values.Add(new KeyValuePair<string, string>(Translator.GetString("Sales price"), Currency.ToString(price, PriceType.Retail)));
            }

            if (result.TryGetValue("Description", out string description))
            {
                currentSuggestion.Values.Add(new KeyValuePair<string, string>(Translator.GetString("Description"), description));
            }

            // A header that is missing leaves its out variable null, so the matching Item property
            // is null.
            var entity = new Item
            {
                Name = name,
                BarCode = barcode,
                MUnit = mUnit,
                Description = description
            };

            if (!string.IsNullOrWhiteSpace(itemCode))
            {
                if (BusinessDomain.AppConfiguration.ShowInItemPartnerSettings && operation?.PartnerId > 0)
                {
                    entity.Properties.Add(new ItemPartnerCodeProperty
                    {
                        TypeId = ItemPartnerCodeProperty.StaticTypeId,
                        PartnerId = operation.PartnerId,
                        StringValue = itemCode
                    });
                }
                else
                {
                    entity.Catalog = itemCode;
                }
            }

            if (price > 0)
            {
                // The price is stored only in the price group passed in.
                entity.SetPriceGroupPrice(priceGroup, price);
            }

            // The built entity travels to the suggestion's consumer through OnSuggestedArgs.
            currentSuggestion.OnSuggestedArgs = new EntitySuggestedEventArgs(entity);
        }
    }

    protected override bool ShouldSkipSuggestion(SuggestionEntity entity)
    {
        // Selecting this suggestion only records a feedback event, and the method always returns
        // true.
        BusinessDomain.FeedbackProvider.TrackEvent("Item information server", "Item Selected", null);

        return true;
    }
}
