/*
 * Suggests a partner for a description that looks mostly numeric, such as a company or tax
 * identifier, by asking a remote service and, where possible, pointing to a matching local partner
 * instead. GetSuggestions runs first: when a replica id exists, it puts a hidden local-partner
 * suggestion ahead of the base results. RunOperationImport then posts the description, replica id
 * and operation type, fills the current suggestion from the response headers, and keeps the remote
 * catalog and entity ids in fields. CreateImportSettings later reads those fields when a
 * suggestion is auto-imported, so the methods share state through this instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Mono.Addins;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Sync.Common;

[Extension("/Warehouse/Business/Suggestion/FindMissingEntity")]
internal sealed class FindMissingPartnerSuggestion : OperationSuggestionProvider {
	/// <summary>
	/// Remote catalog and entity ids from the latest response headers. Both must be non-null for
	/// CreateImportSettings to return settings.
	/// </summary>
	private string remoteCatalogId;
	private string remoteEntityId;
	/// <summary>
	/// Hidden entry created by GetSuggestions. RunOperationImport fills and shows it only when a
	/// local partner matches, so GetSuggestions must run before it.
	/// </summary>
	private Warehouse.Business.Suggestion.SuggestionEntity localPartnerSuggestion;
	
    public FindMissingPartnerSuggestion() {
    }

    public override bool CheckAvailableFor(string description,
									   Warehouse.Business.Operations.OperationDetail operationDetail,
									   Warehouse.Business.Suggestion.SuggestionEntityType entityType) {
		if(entityType != Warehouse.Business.Suggestion.SuggestionEntityType.Partner) {
			return false;
		}
		if(string.IsNullOrWhiteSpace(description)) {
			return false;
		}
		// More than half of the characters must be digits. For example, "204567890" gives 9*2 > 9,
		// which is true, while "AB12" gives 2*2 = 4, which is not greater than 4, so it is false.
		return description.Count(char.IsDigit) * 2 > description.Length;
    }

    public override Warehouse.Business.Suggestion.SuggestionEntity[] GetSuggestions(string description,
																				Warehouse.Business.Operations.Operation operation,
																				Warehouse.Business.Operations.OperationDetail operationDetail,
																				OperationType operationType,
																				PriceGroup priceGroup) {
        Warehouse.Business.Suggestion.SuggestionEntity[] suggestions = base.GetSuggestions(description, operation, operationDetail, operationType, priceGroup);
        // Without a replica id, the base results are returned untouched and no local-partner entry
        // is added.
        if(!SyncManager.GetReplicaId2().HasValue) {
            return suggestions;
        }
        // Starts invisible. BeforeSuggested records a usage event and lets the suggestion through,
        // and auto-import goes through CreateImportSettings.
        localPartnerSuggestion = new Warehouse.Business.Suggestion.SuggestionEntity {
            Icon = Warehouse.Business.Suggestion.SuggestionEntityIcon.Custom,
            GetCustomIconObject = GetIconProvider().GetIcon,
            BeforeSuggested = entity => {
                Warehouse.Business.BusinessDomain.FeedbackProvider.TrackEvent(StringResources.GetString(-1678076878), StringResources.GetString(-1678088619), null);
                return true;
            },
            OnAutoImport = CreateImportSettings,
            Visible = false
        };
        // The local-partner entry goes first, ahead of every base suggestion.
        List<Warehouse.Business.Suggestion.SuggestionEntity> suggestionsList =
			new List<Warehouse.Business.Suggestion.SuggestionEntity> { localPartnerSuggestion };
        suggestionsList.AddRange(suggestions);
        return suggestionsList.ToArray();
	}

    protected override void RunOperationImport(string description,
										   Warehouse.Business.Operations.Operation operation,
										   Warehouse.Business.Operations.OperationDetail operationDetail,
										   OperationType operationType,
										   PriceGroup priceGroup) {
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        Guid? replicaId = SyncManager.GetReplicaId2();
        // With no replica id, an empty string is sent. The operation type is sent as its integer
        // value, formatted in invariant culture.
        parameters.Add(StringResources.GetString(-1678061497), replicaId?.ToString() ?? string.Empty);
        parameters.Add(StringResources.GetString(-1678049366), ((int) operationType).ToString(CultureInfo.InvariantCulture));
        parameters.Add(StringResources.GetString(-1678091543), description);

        RestClient client = new RestClient();
        client.SetBaseAddress(new Uri(ClientConfiguration.GetEndpointBase()));

        ServiceResponse response = new ServiceResponse();
        // The response object runs the POST through the client, then supplies the error, error
        // message and headers checked below.
        response.Execute((content, metadata, signature, cancellation) => client.PostBytesAltAsync(content, metadata, signature, cancellation.Token), parameters, true);
        string errorMessage = response.ExtractErrorMessage();

        // A failed call or an error message in the reply hides the current suggestion. The
        // recorded error is logged, or, if none was recorded, a new exception built from the
        // message.
        if(response.HasFailed() || errorMessage != null) {
            currentSuggestion.Visible = false;
			Warehouse.Business.ErrorHandling.LogException(
				response.GetLastError() ?? new Exception(errorMessage), 
				null,
				ErrorSeverity.ERROR);
            return;
        }
        Warehouse.Business.BusinessDomain.FeedbackProvider.TrackEvent(StringResources.GetString(-1678076878), StringResources.GetString(-1678091594), null);

        Dictionary<string, string> headers = response.GetHeaders();
        string name, bulstat, taxNumber, liablePerson, city, address, email;
        // found becomes true if any one of the seven partner fields is present. Missing fields are
        // left null, and later checks treat null and blank alike.
        bool found = headers.TryGetValue(StringResources.GetString(-1678060549), out name);
        if(headers.TryGetValue(StringResources.GetString(-1678091625), out bulstat)) {
            found = true;
        }
        if(headers.TryGetValue(StringResources.GetString(-1678091623), out taxNumber)) {
            found = true;
        }
        if(headers.TryGetValue(StringResources.GetString(-1678091645), out liablePerson)) {
            found = true;
        }
        if(headers.TryGetValue(StringResources.GetString(-1678091908), out city)) {
            found = true;
        }
        if(headers.TryGetValue(StringResources.GetString(-1678091935), out address)) {
            found = true;
        }
        if(headers.TryGetValue(StringResources.GetString(-1678065827), out email)) {
            found = true;
        }

        // The current suggestion shows the remote data and, when chosen, passes on a new Partner
        // built from the same header values.
        if(found) {
            FillPartnerSuggestion(Warehouse.Business.Translator.GetString(StringResources.GetString(-1678088383), null),
                name,
                bulstat,
                taxNumber,
                liablePerson,
                city,
                address,
                email, currentSuggestion);
            currentSuggestion.OnSuggestedArgs = new Warehouse.Business.Suggestion.EntitySuggestedEventArgs(new Warehouse.Business.Entities.Partner {
                Name = name,
                Bulstat = bulstat,
                TaxNumber = taxNumber,
                LiablePerson = liablePerson,
                City = city,
                Address = address,
                Email = email
            });
        } else {
            currentSuggestion.Visible = false;
		}

        // Short-circuit: remoteCatalogId is overwritten on every call (null when absent), but
        // remoteEntityId only when the catalog id was found. Without both ids, the local lookup is
        // skipped.
        if(!(headers.TryGetValue(StringResources.GetString(-1678088418), out remoteCatalogId) &&
			 headers.TryGetValue(StringResources.GetString(-1678088206), out remoteEntityId))) {
            return;
		}

        // Searches by bulstat first and by tax number only if that finds nothing. Blank
        // identifiers are never looked up.
        Warehouse.Business.Entities.Partner localPartner = null;
        if(!string.IsNullOrWhiteSpace(bulstat)) {
            localPartner = Warehouse.Business.Entities.Partner.GetByBulstat(bulstat);
        }
        if(localPartner == null && !string.IsNullOrWhiteSpace(taxNumber)) {
            localPartner = Warehouse.Business.Entities.Partner.GetByTaxNumber(taxNumber);
        }
        // A local match replaces the remote suggestion: the local entry shows local data and
        // becomes visible, and the current suggestion is hidden.
        if(localPartner != null) {
            FillPartnerSuggestion(Warehouse.Business.Translator.GetString(StringResources.GetString(-1678088214), null),
                localPartner.Name,
                localPartner.Bulstat,
                localPartner.TaxNumber,
                localPartner.LiablePerson,
                localPartner.City,
                localPartner.Address,
                localPartner.Email, localPartnerSuggestion);
            localPartnerSuggestion.OnSuggestedArgs = new Warehouse.Business.Suggestion.EntitySuggestedEventArgs(localPartner);
            localPartnerSuggestion.Visible = true;
            currentSuggestion.Visible = false;
        }
    }

    /// <summary>
    /// Rebuilds the title and value list from scratch, adding a labelled pair only for each
    /// non-blank field, in fixed order from name to email. The labels for the two identifiers come
    /// from the workflow manager's company id names.
    /// </summary>
    private void FillPartnerSuggestion(string title,
									   string name,
									   string bulstat,
									   string taxNumber,
									   string liablePerson,
									   string city,
									   string address,
									   string email,
									   Warehouse.Business.Suggestion.SuggestionEntity suggestionEntity) {

		suggestionEntity.Title = title;
		suggestionEntity.LongValue = null;
		suggestionEntity.Values.Clear();

		if(!string.IsNullOrWhiteSpace(name)) {
			suggestionEntity.Values.Add(new KeyValuePair<string, string>(
				Warehouse.Business.Translator.GetString(StringResources.GetString(-1678070214), null),
				name));
		}
		if(!string.IsNullOrWhiteSpace(bulstat)) {
			suggestionEntity.Values.Add(new KeyValuePair<string, string>(
				Warehouse.Business.BusinessDomain.WorkflowManager.CompanyIdName,
				bulstat));
		}
		if(!string.IsNullOrWhiteSpace(taxNumber)) {
			suggestionEntity.Values.Add(new KeyValuePair<string, string>(
				Warehouse.Business.BusinessDomain.WorkflowManager.CompanyTaxIdName,
				taxNumber));
		}
		if(!string.IsNullOrWhiteSpace(liablePerson)) {
			suggestionEntity.Values.Add(new KeyValuePair<string, string>(
				Warehouse.Business.Translator.GetString(StringResources.GetString(-1678088288), null),
				liablePerson));
		}
		if(!string.IsNullOrWhiteSpace(city)) {
			suggestionEntity.Values.Add(new KeyValuePair<string, string>(
				Warehouse.Business.Translator.GetString(StringResources.GetString(-1678088292), null),
				city));
		}
		if(!string.IsNullOrWhiteSpace(address)) {
			suggestionEntity.Values.Add(new KeyValuePair<string, string>(
				Warehouse.Business.Translator.GetString(StringResources.GetString(-1678071460), null),
				address));
		}
        if(!string.IsNullOrWhiteSpace(email)) {
            suggestionEntity.Values.Add(new KeyValuePair<string, string>(
                Warehouse.Business.Translator.GetString(StringResources.GetString(-1678088320), null),
                email));
        }
    }

    /// <summary>
    /// Records a usage event and always reports the suggestion as skipped.
    /// </summary>
    protected override bool ShouldSkipSuggestion(Warehouse.Business.Suggestion.SuggestionEntity entity) {
        Warehouse.Business.BusinessDomain.FeedbackProvider.TrackEvent(StringResources.GetString(-1678076878), StringResources.GetString(-1678088585), null);
        return true;
	}

	/// <summary>
	/// Returns null unless both remote ids were captured and the icon provider knows the remote
	/// catalog. Otherwise it imports the remote entity through the waybill importer.
	/// </summary>
	protected override Warehouse.Business.ImportSettings CreateImportSettings() {
        if(remoteEntityId == null || remoteCatalogId == null) {
            return null;
		}
        if(!GetIconProvider().HasCompany(remoteCatalogId)) {
            return null;
		}
        return new Warehouse.Business.ImportSettings {
            Importer = new RsGeWaybillImporter2(),
            ImportEntityId = remoteEntityId
        };
    }
}
