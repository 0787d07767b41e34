/*
 * Wraps a remote HTTP JSON payment API behind three blocking calls: an authorization check, order
 * creation and an order status lookup. The constructor reads the root address and pair key from
 * the processor parameters, rejects blank values and builds one HttpClient whose default headers
 * every later request carries. Each call starts the request asynchronously and then polls it, so a
 * caller's stop event can abort it and a timeout callback can run while it waits. Most failures
 * are logged and returned as null. A 404 from order creation whose body parses is returned as a
 * normal response. Dispose releases the HttpClient.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Warehouse.Business;
using Warehouse.Business.Payments;
using Warehouse.Data;
using Warehouse.Payments.Processors.Iute.Models;

/// <summary>
/// Meant to be created once per set of processor parameters and disposed after use, because it owns
/// its HttpClient.
/// </summary>
sealed class IuteApiClient : IDisposable
{
  readonly PaymentProcessorParametersCollection PaymentParameters;
  /// <summary>
  /// Shared by all three calls, so the headers and timeout set in the constructor apply to each
  /// request.
  /// </summary>
  readonly HttpClient HttpClient;
  readonly string RootApiAddress;

  public IuteApiClient(PaymentProcessorParametersCollection paymentParameters)
  {
    PaymentParameters = paymentParameters;

    // Both values are cast straight to string, so a parameter stored as another type throws
    // InvalidCastException here.
    string rootApiAddress = (string)paymentParameters[PaymentProcessorParameters.IpAddress];
    string pairKey = (string)paymentParameters[PaymentProcessorParameters.GuidPairKey];

    if (string.IsNullOrWhiteSpace(rootApiAddress))
    {
      throw new ArgumentException(ResourceStrings.GetLocalizedString(1533551369));
    }

    if (string.IsNullOrWhiteSpace(pairKey))
    {
      throw new ArgumentException(ResourceStrings.GetLocalizedString(1533551859));
    }

    // Trailing slashes are removed so that "host/api/" and "host/api" produce the same request
    // URLs once the resource paths are appended.
    RootApiAddress = rootApiAddress.TrimEnd('/');
    HttpClient = new HttpClient();
    // When 60 seconds pass without a response, the pending send is cancelled by HttpClient itself
    // rather than by the stop event.
    HttpClient.Timeout = TimeSpan.FromSeconds(60);
    HttpClient.DefaultRequestHeaders.Accept.Clear();
    HttpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(ResourceStrings.GetLocalizedString(1533571288)));
    // The pair key is trimmed and sent as a default header, so it goes with every request without
    // being set per call.
    HttpClient.DefaultRequestHeaders.Add(ResourceStrings.GetLocalizedString(1533548350), pairKey.Trim());
  }

  /// <summary>
  /// Returns the parsed authorization response, or null when stopped, when the status is not a
  /// success or when an exception is logged.
  /// </summary>
  public IuteAuthResponse GetAuth(ManualResetEvent stopProcessingEvent, Action timeoutCallback)
  {
    try
    {
      string path = RootApiAddress + ResourceStrings.GetLocalizedString(1533551800);
      HttpRequestMessage requestMessage = new HttpRequestMessage(HttpMethod.Get, path);
      Task<HttpResponseMessage> requestAsync = HttpClient.SendAsync(requestMessage);

      // Wait(100) returns false while the send is pending, so the loop checks the stop event and
      // runs the callback about every 100 ms; a 3-second response gives roughly 30 callback calls.
      while (!requestAsync.Wait(100))
      {
        if (stopProcessingEvent != null && stopProcessingEvent.WaitOne(1))
        {
          // CancelPendingRequests cancels every request outstanding on this shared client, not
          // only this one.
          HttpClient.CancelPendingRequests();
          return null;
        }

        timeoutCallback?.Invoke();
      }

      HttpResponseMessage responseMessage = requestAsync.Result;
      Task<string> contentAsync = responseMessage.Content.ReadAsStringAsync();

      // Reading the body is polled the same way, so a stop during a slow download also returns
      // promptly.
      while (!contentAsync.Wait(100))
      {
        if (stopProcessingEvent != null && stopProcessingEvent.WaitOne(1))
        {
          HttpClient.CancelPendingRequests();
          return null;
        }

        timeoutCallback?.Invoke();
      }

      string content = contentAsync.Result;

      // The status is checked only after the body is read, so the body can be written into the
      // log.
      if (!responseMessage.IsSuccessStatusCode)
      {
        ErrorHandling.LogError(string.Format(ResourceStrings.GetLocalizedString(1533551767), responseMessage.StatusCode, content), ErrorSeverity.Low);
        return null;
      }

      return JsonConvert.DeserializeObject<IuteAuthResponse>(content);
    }
    catch (TaskCanceledException)
    {
      ErrorHandling.LogError(ResourceStrings.GetLocalizedString(1533551691), ErrorSeverity.Low);
    }
    catch (HttpRequestException exception)
    {
      ErrorHandling.LogException(exception);
    }
    catch (Exception exception)
    {
      ErrorHandling.LogException(exception);
      return null;
    }

    // Reached after a logged cancellation or request exception, since those handlers do not
    // return.
    return null;
  }

  /// <summary>
  /// Posts the serialized order and returns the parsed response, or null under the same stop and
  /// failure rules as GetAuth.
  /// </summary>
  public IuteOrderResponse CreateOrder(IuteOrderRequest orderRequest, ManualResetEvent stopProcessingEvent, Action timeoutCallback)
  {
    try
    {
      string path = RootApiAddress + ResourceStrings.GetLocalizedString(1533551665);
      // The body is UTF-8 JSON, tagged with the same media-type resource string that the
      // constructor uses for the Accept header.
      StringContent dataContent = new StringContent(JsonConvert.SerializeObject(orderRequest), Encoding.UTF8, ResourceStrings.GetLocalizedString(1533571288));
      HttpRequestMessage requestMessage = new HttpRequestMessage(HttpMethod.Post, path) { Content = dataContent };
      Task<HttpResponseMessage> requestAsync = HttpClient.SendAsync(requestMessage);

      while (!requestAsync.Wait(100))
      {
        if (stopProcessingEvent != null && stopProcessingEvent.WaitOne(1))
        {
          HttpClient.CancelPendingRequests();
          return null;
        }

        timeoutCallback?.Invoke();
      }

      HttpResponseMessage responseMessage = requestAsync.Result;
      Task<string> contentAsync = responseMessage.Content.ReadAsStringAsync();

      while (!contentAsync.Wait(100))
      {
        if (stopProcessingEvent != null && stopProcessingEvent.WaitOne(1))
        {
          HttpClient.CancelPendingRequests();
          return null;
        }

        timeoutCallback?.Invoke();
      }

      string content = contentAsync.Result;

      // A 404 body is parsed first; if it yields an object, that object is returned as a normal
      // response. Otherwise the code falls through to the error log and null.
      if (responseMessage.StatusCode == System.Net.HttpStatusCode.NotFound)
      {
        IuteOrderResponse errorResponse = JsonConvert.DeserializeObject<IuteOrderResponse>(content);

        if (errorResponse != null)
        {
          return errorResponse;
        }
      }

      if (!responseMessage.IsSuccessStatusCode)
      {
        ErrorHandling.LogError(string.Format(ResourceStrings.GetLocalizedString(1533552107), responseMessage.StatusCode, content), ErrorSeverity.Low);
        return null;
      }

      return JsonConvert.DeserializeObject<IuteOrderResponse>(content);
    }
    catch (TaskCanceledException)
    {
      ErrorHandling.LogError(ResourceStrings.GetLocalizedString(1533552095), ErrorSeverity.Low);
    }
    catch (HttpRequestException exception)
    {
      ErrorHandling.LogException(exception);
    }
    catch (Exception exception)
    {
      ErrorHandling.LogException(exception);
      return null;
    }

    return null;
  }

  public IuteStatusResponse GetStatus(string orderId, ManualResetEvent stopProcessingEvent, Action timeoutCallback)
  {
    try
    {
      // Uri.EscapeDataString keeps the order id inside one path segment, for example "a/b" becomes
      // "a%2Fb". A null id makes it throw ArgumentNullException, which the general handler logs,
      // and the method then returns null.
      string path = RootApiAddress + ResourceStrings.GetLocalizedString(1533552051) + Uri.EscapeDataString(orderId) + ResourceStrings.GetLocalizedString(1533551975);
      HttpRequestMessage requestMessage = new HttpRequestMessage(HttpMethod.Get, path);
      Task<HttpResponseMessage> requestAsync = HttpClient.SendAsync(requestMessage);

      while (!requestAsync.Wait(100))
      {
        if (stopProcessingEvent != null && stopProcessingEvent.WaitOne(1))
        {
          HttpClient.CancelPendingRequests();
          return null;
        }

        timeoutCallback?.Invoke();
      }

      HttpResponseMessage responseMessage = requestAsync.Result;
      Task<string> contentAsync = responseMessage.Content.ReadAsStringAsync();

      while (!contentAsync.Wait(100))
      {
        if (stopProcessingEvent != null && stopProcessingEvent.WaitOne(1))
        {
          HttpClient.CancelPendingRequests();
          return null;
        }

        timeoutCallback?.Invoke();
      }

      string content = contentAsync.Result;

      if (!responseMessage.IsSuccessStatusCode)
      {
        ErrorHandling.LogError(string.Format(ResourceStrings.GetLocalizedString(1533551989), responseMessage.StatusCode, content), ErrorSeverity.Low);
        return null;
      }

      return JsonConvert.DeserializeObject<IuteStatusResponse>(content);
    }
    catch (TaskCanceledException)
    {
      ErrorHandling.LogError(ResourceStrings.GetLocalizedString(1533551919), ErrorSeverity.Low);
    }
    catch (HttpRequestException exception)
    {
      ErrorHandling.LogException(exception);
    }
    catch (Exception exception)
    {
      ErrorHandling.LogException(exception);
      return null;
    }

    return null;
  }

  /// <summary>
  /// Disposing the client also ends any request still running through it.
  /// </summary>
  public void Dispose()
  {
    HttpClient?.Dispose();
  }
}
