/*
 * Turns the shared internal log table into a request queue for one terminal. A timer polls for
 * entries carrying this server's prefix and splits each message into prefix, subject and JSON
 * payload. Payment requests and commits are answered by appending a response entry under the same
 * prefix. Configure must run before Start, because the prefix and terminal number it builds drive
 * both the conflict check in Start and every poll. Entries that a tick marks as consumed are
 * deleted in one call, while responses are kept for later polls until five minutes after they were
 * written.
 */
using System;
using System.Linq;
using System.Threading;
using System.Collections.Generic;

using Newtonsoft.Json;

using Warehouse.Data;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.EventLog;
using Warehouse.Presentation;
using Warehouse.Server;
using Mono.Addins;

/// <summary>
/// Server che polla la tabella InternalLogEntry cercando le voci col prefisso del terminale
/// e risponde alle richieste di pagamento e ai commit scrivendo a sua volta una voce di risposta.
/// </summary>
[Extension("/Warehouse/Business/Server")]
sealed class PaymentLogPollingServer : ServerBase
{
	#region Fields
	/// <summary>
	/// Created in Start and set to null under the lock in Stop; the callback treats null as
	/// stopped.
	/// </summary>
	Timer timer;
	string logicalAddress;
	/// <summary>
	/// Every entry this server reads or writes begins with this prefix; it stays null until
	/// Configure runs.
	/// </summary>
	string prefixRequest;
	/// <summary>
	/// Taken by Stop and by each timer tick, so a tick never overlaps Stop or another tick.
	/// </summary>
	readonly object locker = new object();
	#endregion

	public PaymentLogPollingServer()
		: base()
	{}

	#region Properties
	/// <inheritdoc />
	public override string TypeName
	{
		// Start also compares this value with each PaymentProcessor's TypeName, so changing it
		// changes which processors block startup.
		get { return "LanleRen-Router-2"; }
	}

	public override string DisplayTypeName
	{
		get { return Translator.GetString("Router - 2 (parallels)"); }
	}

	public override bool UsesDescription
	{
		get { return true; }
	}

	/// <inheritdoc />
	public override string Description
	{
		get { return Translator.GetString("Payment router - allows to process concurrent payment requests\n using a model based on file I/O"); }
	}

	/// <inheritdoc />
	public override bool UsesLogicalAddress
	{
		get { return true; }
	}

	public override string LogicalAddressLabel
	{
		get { return Translator.GetString("Server ID (01-99)"); }
	}

	public override string DefaultLogicalAddress
	{
		get { return "01"; }
	}

	public override string LicenseType
	{
		get { return Translator.GetString("LanleRen - Payment", "RouterLicense"); }
	}
	#endregion

	#region Methods

	#region Public
	/// <inheritdoc />
	public override void Reinit()
	{
		license = new LicenseManager().FindActiveLicense(true);
	}

	/// <inheritdoc />
	public override void Configure(ServerParametersCollection parameters)
	{
		// Padded to two digits, so "1" becomes "01" and the prefix becomes "LanleRen-Router2:T01:";
		// longer values are kept unchanged.
		logicalAddress = (parameters.Get<string>(ServerParameters.LogicalAddress, "01") ?? string.Empty).PadLeft(2, '0');
		// A stored null becomes an empty string and is then padded to "00".
		prefixRequest = "LanleRen-Router2:T" + logicalAddress + ":";
	}

	/// <inheritdoc />
	public override void Start()
	{
		// A second Start while running does nothing, so a second timer is never created.
		if (IsRunning)
			return;

		// Non avviare il polling se un processore di pagamento abilitato dello stesso tipo
		// è già configurato sul medesimo terminale.
		PaymentProcessor conflicting = PaymentProcessor.GetAll().FirstOrDefault(p => p.Enabled && p.TypeName == TypeName && string.Equals(p.TerminalId, logicalAddress, StringComparison.OrdinalIgnoreCase));
		// A matching enabled processor leaves the server stopped, with IsRunning false and the
		// reason in LastError, logged as a warning.
		if (conflicting != null)
		{
			LastError = StringResolver.Lookup(-1335699523) + conflicting.Name + StringResolver.Lookup(-1335695293) + logicalAddress + StringResolver.Lookup(-1335695337);
			ErrorHandling.LogError(LastError, ErrorSeverity.Warning);
			return;
		}

		try
		{
			// The first tick comes after 3000 ms and then every 3000 ms on a pool thread, even
			// while an earlier tick still runs.
			timer = new Timer(TimerCallback, null, 3000, 3000);

			IsRunning = true;
			LastError = null;
		}
		catch (Exception ex)
		{
			IsRunning = false;
			LastError = ex.Message;
			ErrorHandling.LogException(ex);
		}
	}

	/// <inheritdoc />
	public override void Stop()
	{
		// Taking the lock waits for a running tick to finish; a tick that gets the lock afterwards
		// sees timer as null and returns before reading the log.
		lock (locker)
		{
			if (timer != null)
			{
				timer.Change(Timeout.Infinite, Timeout.Infinite);
				timer.Dispose();
				timer = null;
			}

			IsRunning = false;
		}
	}
	#endregion

	#region Private
	void TimerCallback(object status)
	{
		// A tick that finds the lock taken is dropped rather than queued, so slow ticks do not
		// pile up.
		if (! Monitor.TryEnter(locker))
			return;

		try
		{
			// Se timer è null, Stop() è già stato eseguito: esci senza fare I/O.
			if (timer == null)
				return;

			List<InternalLogEntry> entries = InternalLogEntry.GetAll(prefixRequest, 10);

			if (entries.Count == 0)
				return;

			// Ids collected here are deleted together after the loop; entries not added stay in
			// the table for the next tick.
			var consumed = new List<long>();

			foreach (var entry in entries)
			{
				try
				{
					bool consume = ProcessRequest(entry);
					if (consume)
						consumed.Add(entry.Id);
				}
				catch (Exception ex)
				{
					ErrorHandling.LogException(ex);
					// se non riusciamo a processarla, cancelliamo comunque la entry
					// altrimenti rischiamo loop infinito sulla stessa entry
					consumed.Add(entry.Id);
				}
			}

			if (consumed.Count > 0)
				InternalLogEntry.Delete(consumed.ToArray());
		}
		catch (Exception ex)
		{
			ErrorHandling.LogException(ex);
		}
		finally
		{
			Monitor.Exit(locker);
		}
	}

	/// <summary>
	/// Processa una entry del log.
	/// Ritorna true se l'entry va cancellata, false se va mantenuta.
	/// </summary>
	bool ProcessRequest(InternalLogEntry entry)
	{
		// Example: for prefix + "Request:{json}", body is "Request:{json}", the first colon at
		// index 7 gives subject "Request", and colons inside the JSON stay in the payload.
		string content = entry.Message ?? string.Empty;

		if (! content.StartsWith(prefixRequest))
			return false;

		string body = content.Substring(prefixRequest.Length);

		int firstColon = body.IndexOf(':');
		// Either no colon (-1) or an empty subject (0) means the message can't be routed, so it is
		// deleted without a reply.
		if (firstColon <= 0)
			return true;

		string subject = body.Substring(0, firstColon);
		string payload = body.Substring(firstColon + 1);

		if (subject == "Request")
		{
			HandleRequest(payload);
			return true;
		}

		if (subject == "Commit")
		{
			HandleCommit(payload);
			return true;
		}

		// Responses carry this server's own prefix and so come back here; they are kept until
		// stale. The second subject is the one HandleCommit writes.
		if (subject == "Response" || subject == StringResolver.Lookup(-1335695323))
			return IsStaleResponse(payload);

		return true;
	}

	/// <summary>
	/// Un timestamp è scaduto se è più vecchio di 5 minuti rispetto all'ora corrente.
	/// </summary>
	static bool PaymentDeadlineIsExpired(DateTime timestamp)
	{
		// Example: a timestamp of 10:00:00 is still valid at exactly 10:05:00 and expires at any
		// moment after that.
		return timestamp.AddMinutes(5) < BusinessDomain.Now;
	}

	static bool IsStaleResponse(string payload)
	{
		try
		{
			// Timestamp here is the one set by WriteResponse, so the five minutes run from when
			// the response was written.
			ForexResponse response = JsonConvert.DeserializeObject<ForexResponse>(payload);
			return response == null || PaymentDeadlineIsExpired(response.Timestamp);
		}
		catch
		{
			return true;
		}
	}

	void HandleRequest(string payload)
	{
		PaymentRecord request;
		try
		{
			request = JsonConvert.DeserializeObject<PaymentRecord>(payload);
		}
		catch (Exception parseEx)
		{
			ErrorHandling.LogException(parseEx);
			return;
		}

		// Requests that fail to parse, lack a token or are older than five minutes get no response
		// entry, yet ProcessRequest still deletes them.
		if (request == null || string.IsNullOrEmpty(request.Token))
			return;

		if (PaymentDeadlineIsExpired(request.Timestamp))
			return;

		WriteResponse("Response", ProcessPayment(request));
	}

	void HandleCommit(string payload)
	{
		PaymentCallback callback;
		try
		{
			callback = JsonConvert.DeserializeObject<PaymentCallback>(payload);
		}
		catch (Exception parseEx)
		{
			ErrorHandling.LogException(parseEx);
			return;
		}

		if (callback == null || string.IsNullOrEmpty(callback.Token))
			return;

		if (PaymentDeadlineIsExpired(callback.Timestamp))
			return;

		WriteResponse(StringResolver.Lookup(-1335695323), CommitPayment(callback));
	}

	static ForexResponse ProcessPayment(PaymentRecord request)
	{
		Payment payment = new Payment
		{
			TypeId = (int) request.TypeId,
			Quantity = request.Quantity,
			Sign = request.Sign,
			Mode = request.Mode,
			CurrencyId = request.CurrencyId
		};

		try
		{
			// A false result and an exception both become an Aborted reply carrying the token.
			if (!BusinessDomain.OnPaymentProcessed(payment))
				return NewErrorResponse(request.Token, StringResolver.Lookup(-1335695317));
		}
		catch (Exception ex)
		{
			return NewErrorResponse(request.Token, ex.Message);
		}

		var response = new ForexResponse();
		response.Token = request.Token;
		response.Result = ResponseStatus.Completed;
		// These values are read back after OnPaymentProcessed, so they reflect the payment as the
		// handler left it.
		response.TransactionNumber = payment.TransactionNumber;
		response.Quantity = payment.Quantity;

		return response;
	}

	static ForexResponse CommitPayment(PaymentCallback callback)
	{
		Payment payment = Payment.GetById(callback.PaymentId);
		if (payment == null)
			return NewErrorResponse(callback.Token, string.Format(StringResolver.Lookup(-1335695110), callback.PaymentId));

		try
		{
			BusinessDomain.OnPaymentCommitted(payment);
		}
		catch (Exception ex)
		{
			return NewErrorResponse(callback.Token, ex.Message);
		}

		// A successful commit reply carries only the token and status.
		var response = new ForexResponse();
		response.Token = callback.Token;
		response.Result = ResponseStatus.Completed;

		return response;
	}

	static ForexResponse NewErrorResponse(string token, string message)
	{
		var response = new ForexResponse();
		response.Token = token;
		response.Result = ResponseStatus.Aborted;
		response.ErrorMessage = message;

		return response;
	}

	void WriteResponse(string subject, ForexResponse response)
	{
		// This overwrites any Timestamp, so a response's staleness counts from this write.
		response.Timestamp = BusinessDomain.Now;
		InternalLogEntry.AddNew(prefixRequest + subject + ":" + JsonConvert.SerializeObject(response));
	}
	#endregion
	#endregion
}
