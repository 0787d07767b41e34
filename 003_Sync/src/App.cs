using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using static Warehouse.Business.BusinessDomain;
using Warehouse.Data;

/// <summary>
/// Synchronizes the local licenses with the license service.
/// </summary>
internal sealed class LicenseSynchronizer : IDisposable
{
    /// <summary>
    /// The TTL in seconds
    /// </summary>
    private readonly int ttl;

    /// <summary>
    /// The client
    /// </summary>
    private readonly System.Net.Http.HttpClient client;

    /// <summary>
    /// The URL
    /// </summary>
    private readonly Uri serviceUri = new Uri(StringResources.GetString(-1678110132));

    /// <summary>
    /// Initializes a new instance of the <see cref="LicenseSynchronizer" /> class.
    /// </summary>
    /// <param name="ttl">The ttl.</param>
    public LicenseSynchronizer(int ttl)
    {
        this.ttl = ttl;
        this.client = new System.Net.Http.HttpClient();
    }

    /// <summary>
    /// Sends the request asynchronous.
    /// </summary>
    /// <param name="path">The relative path.</param>
    /// <param name="parameters">The parameters.</param>
    /// <returns>System.Net.Http.HttpResponseMessage.</returns>
    private async System.Threading.Tasks.Task<System.Net.Http.HttpResponseMessage> PostAsync(string path, byte[][] parameters)
    {
        byte[] content = parameters.EncodeRestParameters();
        System.Net.Http.HttpRequestMessage request = new System.Net.Http.HttpRequestMessage
        {
            Method = System.Net.Http.HttpMethod.Post,
            RequestUri = new System.Uri(this.serviceUri, path),
            Content = new System.Net.Http.ByteArrayContent(content)
        };
        request.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(StringResources.GetString(-1678067486));
        return await this.client.SendAsync(request).ConfigureAwait(true);
    }

    /// <summary>
    /// Pulls the licenses and checks for an available update.
    /// </summary>
    /// <param name="databaseId">The database id.</param>
    /// <param name="interruptWorkAction">The interrupt work action.</param>
    /// <param name="update">The update.</param>
    /// <returns><c>true</c> if the local licenses were changed.</returns>
    public bool TryCheckForUpdate(int databaseId, Action interruptWorkAction, out Update update)
    {
        Dictionary<string, string> dictionary = new Dictionary<string, string>
        {
            { StringResources.GetString(-1678110166), DataHelper.ProductFullName },
            { StringResources.GetString(-1678110184), ((int)PlatformHelper.Platform).ToString(CultureInfo.InvariantCulture) },
            { StringResources.GetString(-1678110199), databaseId.ToString(CultureInfo.InvariantCulture) }
        };
        LicenseManager token = new LicenseManager();
        Dictionary<string, string> dictionary2 = this.ExchangeAsync(token, dictionary, interruptWorkAction).Result;
        bool result = false;
        if (dictionary2 != null)
        {
            string updateJson;
            update = (!dictionary2.TryGetValue(StringResources.GetString(-1678109981), out updateJson) ? null : JsonConvert.DeserializeObject<Update>(updateJson));
            result = LicenseSynchronizer.RemoveUnregisteredLicenses(token, dictionary2);
            result |= LicenseSynchronizer.ApplyUnregisteredData(dictionary2);
        }
        else
        {
            update = null;
        }
        return result;
    }

    /// <summary>
    /// Pulls the licenses using the specified interrupt work action.
    /// </summary>
    /// <param name="interruptWorkAction">The interrupt work action.</param>
    /// <returns>bool.</returns>
    public bool TrySynchronize(Action interruptWorkAction)
    {
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        LicenseManager token = new LicenseManager();
        Dictionary<string, string> dictionary = this.ExchangeAsync(token, parameters, interruptWorkAction).Result;
        if (dictionary == null)
        {
            return false;
        }
        return LicenseSynchronizer.RemoveUnregisteredLicenses(token, dictionary) | LicenseSynchronizer.ApplyUnregisteredData(dictionary);
    }

    /// <summary>
    /// Pulls the internal.
    /// </summary>
    /// <param name="checker">The license checker.</param>
    /// <param name="parameters">The request parameters.</param>
    /// <param name="interruptWorkAction">The interrupt work action.</param>
    /// <returns>Task&lt;Dictionary&lt;string, string&gt;&gt;.</returns>
    private async System.Threading.Tasks.Task<System.Collections.Generic.Dictionary<string, string>> ExchangeAsync(LicenseManager checker, System.Collections.Generic.Dictionary<string, string> parameters, System.Action interruptWorkAction)
    {
        using (System.Security.Cryptography.DES des = System.Security.Cryptography.DES.Create())
        {
            byte[] encryptedIv;
            byte[] encryptedKey;
            des.GenerateIV();
            des.GenerateKey();
            using (System.Security.Cryptography.RSACryptoServiceProvider rsa = new System.Security.Cryptography.RSACryptoServiceProvider())
            {
                rsa.FromXmlString(StringResources.GetString(-1678109866));
                encryptedIv = rsa.Encrypt(des.IV, false);
                encryptedKey = rsa.Encrypt(des.Key, false);
            }
            parameters[StringResources.GetString(-1678110104)] = JsonConvert.SerializeObject(checker.GetLicenses().Select(license => license.Serialized).ToArray());
            string json = Newtonsoft.Json.JsonConvert.SerializeObject(parameters);
            byte[] payload = Warehouse.Business.Encryption.EncryptArray(System.Text.Encoding.UTF8.GetBytes(json), des.CreateEncryptor());
            System.Threading.Tasks.Task<System.Net.Http.HttpResponseMessage> request = this.PostAsync(StringResources.GetString(-1678110119), new byte[][]
            {
                encryptedIv,
                encryptedKey,
                payload
            });
            System.DateTime dateTime = System.DateTime.Now.AddSeconds(this.ttl);
            while (dateTime > System.DateTime.Now && !request.IsCompleted && !request.IsFaulted)
            {
                interruptWorkAction?.Invoke();
            }
            if (!request.IsCompleted || request.IsFaulted)
            {
                return null;
            }
            byte[] response = await request.Result.Content.ReadAsByteArrayAsync();
            string responseJson = System.Text.Encoding.UTF8.GetString(Warehouse.Business.Encryption.DecryptArray(response, des.CreateDecryptor(), false));
            return JsonConvert.DeserializeObject<System.Collections.Generic.Dictionary<string, string>>(responseJson);
        }
    }

    /// <summary>
    /// Removes the offline license.
    /// </summary>
    /// <param name="checker">The license checker.</param>
    /// <param name="response">The service response.</param>
    /// <returns>bool.</returns>
    private static bool RemoveUnregisteredLicenses(LicenseManager checker, Dictionary<string, string> response)
    {
        string hardwareJson;
        if (!response.TryGetValue(StringResources.GetString(-1678109994), out hardwareJson))
        {
            return false;
        }
        List<string> list = JsonConvert.DeserializeObject<List<string>>(hardwareJson);
        if (list == null || list.Count <= 0)
        {
            return false;
        }
        foreach (string hardware in list)
        {
            if (!string.IsNullOrWhiteSpace(hardware))
            {
                int num = hardware.IndexOf(':');
                if (num >= 0 && num < hardware.Length - 1)
                {
                    string code = hardware.Substring(0, num);
                    string challengeCode = hardware.Substring(num + 1);
                    foreach (Warehouse.Business.Licensing.License license in checker.GetLicenses().Where(l => l.Code == code && l.ChallengeCode == challengeCode))
                    {
                        try
                        {
                            FileAttributes attributes = File.GetAttributes(license.FileName);
                            if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                            {
                                File.SetAttributes(license.FileName, attributes & ~FileAttributes.ReadOnly);
                            }
                            File.Delete(license.FileName);
                            FeedbackProvider.TrackEvent(StringResources.GetString(-1678059534), StringResources.GetString(-1678110004) + license.Code, null);
                        }
                        catch (Exception ex)
                        {
                            FeedbackProvider.TrackEvent(StringResources.GetString(-1678059534), string.Format(StringResources.GetString(-1678110058), license.Code, ex), null);
                        }
                    }
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Applies the license data.
    /// </summary>
    /// <param name="response">The service response.</param>
    /// <returns>bool.</returns>
    private static bool ApplyUnregisteredData(System.Collections.Generic.Dictionary<string, string> response)
    {
        string dataJson;
        if (!response.TryGetValue(StringResources.GetString(-1678110384), out dataJson))
        {
            return false;
        }
        var list = Newtonsoft.Json.JsonConvert.DeserializeObject<System.Collections.Generic.List<byte[]>>(dataJson);
        if (list == null || list.Count == 0)
        {
            return false;
        }
        foreach (byte[] data in list)
        {
            try
            {
                System.IO.File.WriteAllBytes(LicenseManager.FindFreeLicensePath(), data);
                FeedbackProvider.TrackEvent(StringResources.GetString(-1678059534), StringResources.GetString(-1678110386), null);
            }
            catch (System.Exception ex)
            {
                Warehouse.Business.BusinessDomain.FeedbackProvider.TrackEvent(StringResources.GetString(-1678059534), string.Format(StringResources.GetString(-1678110423), ex), null);
            }
        }
        return true;
    }

    /// <summary>
    /// Releases unmanaged and - optionally - managed resources.
    /// </summary>
    public void Dispose()
    {
        this.client?.Dispose();
    }
}

/// <summary>
/// Message contract for ManageService.AddReplicaRequestBody.
/// </summary>
[System.CodeDom.Compiler.GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
[System.Diagnostics.DebuggerStepThrough]
[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.ServiceModel.MessageContract(IsWrapped = false)]
internal sealed class AddReplicaMessage
{
    /// <summary>
    /// The add replica request body.
    /// </summary>
    [System.ServiceModel.MessageBodyMember(Name = "AddReplica", Namespace = "http://service.example/", Order = 0)]
    public ManageService.AddReplicaRequestBody Body;

    /// <summary>
    /// Initializes a new instance of the <see cref="AddReplicaMessage" /> class.
    /// </summary>
    public AddReplicaMessage()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="AddReplicaMessage" /> class.
    /// </summary>
    /// <param name="body">The body.</param>
    public AddReplicaMessage(ManageService.AddReplicaRequestBody body)
    {
        this.Body = body;
    }
}

/// <summary>
/// Message contract for ManageService.GetServiceStatusRequestBody.
/// </summary>
[System.CodeDom.Compiler.GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
[System.Diagnostics.DebuggerStepThrough]
[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.ServiceModel.MessageContract(IsWrapped = false)]
internal sealed class GetServiceStatusMessage
{
    /// <summary>
    /// The get service status request body.
    /// </summary>
    [System.ServiceModel.MessageBodyMember(Name = "GetServiceStatus", Namespace = "http://service.example/", Order = 0)]
    public ManageService.GetServiceStatusRequestBody Body;

    /// <summary>
    /// Initializes a new instance of the <see cref="GetServiceStatusMessage" /> class.
    /// </summary>
    public GetServiceStatusMessage()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="GetServiceStatusMessage" /> class.
    /// </summary>
    /// <param name="body">The body.</param>
    public GetServiceStatusMessage(ManageService.GetServiceStatusRequestBody body)
    {
        this.Body = body;
    }
}

/// <summary>
/// Suggests company records by a property value.
/// </summary>
[Mono.Addins.Extension("/Warehouse/Business/Suggestion/FindEntityByProperty")]
internal sealed class CompanyByPropertyProvider : Warehouse.Business.Suggestion.SuggestionPropertyProvider
{
    public CompanyByPropertyProvider()
    {
    }

    public override bool CheckAvailableForProperty(string propertyName, Warehouse.Business.Suggestion.SuggestionEntityType entityType)
    {
        if (entityType != Warehouse.Business.Suggestion.SuggestionEntityType.Client)
        {
            return false;
        }
        return propertyName == StringResources.GetString(-1678091945) || propertyName == StringResources.GetString(-1678091963);
    }

    public override void GetSuggestedEntityByProperty(string propertyName, System.Action<object> callback)
    {
        if (!SyncManager.GetReplicaId2().HasValue)
        {
            return;
        }

        Warehouse.Data.DataHelper.FireAndForget(() =>
        {
            Guid? replicaId = SyncManager.GetReplicaId2();
            System.Collections.Generic.Dictionary<string, string> argParams = new System.Collections.Generic.Dictionary<string, string>
            {
                { StringResources.GetString(-1678061497), replicaId?.ToString() ?? string.Empty },
                { StringResources.GetString(-1678091543), propertyName }
            };
            RestClient restClient = new RestClient();
            restClient.SetBaseAddress(new System.Uri(Warehouse.Sync.Common.ClientConfiguration.GetEndpointBase()));
            Func<byte[], byte[], byte[], System.Threading.CancellationTokenSource, System.Threading.Tasks.Task<byte[]>> getAsync =
                (pub, key, restParams, cancellationTokenSource) => restClient.PostBytesAltAsync(pub, key, restParams, cancellationTokenSource.Token);
            ServiceResponse response = new ServiceResponse();
            response.Execute(getAsync, argParams, true);
            string errorMessage = response.ExtractErrorMessage();
            if (response.HasFailed() || errorMessage != null)
            {
                Warehouse.Business.ErrorHandling.LogException(response.GetLastError() ?? new Exception(!string.IsNullOrWhiteSpace(errorMessage) ? errorMessage : response.IsTimedOut() ? string.Format(StringResources.GetString(-1678091555), response.GetTimeout()) : string.Empty), null, Warehouse.Data.ErrorSeverity.Critical);
                return;
            }
            Warehouse.Business.BusinessDomain.FeedbackProvider.TrackEvent(StringResources.GetString(-1678076878), StringResources.GetString(-1678091594), null);
            System.Collections.Generic.Dictionary<string, string> result = response.GetHeaders();
            bool anyFound = result.TryGetValue(StringResources.GetString(-1678060549), out string name);
            if (result.TryGetValue(StringResources.GetString(-1678091625), out string bulstat))
            {
                anyFound = true;
            }
            if (result.TryGetValue(StringResources.GetString(-1678091623), out string taxNumber))
            {
                anyFound = true;
            }
            if (result.TryGetValue(StringResources.GetString(-1678091645), out string liablePerson))
            {
                anyFound = true;
            }
            if (result.TryGetValue(StringResources.GetString(-1678091908), out string city))
            {
                anyFound = true;
            }
            if (result.TryGetValue(StringResources.GetString(-1678091935), out string address))
            {
                anyFound = true;
            }
            if (result.TryGetValue(StringResources.GetString(-1678065827), out string email))
            {
                anyFound = true;
            }
            if (anyFound)
            {
                callback(new Warehouse.Business.Entities.CompanyRecord
                {
                    Name = name,
                    Bulstat = bulstat,
                    TaxNumber = taxNumber,
                    LiablePerson = liablePerson,
                    City = city,
                    Address = address,
                    Email = email
                });
            }
        });
    }
}

/// <summary>
/// Message contract for ManageService.ResetRegistrationPasswordRequestBody.
/// </summary>
[System.CodeDom.Compiler.GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
[System.Diagnostics.DebuggerStepThrough]
[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.ServiceModel.MessageContract(IsWrapped = false)]
internal sealed class ResetRegistrationPasswordMessage
{
    /// <summary>
    /// The reset registration password request body.
    /// </summary>
    [System.ServiceModel.MessageBodyMember(Name = "ResetRegistrationPassword", Namespace = "http://service.example/", Order = 0)]
    public ManageService.ResetRegistrationPasswordRequestBody Body;

    /// <summary>
    /// Initializes a new instance of the <see cref="ResetRegistrationPasswordMessage" /> class.
    /// </summary>
    public ResetRegistrationPasswordMessage()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ResetRegistrationPasswordMessage" /> class.
    /// </summary>
    /// <param name="body">The body.</param>
    public ResetRegistrationPasswordMessage(ManageService.ResetRegistrationPasswordRequestBody body)
    {
        this.Body = body;
    }
}
