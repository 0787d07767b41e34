/*
 * Holds process-wide client session state behind static methods: an AES session key wrapped with
 * RSA for the server, a per-backend cache of client-managing adapters, a background thread pool,
 * and calls that forward to a shared authentication flow object. GetAlgorithm is the one point
 * that creates or renews the AES key, and the encrypt and key-export methods go through it.
 * SetAdapterManager must be called before any method that uses GetAdapterManager, since that
 * getter only returns the stored field. The static constructor creates the thread pool, and
 * DisposeThreadPool tears it down.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Warehouse.Business;
using Warehouse.Data;
using Warehouse.Data.ThreadPool;
using Warehouse.Sync.Common;

internal static class ClientSessionHelper
{
	/// <summary>
	/// Null after DisposeThreadPool until EnsureThreadPool runs again; StartJob and AbortJob do
	/// nothing while it is null.
	/// </summary>
	private static CustomThreadPool _threadPool;
	/// <summary>
	/// One adapter per database backend, keyed by the host type built for that backend rather than
	/// by the provider type.
	/// </summary>
	private static readonly Dictionary<Type, IClientManagingAdapter> _adapters = new Dictionary<Type, IClientManagingAdapter>();
	private static readonly object _syncRoot = new object();
	/// <summary>
	/// Time of the last GetAlgorithm call; together with _expiresAt it decides whether the AES key
	/// is renewed.
	/// </summary>
	private static DateTime? _lastUsed;
	private static DateTime? _expiresAt;
	private static SymmetricAlgorithm _algorithm;
	private static RSACryptoServiceProvider _rsa;
	/// <summary>
	/// RSA ciphertext of the current IV and key, each with a leading byte of 1; both are rebuilt
	/// whenever _algorithm is replaced.
	/// </summary>
	private static byte[] _encryptedIv;
	private static byte[] _encryptedKey;
	private static AuthenticationFlowBase _adapterManager;

	static ClientSessionHelper()
	{
		EnsureThreadPool();
	}

	public static AuthenticationFlowBase GetAdapterManager()
	{
		return _adapterManager;
	}

	public static void SetAdapterManager(AuthenticationFlowBase adapterManager)
	{
		_adapterManager = adapterManager;
	}

	/// <summary>
	/// Returns the current AES instance, creating a fresh key and IV when there is none or when the
	/// old one has expired. All key state is read and written under _syncRoot, so concurrent
	/// callers see one matching key, IV and wrapped copies.
	/// </summary>
	private static SymmetricAlgorithm GetAlgorithm()
	{
		lock (_syncRoot)
		{
			DateTime now = DateTime.Now;
			// A key is dropped only when it is past its 3-hour expiry and has also been idle for
			// more than 2 seconds. For example, a key made at 10:00 expires at 13:00; at 13:05 it
			// is kept if it was last used at 13:04:59, but renewed if it was last used at
			// 13:04:57.
			if (_expiresAt.HasValue && _expiresAt.Value < now && _lastUsed.HasValue && _lastUsed.Value.AddSeconds(2) < now)
				_algorithm = null;

			if (_algorithm == null)
			{
				_algorithm = Aes.Create();
				_algorithm.GenerateIV();
				_algorithm.GenerateKey();
				// The RSA provider is created once and reused for every later key, loading its key
				// from the XML string given by the configuration.
				if (_rsa == null)
				{
					_rsa = new RSACryptoServiceProvider();
					_rsa.FromXmlString(ClientConfiguration.GetDefaultEndpoint());
				}

				// The false argument selects PKCS#1 v1.5 padding rather than OAEP.
				byte[] encrypted = _rsa.Encrypt(_algorithm.IV, false);
				_encryptedIv = new byte[encrypted.Length + 1];
				_encryptedIv[0] = 1;
				Array.Copy(encrypted, 0, _encryptedIv, 1, encrypted.Length);

				encrypted = _rsa.Encrypt(_algorithm.Key, false);
				_encryptedKey = new byte[encrypted.Length + 1];
				_encryptedKey[0] = 1;
				Array.Copy(encrypted, 0, _encryptedKey, 1, encrypted.Length);

				_expiresAt = now.AddHours(3);
			}

			_lastUsed = now;
			return _algorithm;
		}
	}

	/// <summary>
	/// Calling GetAlgorithm first makes sure the returned bytes match a live key and counts the
	/// call as a use.
	/// </summary>
	internal static byte[] GetEncryptedIv()
	{
		GetAlgorithm();
		return _encryptedIv;
	}

	internal static byte[] GetEncryptedKey()
	{
		GetAlgorithm();
		return _encryptedKey;
	}

	/// <summary>
	/// Serializes the pairs as JSON, takes the UTF-8 bytes and encrypts them with the current
	/// session key, which may renew it first.
	/// </summary>
	internal static byte[] EncryptDictionary(Dictionary<string, string> values)
	{
		string json = JsonConvert.SerializeObject(values);
		return Encryption.EncryptArray(Encoding.UTF8.GetBytes(json), GetAlgorithm().CreateEncryptor());
	}

	/// <summary>
	/// Decrypts with whatever key is in _algorithm at the time and does not renew it or update
	/// _lastUsed. Returns null when DecryptArray returns null.
	/// </summary>
	internal static string DecryptToString(byte[] data)
	{
		byte[] decrypted = Encryption.DecryptArray(data, _algorithm.CreateDecryptor(), false);
		return decrypted != null ? Encoding.UTF8.GetString(decrypted) : null;
	}

	/// <summary>
	/// Same as DecryptToString, but the decrypted bytes are gunzipped before UTF-8 decoding.
	/// </summary>
	internal static string DecryptGzipToString(byte[] data)
	{
		byte[] decrypted = Encryption.DecryptArray(data, _algorithm.CreateDecryptor(), false);
		return decrypted != null ? Encoding.UTF8.GetString(DataHelper.GUnZip(decrypted)) : null;
	}

	/// <summary>
	/// Never returns null. Undecryptable data or invalid JSON gives an empty dictionary, and only
	/// OutOfMemoryException is rethrown.
	/// </summary>
	internal static Dictionary<string, string> DecryptDictionary(byte[] data)
	{
		string json = DecryptToString(data);
		if (json == null)
			return new Dictionary<string, string>();

		try
		{
			return JsonConvert.DeserializeObject<Dictionary<string, string>>(json);
		}
		catch (OutOfMemoryException)
		{
			throw;
		}
		catch (Exception)
		{
			return new Dictionary<string, string>();
		}
	}

	/// <summary>
	/// A null provider falls back to BusinessDomain.DataAccessProvider. The first call for a
	/// backend builds its adapter through the adapter manager; later calls reuse it and point it at
	/// the given provider. Any provider other than the MySQL, SQLite or MSSQL ones gives null.
	/// </summary>
	internal static IClientManagingAdapter GetClientAdapter(DataProvider provider)
	{
		if (provider == null)
			provider = BusinessDomain.DataAccessProvider;

		lock (_adapters)
		{
			IClientManagingAdapter adapter;

			var mySqlProvider = provider as Warehouse.Data.MySQL.DataProvider;
			if (mySqlProvider != null)
			{
				if (!_adapters.TryGetValue(typeof(MySqlDataProviderHost), out adapter))
				{
					adapter = GetAdapterManager().GetClientManagingAdapter(new MySqlDataProviderHost(mySqlProvider));
					_adapters[typeof(MySqlDataProviderHost)] = adapter;
				}
				else
					adapter.SetDatabaseProvider(provider);

				return adapter;
			}

			var sqliteProvider = provider as Warehouse.Data.SQLite.DataProvider;
			if (sqliteProvider != null)
			{
				if (!_adapters.TryGetValue(typeof(SqliteDatabaseUpdater), out adapter))
				{
					adapter = GetAdapterManager().GetClientManagingAdapter(new SqliteDatabaseUpdater(sqliteProvider));
					_adapters[typeof(SqliteDatabaseUpdater)] = adapter;
				}
				else
					adapter.SetDatabaseProvider(provider);

				return adapter;
			}

			var msSqlProvider = provider as Warehouse.Data.MSSQL.DataProvider;
			if (msSqlProvider != null)
			{
				if (!_adapters.TryGetValue(typeof(MssqlSyncHandler), out adapter))
				{
					adapter = GetAdapterManager().GetClientManagingAdapter(new MssqlSyncHandler(msSqlProvider));
					_adapters[typeof(MssqlSyncHandler)] = adapter;
				}
				else
					adapter.SetDatabaseProvider(provider);

				return adapter;
			}
		}

		return null;
	}

	/// <summary>
	/// The methods below pass straight through to the adapter manager, so their results and out
	/// values are exactly what those calls return.
	/// </summary>
	internal static bool TryManagerOperation(bool first, bool second)
	{
		return GetAdapterManager().ConfirmConsent(first, second);
	}

	internal static bool IsManagerBusy()
	{
		return GetAdapterManager().Authenticate();
	}

	internal static bool TryGetManagerState(ref string message, ref bool flag)
	{
		return GetAdapterManager().PromptCredentials(out message, out flag);
	}

	internal static bool TryGetManagerStatus(ref string message, ref bool flag)
	{
		return GetAdapterManager().PromptPin(out message, out flag);
	}

	/// <summary>
	/// Sends a profile request, with the id as an empty string when absent; each enabled option
	/// adds one more fixed entry. A null result logs the transport error, or a generic message when
	/// there is none, and returns null. A service error message is thrown as ApplicationException
	/// unless logErrors is true, in which case it is logged and null is returned.
	/// </summary>
	internal static UserProfileDescription GetUserProfile(Guid? id, bool firstOption, bool secondOption, bool logErrors)
	{
		var parameters = new Dictionary<string, string>();
		parameters.Add(StringResources.GetString(-1678077782), (id.HasValue ? id.GetValueOrDefault().ToString() : null) ?? string.Empty);
		parameters.Add(StringResources.GetString(-1678089628), Translator.CurrentLocale);
		parameters.Add(StringResources.GetString(-1678089641), StringResources.GetString(-1678061407));
		if (firstOption)
			parameters.Add(StringResources.GetString(-1678089640), StringResources.GetString(-1678061407));

		if (secondOption)
			parameters.Add(StringResources.GetString(-1678089696), StringResources.GetString(-1678061407));

		var response = new ServiceResponse();
		response.Execute(response.CreateClient().RequestUserProfile, parameters, true);
		if (response.GetResult() == null)
		{
			if (response.GetLastError() != null)
				ErrorHandling.LogException(response.GetLastError(), null, ErrorSeverity.Error);
			else
				ErrorHandling.LogError(StringResources.GetString(-1678089701), ErrorSeverity.Error);

			return null;
		}

		string error = response.ExtractErrorMessage();
		if (error == null)
			return JsonConvert.DeserializeObject<UserProfileDescription>(response.GetRawString());

		if (!logErrors)
			throw new ApplicationException(error);

		ErrorHandling.LogError(error, ErrorSeverity.Error);
		return null;
	}

	/// <summary>
	/// Returns true as soon as SyncManager reports the agent working, or false after the download
	/// timeout passes without that.
	/// </summary>
	public static bool WaitForCompletion(object context, bool notify)
	{
		if (SyncManager.IsAgentWorking())
			return true;

		// A context fetched here is released in the finally block, but one passed in by the caller
		// is left to the caller.
		bool ownsContext = false;
		if (context == null)
		{
			ownsContext = true;
			context = GetAdapterManager().GetCurrentContext();
		}

		// Sets the wait deadline to now plus ICInitialDownloadTimeout seconds. The loop re-reads
		// it on every pass, so a change made through the manager during the wait moves the end.
		// With 30 seconds, it polls about 428 times at 70 ms each.
		GetAdapterManager().SetLastSyncTime(DateTime.Now.AddSeconds(SyncConfiguration.GetInstance().ICInitialDownloadTimeout));
		try
		{
			GetAdapterManager().OnLoggedIn(context);
			// OnTokenExpired here is matched by OnRequestCancelled in the finally block, and both
			// run only when notify is set.
			if (notify)
				GetAdapterManager().OnTokenExpired(context);

			while (GetAdapterManager().GetLastSyncTime() > DateTime.Now)
			{
				GetAdapterManager().OnLoginFailed(context);
				if (SyncManager.IsAgentWorking())
					return true;

				Thread.Sleep(70);
			}
		}
		finally
		{
			if (notify)
				GetAdapterManager().OnRequestCancelled(context);

			if (ownsContext)
				GetAdapterManager().ReleaseRequest(context);
		}

		return false;
	}

	/// <summary>
	/// Returns null when there is no pool. An ApplicationException from EnqueueJob is swallowed and
	/// the job is still returned, so a caller cannot tell whether it was queued.
	/// </summary>
	internal static JobWrapper StartJob(Action action)
	{
		var job = new JobWrapper(state => action(), null);
		CustomThreadPool pool = _threadPool;
		if (pool == null)
			return null;

		try
		{
			job.Finished += Job_Finished;
			pool.EnqueueJob(job);
		}
		catch (ApplicationException)
		{
		}

		return job;
	}

	/// <summary>
	/// Exceptions thrown by a job are logged here, because they never reach the code that started
	/// it.
	/// </summary>
	private static void Job_Finished(object sender, WorkFinishedEventArgs e)
	{
		if (e.Exception != null)
			ErrorHandling.LogException(e.Exception, null, ErrorSeverity.Error);
	}

	/// <summary>
	/// Blocks until the aborted job reports it has finished; null or already finished jobs return
	/// at once.
	/// </summary>
	internal static void AbortJob(JobWrapper job)
	{
		if (job == null || job.IsFinished)
			return;

		CustomThreadPool pool = _threadPool;
		if (pool == null)
			return;

		pool.AbortJob(job);
		job.WaitFinished();
	}

	/// <summary>
	/// Pairs each numeric code with its translated message text.
	/// </summary>
	internal static KeyValuePair<int, string>[] GetErrorCodeMessages()
	{
		return new[]
			{
				new KeyValuePair<int, string>(0, Translator.GetString(StringResources.GetString(-1678089482))),
				new KeyValuePair<int, string>(-24, Translator.GetString(StringResources.GetString(-1678089501))),
				new KeyValuePair<int, string>(-168, Translator.GetString(StringResources.GetString(-1678089529)))
			};
	}

	internal static bool IsUserRegistered(string user)
	{
		return GetAdapterManager().HandleStatusMessage(user);
	}

	/// <summary>
	/// Uses at least one worker and lets idle workers sleep up to 180000 ms, which is 3 minutes.
	/// </summary>
	public static void EnsureThreadPool()
	{
		if (_threadPool == null)
			_threadPool = new CustomThreadPool(StringResources.GetString(-1678089541), true) { MinWorkers = 1, MaxWorkerSleepTime = 180000 };
	}

	public static void DisposeThreadPool()
	{
		_threadPool?.Dispose();
		_threadPool = null;
	}
}
