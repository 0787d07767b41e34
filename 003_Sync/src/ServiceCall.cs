/*
 * Wraps one service call. It passes the action the session's encrypted IV, key and data
 * dictionary, then blocks, polling about every 70 ms until the call returns, fails or the timeout
 * runs out, and raises the progress event on each poll. Every Execute clears the result, the error
 * and the status flags first, so the getters describe only the latest call on the instance. The
 * synchronous overload starts the call as a ClientSessionHelper job; the Task overload waits on
 * the task and cancels it on timeout.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Warehouse.Business;
using Warehouse.Data;
using Warehouse.Sync.Common;

internal class ServiceCall<T0> {
	
	/// <summary>
	/// The timeout is in seconds and is read from configuration at construction; both Execute
	/// overloads apply it with AddSeconds.
	/// </summary>
	private int timeout;
	private bool hasFailed;
	protected T0 result;
	private bool hasReturned;
	private bool hasTimedOut;
	private Exception exception;
	private EventHandler pulse;
	
	public ServiceCall() {
		this.timeout = SyncConfiguration.GetInstance().ICManagingDefaultTimeout;
	}
	
	/// <summary>
	/// Lock-free subscribe: if another thread swaps pulse between the read and CompareExchange, the
	/// loop retries with the newer delegate.
	/// </summary>
	public void AddProgressHandler(EventHandler value) {
		EventHandler _pulse = this.pulse;
		EventHandler _value;
		do {
			_value = _pulse;
			EventHandler value2 = (EventHandler)global::System.Delegate.Combine(_value, value);
			_pulse = Interlocked.CompareExchange(ref this.pulse, value2, _value);
		} while (_pulse != _value);
	}
	
	public void RemoveProgressHandler(EventHandler value) {
		EventHandler _pulse = this.pulse;
		EventHandler _value;
		do {
			_value = _pulse;
			EventHandler value2 = (EventHandler)global::System.Delegate.Remove(_value, value);
			_pulse = Interlocked.CompareExchange(ref this.pulse, value2, _value);
		} while (_pulse != _value);
	}
	
	public int GetTimeout() {
		return this.timeout;
	}
	
	public void SetTimeout(int value) {
		this.timeout = value;
	}
	
	public T0 GetResult() {
		return this.result;
	}
	
	public bool HasFailed() {
		return this.hasFailed;
	}
	
	public bool IsTimedOut() {
		return this.hasTimedOut;
	}
	
	public Exception GetLastError() {
		return this.exception;
	}
	
	public void Execute(Func<byte[], byte[], byte[], T0> action, Dictionary<string, string> data, bool hasToPlaceAccessToken) {
		this.hasFailed = false;
		this.hasTimedOut = false;
		this.exception = null;
		this.result = default(T0);
		hasReturned = false;
		if ((data == null)) {
			data = new Dictionary<string, string>();
		}
		// These settings are process-wide: requests skip the 100-Continue handshake, and idle
		// connections close after 5000 ms.
		ServicePointManager.Expect100Continue = false;
		ServicePointManager.MaxServicePointIdleTime = 5000;
		ClientSessionHelper.StartJob(() => {
			if (hasToPlaceAccessToken) {
				// The token and timestamp are added before EncryptDictionary, so they travel
				// encrypted with the caller's data; the caller's dictionary is changed in place.
				data["access_token"] = SyncConfiguration.GetInstance().ICAccessToken; //NOXLATE
				DateTime dt = SyncManager.GetServerTime();
				data["Tkn-TimeStampAUTH"] = dt.ToUniversalTime().ToString(CultureInfo.InvariantCulture);  //NOXLATE
			}
			try {
				result = action(ClientSessionHelper.GetEncryptedIv(), ClientSessionHelper.GetEncryptedKey(), ClientSessionHelper.EncryptDictionary(data));
				hasReturned = true;
			} catch (Exception ex) {
				exception = ex;
				hasFailed = true;
			}
		});
		// With a timeout of 30, the loop waits up to 30 seconds and pulses roughly 400 times.
		DateTime requiredEndTime = DateTime.Now.AddSeconds(timeout);
		while (requiredEndTime > DateTime.Now && !hasReturned && !hasFailed) {
			OnPulse();
			System.Threading.Thread.Sleep(70);
		}
		if (hasReturned || hasFailed) {
			return;
		}
		// Neither flag was set in time, so the call counts as failed and timed out, with no
		// exception recorded.
		hasFailed = true;
		hasTimedOut = true;
	}
	
	public void Execute(Func<byte[], byte[], byte[], CancellationTokenSource, Task<T0>> asyncTask, Dictionary<string, string> data, bool hasToPlaceAccessToken) {
		this.hasFailed = false;
		this.hasTimedOut = false;
		this.exception = null;
		this.result = default(T0);
		hasReturned = false;
		if ((data == null)) {
			data = new Dictionary<string, string>();
		}
		if (hasToPlaceAccessToken) {
			data["access_token"] = SyncConfiguration.GetInstance().ICAccessToken; //NOXLATE
			DateTime dt = SyncManager.GetServerTime();
			data["Tkn-TimeStampAUTH"] = dt.ToUniversalTime().ToString(CultureInfo.InvariantCulture);  //NOXLATE
		}
		var cts = new CancellationTokenSource();
		var task = asyncTask(ClientSessionHelper.GetEncryptedIv(), ClientSessionHelper.GetEncryptedKey(), ClientSessionHelper.EncryptDictionary(data), cts);
		try {
			DateTime requiredEndTime = DateTime.Now;

			requiredEndTime = requiredEndTime.AddSeconds(timeout);

			while (requiredEndTime > DateTime.Now) {
				// A faulted task makes Wait throw an AggregateException, which is caught below.
				switch (task.Wait(1)) {
					case true: // Completed
					  result = task.Result;
					  hasReturned = true;
					  return;
					default: // Not yet completed
					  OnPulse();
					  System.Threading.Thread.Sleep(70);
					  break;
				}
			}
		} catch (Exception ex) {
			ErrorHandling.LogException(ex, "Unknown error in WCF task./r/nData Sent: ", ErrorSeverity.Critical);
			exception = ex;
			hasFailed = true;
			cts.Cancel();
			return;
		}
		// Reached after a timeout, so the call is marked as timed out.
		cts.Cancel();
		hasFailed = true;
		hasTimedOut = true;
	}
	
	/// <summary>
	/// Copying to a local keeps a concurrent RemoveProgressHandler from clearing the delegate
	/// between the null check and Invoke.
	/// </summary>
	private void OnPulse() {
		EventHandler areaWeatherDataUpdate = this.pulse;
		areaWeatherDataUpdate?.Invoke(this, EventArgs.Empty);
	}
	
	/// <summary>
	/// The binding's configured address is overridden with the primary endpoint from
	/// ClientConfiguration.
	/// </summary>
	public ManageServiceClient CreateClient() {
		return new ManageServiceClient(ManageServiceClient.EndpointConfiguration.BasicHttpBinding_IManage_soap) {
			Endpoint = {Address = new EndpointAddress(ClientConfiguration.GetPrimaryEndpoint())}
		};
	}
}
