/*
 * Wraps an HttpClient that talks to a device service under one base URL: GET /info, POST /execute
 * with a JSON command, and POST /job/print with an empty body. Each call blocks on the async
 * result and reads the body even on failure, so the body can go into the error message. Every
 * failure becomes a HardwareErrorException with locking severity. The client belongs to this
 * instance and is released by Dispose.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Warehouse.Business.Devices;

internal sealed class DeviceHttpClient : IDisposable
{
    private readonly HttpClient http_;
    private readonly string baseUrl_;

    public DeviceHttpClient(string baseUrl, string login, string password)
    {
        baseUrl_ = baseUrl.TrimEnd('/');

        var handler = new HttpClientHandler();
        http_ = new HttpClient(handler);
        // A request that runs past sixty seconds raises an exception, which the catch blocks below
        // wrap as communication_error.
        http_.Timeout = TimeSpan.FromSeconds(60);

        // Basic authentication is added when either credential is non-empty. A null credential
        // concatenates as empty, so login "a" with no password sends the base64 of "a:".
        if (string.IsNullOrEmpty(login) == false || string.IsNullOrEmpty(password) == false)
        {
            var authBytes = Encoding.UTF8.GetBytes(login + ":" + password);
            http_.DefaultRequestHeaders.Authorization =
                new AuthenticationHeaderValue("Basic", Convert.ToBase64String(authBytes));
        }
    }

    public string GetText()
    {
        try
        {
            // ConfigureAwait(false) keeps the continuation off any captured synchronization
            // context while the calling thread blocks on GetResult.
            var response = http_.GetAsync(baseUrl_ + "/info").ConfigureAwait(false).GetAwaiter().GetResult();
            var content = response.Content.ReadAsStringAsync().ConfigureAwait(false).GetAwaiter().GetResult();
            if (!response.IsSuccessStatusCode)
            {
                throw new HardwareErrorException(new ErrorState("communication_error",
                    HardwareErrorSeverity.LockingFailure),
                    new Exception(string.Format("CashAPI info failed: {0} {1}", response.StatusCode, content)));
            }
            return content;
        }
        catch (HardwareErrorException) { throw; }
        catch (Exception ex)
        {
            throw new HardwareErrorException(new ErrorState("communication_error",
                HardwareErrorSeverity.LockingFailure), ex);
        }
    }

    public string PostPayload(string jsonCommand)
    {
        try
        {
            var content = new StringContent(jsonCommand, Encoding.UTF8, "application/json");
            var response = http_.PostAsync(baseUrl_ + "/execute", content)
                .ConfigureAwait(false).GetAwaiter().GetResult();
            var responseBody = response.Content.ReadAsStringAsync()
                .ConfigureAwait(false).GetAwaiter().GetResult();

            // Bad request and forbidden get their own messages, and forbidden maps to
            // driver_not_available. Any other non-success status falls through to the generic
            // check below.
            if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
            {
                throw new HardwareErrorException(new ErrorState("communication_error",
                    HardwareErrorSeverity.LockingFailure),
                    new Exception("CashAPI error: " + responseBody));
            }

            if (response.StatusCode == System.Net.HttpStatusCode.Forbidden)
            {
                throw new HardwareErrorException(new ErrorState("driver_not_available",
                    HardwareErrorSeverity.LockingFailure),
                    new Exception("CashAPI service error: " + responseBody));
            }

            if (!response.IsSuccessStatusCode)
            {
                throw new HardwareErrorException(new ErrorState("communication_error",
                    HardwareErrorSeverity.LockingFailure),
                    new Exception(string.Format("CashAPI execute failed: {0} {1}", response.StatusCode,
                        responseBody)));
            }

            return responseBody;
        }
        catch (HardwareErrorException) { throw; }
        catch (Exception ex)
        {
            throw new HardwareErrorException(new ErrorState("communication_error",
                HardwareErrorSeverity.LockingFailure), ex);
        }
    }

    /// <summary>
    /// Posts an empty JSON body to /job/print and returns the response text. Any non-success status
    /// becomes communication_error.
    /// </summary>
    public string PostTimestamp(DateTime timeout)
    {
        try
        {
            var content = new StringContent(string.Empty, Encoding.UTF8, "application/json");
            var response = http_.PostAsync(baseUrl_ + "/job/print", content)
                .ConfigureAwait(false).GetAwaiter().GetResult();
            var responseBody = response.Content.ReadAsStringAsync()
                .ConfigureAwait(false).GetAwaiter().GetResult();
            if (!response.IsSuccessStatusCode)
            {
                throw new HardwareErrorException(new ErrorState("communication_error",
                    HardwareErrorSeverity.LockingFailure),
                    new Exception(string.Format("CashAPI print job failed: {0} {1}", response.StatusCode,
                        responseBody)));
            }
            return responseBody;
        }
        catch (HardwareErrorException) { throw; }
        catch (Exception ex)
        {
            throw new HardwareErrorException(new ErrorState("communication_error",
                HardwareErrorSeverity.LockingFailure), ex);
        }
    }

    public void Dispose()
    {
        // Disposing the client also disposes the handler created in the constructor.
        if (http_ != null)
        {
            http_.Dispose();
        }
    }
}
