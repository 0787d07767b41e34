/*
 * Exchanges license data with a remote server and applies what it returns to the local license
 * files. CheckForUpdate and SyncLicenses build a string dictionary and pass it to
 * CallDownloadDependencies. That method adds the installed licenses, encrypts the JSON with a
 * fresh DES key and IV, and wraps the key and IV with an RSA key loaded from a resource string. It
 * posts the three arrays through RequestServerAsync and decrypts the reply into a dictionary.
 * CheckLicensesToRemove then deletes matching license files and CheckLicensesToReplace writes new
 * ones, reporting each outcome through the feedback provider. The HttpClient belongs to the
 * instance and is released in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Licensing;
using Warehouse.Data;

internal sealed class LicenseUpdateClient : IDisposable
{
    #region Variables

    /// <summary>
    /// Seconds to wait for the server reply; CallDownloadDependencies adds it to the current time
    /// to get its deadline.
    /// </summary>
    private readonly int Timeout;
    private readonly HttpClient HttpClient;
    /// <summary>
    /// Base address; RequestServerAsync resolves each method name against it as a relative URI.
    /// </summary>
    private readonly Uri _requestedUri = new Uri(ResourceStrings.GetString(214198824));

    #endregion Variables

    public LicenseUpdateClient(int timeout)
    {
        Timeout = timeout;
        HttpClient = new HttpClient();
    }

    #region Server Communication

    /// <summary>
    /// Packs the byte arrays into one body with EncodeRestParameters and POSTs it. The response is
    /// returned whatever its status code, and the caller reads its body directly.
    /// </summary>
    private async Task<HttpResponseMessage> RequestServerAsync(string method, byte[][] parameters)
    {
        var data = parameters.EncodeRestParameters();
        var request = new HttpRequestMessage
        {
            Method = HttpMethod.Post,
            RequestUri = new Uri(_requestedUri, method),
            Content = new ByteArrayContent(data)
        };
        request.Content.Headers.ContentType = new MediaTypeHeaderValue(ResourceStrings.GetString(214198793));

        return await HttpClient.SendAsync(request).ConfigureAwait(true);
    }

    /// <summary>
    /// The return value reports whether the removal or replacement lists were present and
    /// non-empty, not whether an update exists. `update` is null when the server gave no reply in
    /// time or the reply has no update entry.
    /// </summary>
    public bool CheckForUpdate(int trackingID, Action display, out Update update)
    {
        var parameters = new Dictionary<string, string>
        {
            [ResourceStrings.GetString(214198990)] = DataHelper.ProductFullName,
            [ResourceStrings.GetString(214199036)] = ((int)PlatformHelper.Platform).ToString(CultureInfo.InvariantCulture),
            [ResourceStrings.GetString(214190113)] = trackingID.ToString(CultureInfo.InvariantCulture)
        };

        var store = new LicenseManager();

        // The polling loop in CallDownloadDependencies runs before its first await, so `display`
        // is invoked on this calling thread while `.Result` blocks.
        var result = CallDownloadDependencies(store, parameters, display).Result;

        bool updatesProcessed = false;
        if (result != null)
        {
            string miu;
            update = !result.TryGetValue(ResourceStrings.GetString(214203072), out miu) ? null : JsonConvert.DeserializeObject<Update>(miu);

            updatesProcessed = CheckLicensesToRemove(store, result);
            // `|=` evaluates the replacement step even when removal already returned true, so both
            // lists are always applied.
            updatesProcessed |= CheckLicensesToReplace(result);
        }
        else
            update = null;

        return updatesProcessed;
    }

    public bool SyncLicenses(Action display)
    {
        var parameters = new Dictionary<string, string>();

        var store = new LicenseManager();

        var result = CallDownloadDependencies(store, parameters, display).Result;
        if (result == null)
            return false;

        // The non-short-circuit `|` makes sure replacements are written even when removals
        // happened.
        return CheckLicensesToRemove(store, result) | CheckLicensesToReplace(result);
    }

    /// <summary>
    /// Adds the serialized license list to the caller's dictionary, so the passed dictionary is
    /// changed. Returns null on timeout or a faulted request.
    /// </summary>
    private async Task<Dictionary<string, string>> CallDownloadDependencies(LicenseManager store, Dictionary<string, string> parameters, Action display)
    {
        using (var obfuscator = DES.Create())
        {
            // A new key and IV per call; the same DES instance later decrypts the reply, so the
            // server must answer with this key.
            obfuscator.GenerateIV();
            obfuscator.GenerateKey();

            byte[] challengeCode;
            byte[] key;
            using (var provider = new RSACryptoServiceProvider())
            {
                provider.FromXmlString(ResourceStrings.GetString(214201734));

                // `false` selects PKCS#1 v1.5 padding instead of OAEP.
                challengeCode = provider.Encrypt(obfuscator.IV, false);
                key = provider.Encrypt(obfuscator.Key, false);
            }

            parameters[ResourceStrings.GetString(214198893)] = JsonConvert.SerializeObject(store.GetLicenses().Select(license => license.Serialized).ToArray());
            var requestPayload = JsonConvert.SerializeObject(parameters);

            var encrypted = Encryption.EncryptArray(
              Encoding.UTF8.GetBytes(requestPayload),
              obfuscator.CreateEncryptor());

            var task = RequestServerAsync(
              ResourceStrings.GetString(214198812),
              new[] { challengeCode, key, encrypted });

            // Deadline, not a start time. With Timeout 30 the loop gives up 30 seconds from now,
            // and it spins without pause when `display` is null.
            var startedWaiting = DateTime.Now.AddSeconds(Timeout);
            while (startedWaiting > DateTime.Now && !task.IsCompleted && !task.IsFaulted)
                display?.Invoke();

            if (!task.IsCompleted || task.IsFaulted)
                return null;

            var encryptedResponse = await task.Result.Content.ReadAsByteArrayAsync().ConfigureAwait(true);
            requestPayload = Encoding.UTF8.GetString(Encryption.DecryptArray(encryptedResponse, obfuscator.CreateDecryptor(), false));
            return JsonConvert.DeserializeObject<Dictionary<string, string>>(requestPayload);
        }
    }

    /// <summary>
    /// Entries have the form "code:challenge" and are split at the first colon. "ABC:123" removes
    /// licenses with Code "ABC" and ChallengeCode "123", while "ABC" or "ABC:" are skipped. Returns
    /// true for any non-empty list, even if nothing matched.
    /// </summary>
    private static bool CheckLicensesToRemove(LicenseManager store, Dictionary<string, string> parameters)
    {
        string licensesToRemoveJson;
        if (!parameters.TryGetValue(ResourceStrings.GetString(214199019), out licensesToRemoveJson))
            return false;

        var licensesToRemove = JsonConvert.DeserializeObject<List<string>>(licensesToRemoveJson);
        if (licensesToRemove == null || licensesToRemove.Count <= 0)
            return false;

        foreach (var licenseToRemove in licensesToRemove.Where(str => !string.IsNullOrWhiteSpace(str)))
        {
            var idx = licenseToRemove.IndexOf(':');
            if (idx < 0 || idx == licenseToRemove.Length - 1)
                continue;

            var shouldRemoveCode = licenseToRemove.Substring(0, idx);
            var shouldRemoveChallenge = licenseToRemove.Substring(idx + 1);

            foreach (var licenseToRemoveChallenge in store.GetLicenses().Where(x => x.Code == shouldRemoveCode && x.ChallengeCode == shouldRemoveChallenge))
            {
                try
                {
                    FileAttributes attributes = File.GetAttributes(licenseToRemoveChallenge.FileName);
                    // File.Delete throws on read-only files, so the attribute is cleared first.
                    if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                        File.SetAttributes(licenseToRemoveChallenge.FileName, attributes & ~FileAttributes.ReadOnly);

                    File.Delete(licenseToRemoveChallenge.FileName);

                    BusinessDomain.FeedbackProvider.TrackEvent(ResourceStrings.GetString(214192717), ResourceStrings.GetString(214198913) + licenseToRemoveChallenge.Code,
                      null);
                }
                catch (Exception exception)
                {
                    // A failed deletion is only logged, and the loop continues with the next
                    // license.
                    BusinessDomain.FeedbackProvider.TrackEvent(ResourceStrings.GetString(214192717), string.Format(ResourceStrings.GetString(214198955), licenseToRemoveChallenge.Code, exception),
                      null);
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Each byte array arrives as a JSON base64 string and is written to a new path. Existing
    /// license files are not deleted here. Returns true for any non-empty list, even if every write
    /// failed.
    /// </summary>
    private static bool CheckLicensesToReplace(Dictionary<string, string> parameters)
    {
        string licensesToReplaceJson;
        if (!parameters.TryGetValue(ResourceStrings.GetString(214197613), out licensesToReplaceJson))
            return false;

        var licensesToReplace = JsonConvert.DeserializeObject<List<byte[]>>(licensesToReplaceJson);
        if (licensesToReplace == null || licensesToReplace.Count == 0)
            return false;

        foreach (var license in licensesToReplace)
        {
            try
            {
                File.WriteAllBytes(LicenseManager.FindFreeLicensePath(), license);
                BusinessDomain.FeedbackProvider.TrackEvent(ResourceStrings.GetString(214192717), ResourceStrings.GetString(214197507), null);
            }
            catch (Exception exception)
            {
                BusinessDomain.FeedbackProvider.TrackEvent(ResourceStrings.GetString(214192717), string.Format(ResourceStrings.GetString(214197540), exception), null);
            }
        }

        return true;
    }

    #endregion Server Communication

    public void Dispose()
    {
        HttpClient?.Dispose();
    }
}
