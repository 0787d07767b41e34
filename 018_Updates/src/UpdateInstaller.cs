/*
 * Finds, downloads and installs application updates. FetchUpdate asks the license update service
 * for a newer release. InstallUpdate shows confirmation dialogs and then calls DownloadUpdate in a
 * loop; on Windows that method tries a torrent and falls back to plain HTTP, and every finished
 * package gets an empty flag file beside it and raises the download-completed event. On a later
 * start, TryGetPendingUpdate and InstallPendingUpdate pick the highest flagged package in the
 * updates folder, discard the others, run the platform installer path and quit. One torrent engine
 * and its per-folder managers live in static fields guarded by a lock on the manager dictionary,
 * and cancelling tears all of them down.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web.Services.Protocols;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using MonoTorrent.Client;
using MonoTorrent.Common;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Licensing;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

internal static class UpdateInstaller {
	/// <summary>
	/// Lock object handed out by GetSyncRoot for callers that coordinate access to the update
	/// files; nothing in this class locks it itself.
	/// </summary>
	static readonly object updateFileLock = new object ();
	/// <summary>
	/// Active torrent managers keyed by download folder, so a second download into the same folder
	/// reuses the running manager instead of registering another. The dictionary also serves as the
	/// lock for TorrentsEngine.
	/// </summary>
	static readonly Dictionary<string, TorrentManager> downloadingTorrents = new Dictionary<string, TorrentManager> ();
	
	/// <summary>
	/// Flag kept for callers through the two accessors below; the class only stores it and never
	/// reads it itself.
	/// </summary>
	static bool isUpdateInProgress;
	/// <summary>
	/// Multicast handler raised after a package has fully downloaded, by HTTP or by torrent. It is
	/// changed only through the lock-free add and remove methods.
	/// </summary>
	static EventHandler updatesFetched;
	/// <summary>
	/// Shared torrent engine. It is created on the first torrent download, and
	/// TorrentsDownloadCancel disposes it and resets it to null.
	/// </summary>
	static ClientEngine TorrentsEngine;

	public static object GetSyncRoot ()
	{
		return updateFileLock;
	}

	internal static bool IsUpdateInProgress ()
	{
		return isUpdateInProgress;
	}

	internal static void SetUpdateInProgress (bool value)
	{
		isUpdateInProgress = value;
	}
	
	#region GetLatestUpdate Methods and Helpers
	
	/// <summary>
	/// Adds the handler without a lock. It builds a combined delegate from a snapshot and publishes
	/// it with CompareExchange, retrying whenever another thread replaced the field in between, so
	/// no concurrent subscription is lost.
	/// </summary>
	public static void AddDownloadCompletedHandler (EventHandler handler)
	{
		EventHandler oldHandler;
		EventHandler currentHandler = updatesFetched;
		do {
			oldHandler = currentHandler;
			EventHandler newHandler = (EventHandler)Delegate.Combine (oldHandler, handler);
			// CompareExchange returns the value it found. If that differs from the snapshot,
			// another thread won, and the loop rebuilds from the new value.
			currentHandler = Interlocked.CompareExchange <EventHandler> (ref updatesFetched, newHandler, oldHandler);
		} while (currentHandler != oldHandler);
	}
	
	/// <summary>
	/// Mirror of the add method, using Delegate.Remove. Removing a handler that is not subscribed
	/// leaves the field unchanged, and the loop ends on the first pass.
	/// </summary>
	public static void RemoveDownloadCompletedHandler (EventHandler handler)
	{
		EventHandler oldHandler;
		EventHandler currentHandler = updatesFetched;
		do {
			oldHandler = currentHandler;
			EventHandler newHandler = (EventHandler)Delegate.Remove (oldHandler, handler);
			currentHandler = Interlocked.CompareExchange <EventHandler> (ref updatesFetched, newHandler, oldHandler);
		} while (currentHandler != oldHandler);
	}

	/// <summary>
	/// Interactive check: shows a pulsing progress window while FetchUpdate runs, then tells the
	/// user either that nothing newer is available or why the check failed. Returns the newer
	/// update or null.
	/// </summary>
	public static Update CheckForUpdates ()
	{
		string downloadErrorMessage;
		Update update = null;
		using (MessageProgress msg = new MessageProgress (Translator.GetString (ResourceStrings.GetString (214202963)),
							          Translator.GetString (ResourceStrings.GetString (214202955)),
							          ResourceStrings.GetString (214202637), false))
		{
			msg.Show ();
			update = FetchUpdate (out downloadErrorMessage,
					      new Action (msg.PulseCallback),
					      (int)UpdateConfigAddin.Addin.MinReleaseStability);
		}
		// A null update with no error message means the service answered but had nothing newer, or
		// the newer package is already on disk. Only a non-empty message signals a failure.
		if (update == null)
			if (string.IsNullOrEmpty (downloadErrorMessage))
				MessageError.ShowDialog (string.Format (Translator.GetString (ResourceStrings.GetString (214202985)), DataHelper.ProductName),
							 ErrorSeverity.None);
			else
				MessageError.ShowDialog (downloadErrorMessage,
							 ErrorSeverity.Error);
		return update;
	}
	
	/// <summary>
	/// Drives one update from confirmation to download. Interactive or detail mode first shows the
	/// update viewer. A license whose update period ends before the release date adds a yes/no
	/// question. It then downloads, retrying on user request when interactive, or up to three times
	/// a minute apart otherwise. On success it asks to restart. Returns true only when the package
	/// was fetched and the restart was confirmed.
	/// </summary>
	public static bool InstallUpdate (bool interactive,
					  bool showDetails,
					  bool showPopup,
					  Update updateData)
	{
		bool retry = false;
		if (interactive | showDetails) {
			// The dialogs need the main window, so this blocks until MainFormLoaded is set before
			// running the dialog through ComponentHelper.Invoke.
			PresentationDomain.MainFormLoaded.WaitOne ();
			bool cancelled = false;
			ComponentHelper.Invoke (delegate {
				using (UpdateViewerDialog dialog = new UpdateViewerDialog (updateData))
					cancelled = (int) dialog.Run () != (int) Gtk.ResponseType.Ok;
			}, false, true);
			if (cancelled)
				return false;
		}
		// Asked even in non-interactive mode, so a background install also stops here if the user
		// declines.
		if (NeedToDisplayDateConfirmation (updateData.Date)) {
			PresentationDomain.MainFormLoaded.WaitOne ();
			bool r = false;
			ComponentHelper.Invoke (delegate {
				r = (int) MessageError.ShowDialog (string.Format (Translator.GetString (ResourceStrings.GetString (214204149)),
										  DataHelper.ProductName),
								   ErrorSeverity.Error, null,
								   MessageButtons.Yes | MessageButtons.No) != (int) Gtk.ResponseType.Yes;
			}, false, true);
			if (r)
				return false;
		}
		// Counts failed background attempts. With the limit of 3, a non-interactive install
		// downloads at most three times, with two 60-second sleeps in between.
		int errorCount = 0;
		do {
			retry = false;
			string fetchUpdateErrorMessage = null;
			bool fetched = false;
			// Interactive downloads run inside the progress dialog. A positive progress value
			// moves the bar; zero or less, such as before the size is known, only pulses it.
			if (interactive) {
				ComponentHelper.Invoke (delegate {
					using (MessageProgress msg = new MessageProgress (Translator.GetString (ResourceStrings.GetString (214202747)),
											  Translator.GetString (ResourceStrings.GetString (214202641)),
											  ResourceStrings.GetString (214202637), false)) {
						msg.Show ();
						fetched = DownloadUpdate (updateData, out fetchUpdateErrorMessage, progress => {
							if (progress > 0d)
								msg.ProgressCallback (progress);
							else
								msg.PulseCallback ();
						});
					}
				}, false, true);
			} else {
				// Background path: either a notice popup or only a tracked feedback event,
				// followed by a download with no progress reporting.
				if (showPopup) {
					ComponentHelper.Invoke (delegate {
						MessageError.ShowDialog (Translator.GetString (ResourceStrings.GetString (214204303)),
									 ErrorSeverity.None);
					}, false, false);
				} else {
					BusinessDomain.FeedbackProvider.TrackEvent (ResourceStrings.GetString (214203072),
										    ResourceStrings.GetString (214203085),
										    null);
				}
				fetched = DownloadUpdate (updateData,
							  out fetchUpdateErrorMessage,
							  null);
			}
			// On success the restart prompt decides the result. Accepting it also stops and
			// disposes every torrent manager and the engine before returning.
			if (fetched) {
				bool r = ShowRestartPrompt ();
				if (r)
					TorrentsDownloadCancel ();
				return r;
			}
			if (interactive) {
				ComponentHelper.Invoke (delegate {
					// Only a Reject response restarts the loop; any other response ends it and the
					// method returns false.
					retry = (int) MessageError.ShowDialog (string.IsNullOrEmpty (fetchUpdateErrorMessage) ?
									       Translator.GetString (ResourceStrings.GetString (214202663)) :
									       fetchUpdateErrorMessage,
									       ErrorSeverity.Error, null,
									       MessageButtons.Cancel | MessageButtons.Retry) == (int) Gtk.ResponseType.Reject;
				}, false, true);
			} else {
				// Trace: after failures 1 and 2 the loop pauses 60 s and retries; at errorCount 3
				// the loop exits and false is returned.
				errorCount++;
				retry = errorCount < 3;
				if (retry)
					Thread.Sleep (60000);
			}
		} while (retry);
		return false;
	}

	/// <summary>
	/// Asks the user to restart now, blocking until the main window exists. Restart is the default
	/// button, and only an Apply response counts as confirmation.
	/// </summary>
	public static bool ShowRestartPrompt ()
	{
		PresentationDomain.MainFormLoaded.WaitOne ();
		bool confirmed = false;
		ComponentHelper.Invoke (delegate {
			confirmed = (int) Message.ShowDialog (Translator.GetString (ResourceStrings.GetString (214202877)),
							      null,
							      string.Format (Translator.GetString (ResourceStrings.GetString (214202772)), DataHelper.ProductName),
							      ResourceStrings.GetString (214202465),
							      MessageButtons.Cancel | MessageButtons.Restart,
							      MessageButtons.Restart, 30, false) == (int) Gtk.ResponseType.Apply;
		}, false, true);
		return confirmed;
	}

	/// <summary>
	/// Queries the update service with the given minimum release stability. An update that is not
	/// newer than the running version, or whose package already exists locally, is reported as
	/// null. Any exception is logged and turned into a translated error message. The client is
	/// disposed in every case.
	/// </summary>
	public static Update FetchUpdate (out string errorMessage, Action pulseCallback, int minReleaseStability)
	{
		Update update = null;
		// Turns off the 100-Continue handshake process-wide, so HTTP requests are sent without
		// waiting for the server's interim reply.
		ServicePointManager.Expect100Continue = false;
		LicenseUpdateClient client = new LicenseUpdateClient (UpdateConfigAddin.Addin.UpdatesFetchTimeout);
		try {
			client.CheckForUpdate (minReleaseStability, pulseCallback, out update);
			if (update != null) {
				if (!update.IsNewerVersion)
					update = null;
				else if (File.Exists (update.GetLocalFileLocation ()))
					update = null;
			}
			errorMessage = null;
		} catch (Exception exception) {
			errorMessage = Translator.GetString (ResourceStrings.GetString (214203113));
			ErrorHandling.LogException (exception, errorMessage, ErrorSeverity.Error);
		} finally {
			client.Dispose ();
		}
		return update;
	}
	#endregion

	/// <summary>
	/// Downloads the package for updateData to its local location and returns true on success. On
	/// Windows it first fetches a companion file next to the package URL; if that works, it tries a
	/// torrent into the folder. Any failure in that chain falls back to a direct HTTP download. If
	/// the result still failed, one more attempt uses a rewritten URL. On failure the partial
	/// package and its side files are deleted, and statusMessage holds the reason.
	/// </summary>
	static bool DownloadUpdate (Update updateData,
				    out string statusMessage,
				    Action<double> progressCallback)
	{
		string localPath = updateData.GetLocalFileLocation ();
		string localFile = Path.GetDirectoryName (localPath);
		// The updates folder may not exist yet. If creating it fails, the download ends with a
		// message naming the folder.
		if (!Directory.Exists(localFile)) {
			try {
				Directory.CreateDirectory(localFile);
			} catch (Exception) {
				statusMessage = string.Format (Translator.GetString (ResourceStrings.GetString (214201718)),
							      localFile, DataHelper.ProductName);
				return false;
			}
		}
		if (PlatformHelper.Platform == PlatformTypes.Windows) {
			statusMessage = DownloadFile (updateData.DownloadUrl + ResourceStrings.GetString (214201646),
						      localPath + ResourceStrings.GetString (214201646), progressCallback);
			if (!string.IsNullOrEmpty (statusMessage)) {
				statusMessage = DownloadFile (updateData.DownloadUrl,
							      localPath, progressCallback);
			} else {
				statusMessage = TorrentsDownloadStart (localPath + ResourceStrings.GetString (214201646), localFile, progressCallback);
				if (!string.IsNullOrEmpty (statusMessage)) {
					statusMessage = DownloadFile (updateData.DownloadUrl,
								      localPath, progressCallback);
				}
			}
		} else
			statusMessage = DownloadFile (updateData.DownloadUrl, 
						      localPath, progressCallback);
		if (!string.IsNullOrEmpty (statusMessage)) {
			// Alternate URL formed by one string replacement. It is tried only if the replacement
			// actually changed the URL, so the same URL is never downloaded twice here.
			string updateUrl = updateData.DownloadUrl.Replace (ResourceStrings.GetString (214201821),
									   ResourceStrings.GetString (214201804));
			if (updateUrl != updateData.DownloadUrl)
				statusMessage = DownloadFile (updateUrl,
							      localPath, progressCallback);
		}
		if (string.IsNullOrEmpty (statusMessage))
			return true;
		DeleteFetchedFile (localPath);
		return false;
	}

	/// <summary>
	/// Downloads url to localPath with WebClient and returns null on success or a translated error
	/// message. The async call starts on a background task while this thread polls every 70 ms,
	/// reports progress, and stops on completion, on error or on a stall. A finished download
	/// writes the flag file and raises updatesFetched.
	/// </summary>
	static string DownloadFile (string url, string localPath, Action<double> progressCallback)
	{
		long totalBytes = 0L;
		long bytesReceived = 0L;
		bool finished = false;
		string downloadError = null;
		WebClient webClient = new WebClient ();
		// These handlers only record state into captured locals; the polling loop below reads them
		// and makes every decision on the calling thread.
		webClient.DownloadProgressChanged += (sender, e) => {
			totalBytes = e.TotalBytesToReceive;
			bytesReceived = e.BytesReceived;
		};
		// Classifies failures. The default is a generic message; access-denied and I/O errors get
		// specific ones, the I/O one naming the size when it is known; anything else is logged.
		// e.UserState is the target folder passed to DownloadFileAsync.
		webClient.DownloadFileCompleted += (sender, e) => {
			if (!e.Cancelled && e.Error == null) {
				finished = true;
				return;
			}
			downloadError = Translator.GetString (ResourceStrings.GetString (214202663));
			WebException webException = e.Error as WebException;
			if (webException == null) {
				ErrorHandling.LogException (e.Error);
				return;
			}
			if (webException.InnerException is UnauthorizedAccessException) {
				downloadError = string.Format (Translator.GetString (ResourceStrings.GetString (214202396)), e.UserState);
				return;
			}
			if (webException.InnerException is IOException) {
				downloadError = totalBytes > 0L ?
					string.Format (Translator.GetString (ResourceStrings.GetString (214203210)), e.UserState, Str.GetByteSize (totalBytes, true, 1000000L)) :
					string.Format (Translator.GetString (ResourceStrings.GetString (214202513)), e.UserState);
				return;
			}
			ErrorHandling.LogException (webException.InnerException);
		};
		DataHelper.FireAndForget (() => {
			try {
				// The folder passed as user state is what the completion handler puts into its
				// messages.
				webClient.DownloadFileAsync (new Uri (url), localPath, Path.GetDirectoryName (localPath));
			} catch (Exception ex) {
				ErrorHandling.LogException (ex);
				downloadError = Translator.GetString (ResourceStrings.GetString (214202663));
			}
		});
		long lastReceived = 0L;
		DateTime timeout = DateTime.Now;
		// The timeout window restarts whenever more bytes arrive, so only a full
		// UpdatesFetchTimeout seconds without progress ends the wait. With a value of 60, a slow
		// but steady download keeps running, while one stuck for 60 s exits with finished still
		// false.
		while (!finished && string.IsNullOrEmpty (downloadError) && timeout.AddSeconds (UpdateConfigAddin.Addin.UpdatesFetchTimeout) > DateTime.Now) {
			if (progressCallback != null)
				progressCallback ((double) (bytesReceived * 100L) / totalBytes);
			if (bytesReceived > lastReceived) {
				timeout = DateTime.Now;
				lastReceived = bytesReceived;
			}
			Thread.Sleep (70);
		}
		// The loop was ended by the stall timer, so the transfer is cancelled and the generic
		// download error is reported.
		if (!finished && string.IsNullOrEmpty (downloadError)) {
			webClient.CancelAsync ();
			downloadError = Translator.GetString (ResourceStrings.GetString (214202663));
		}
		// Any failure removes the partly written package together with its side files.
		if (!string.IsNullOrEmpty (downloadError) && File.Exists (localPath))
			DeleteFetchedFile (localPath);
		if (finished) {
			BusinessDomain.FeedbackProvider.TrackEvent (ResourceStrings.GetString (214203072),
								    ResourceStrings.GetString (214188565),
								    null);
			// This empty file beside the package is the marker that TryGetPendingUpdate and
			// InstallPendingUpdate require. A package without it is treated as incomplete.
			File.WriteAllText (localPath + ResourceStrings.GetString (214201850), string.Empty);
			updatesFetched?.Invoke (null, EventArgs.Empty);
		}
		return downloadError;
	}

	/// <summary>
	/// Returns port if a TCP listener can bind it on all interfaces. Returns 0 when the port is
	/// zero, negative or cannot be bound.
	/// </summary>
	static int GetListenPort (int port)
	{
		if (port <= 0)
			return 0;
		try {
			TcpListener listener = new TcpListener (IPAddress.Any, port);
			listener.Start ();
			listener.Stop ();
			return port;
		} catch (Exception) {
			return 0;
		}
	}

	/// <summary>
	/// Downloads the torrent described by the file at torrentUrl into the folder localFile; returns
	/// null on success or an error message. The engine and one manager per folder are created under
	/// the dictionary lock. State-change events set local flags that a 70 ms polling loop watches,
	/// using the same stall-reset timeout as DownloadFile. On failure all torrents are torn down
	/// and files removed; on success the flag file is written and updatesFetched raised.
	/// </summary>
	static string TorrentsDownloadStart (string torrentUrl, string localFile, Action<double> progressCallback)
	{
		Torrent torrent = Torrent.Load (torrentUrl);
		bool isFetched = false;
		string exception = null;
		TorrentManager manager;

		lock (downloadingTorrents)
		{
			if (TorrentsEngine == null) {
				int port = GetListenPort (UpdateConfigAddin.Addin.UpdatesListenPort);
				TorrentsEngine = new ClientEngine (new EngineSettings (), 
				                                   new SocketListener (new IPEndPoint (IPAddress.Any, port)));
				TorrentsEngine.LocalPeerSearchEnabled = true;
			}
			// One manager per target folder; an existing entry is reused rather than created and
			// registered again.
			if (!downloadingTorrents.TryGetValue (localFile, out manager)) {
				manager = new TorrentManager (torrent, localFile, new TorrentSettings () {
					EnablePeerExchange = true
				});
				// Seeding means every piece is present, so it counts as a complete download.
				// Entering the Error state records the generic message and ends the wait.
				manager.TorrentStateChanged += (o, e) => {
					if (e.NewState == TorrentState.Seeding) {
						isFetched = true;
						return;
					}
					if (e.NewState == TorrentState.Error)
						exception = Translator.GetString (ResourceStrings.GetString (214202663));
				};
				TorrentsEngine?.Register (manager);
				manager.Start ();
				downloadingTorrents[localFile] = manager; // add to downloading torrent manager map
			}
		}
		
		double check = 0.0;
		DateTime timeout = DateTime.Now; 
		while (!isFetched && string.IsNullOrEmpty (exception) && timeout.AddSeconds (UpdateConfigAddin.Addin.UpdatesFetchTimeout) > DateTime.Now) {
			if (progressCallback != null)
				progressCallback (manager.Progress);
			// Like DownloadFile, any rise in progress restarts the stall timer.
			if (manager.Progress > check) {
				timeout = DateTime.Now;
				check = manager.Progress;
			}
			Thread.Sleep (70);
		}
		
		if (manager.Error != null)
			ErrorHandling.LogException (manager.Error.Exception);
		lock (downloadingTorrents) {
			// Flushes pending disk writes for this manager before the package file is inspected or
			// deleted.
			TorrentsEngine?.DiskManager.Flush (manager);
		}
		// The package path is the torrent path minus its fixed-length suffix, matching how
		// DownloadUpdate built the torrent path from localPath.
		string localPath = torrentUrl.Substring (0, torrentUrl.Length - 8);
		if (!isFetched) {
			// A failed or stalled torrent stops every torrent and the engine, then removes the
			// torrent file and any partial package. Delete errors are ignored.
			TorrentsDownloadCancel ();
			try {
				if (File.Exists (torrentUrl))
					File.Delete (torrentUrl);
				if (File.Exists (localPath))
					File.Delete (localPath);
			} catch (Exception) {}
			exception = Translator.GetString (ResourceStrings.GetString (214202663));
		} else {
			BusinessDomain.FeedbackProvider.TrackEvent (ResourceStrings.GetString (214203072),
								    ResourceStrings.GetString (214201829),
								    null);
			File.WriteAllText (localPath + ResourceStrings.GetString (214201850), string.Empty);
			updatesFetched?.Invoke (null, EventArgs.Empty);
		}
		return exception;
	}

	/// <summary>
	/// Stops and disposes every torrent manager, waiting up to 15 seconds each for the Stopped
	/// state and unregistering only those that reached it. It then disposes the engine so the next
	/// download creates a fresh one. Last, it aborts MonoTorrent's static main, network and disk
	/// loops.
	/// </summary>
	static void TorrentsDownloadCancel ()
	{
		lock (downloadingTorrents) {
			foreach (TorrentManager torrentMan in downloadingTorrents.Select (_ => _.Value)) {

				// Graceful stop with 15 second timeout 
				DateTime timeout = DateTime.Now.AddSeconds (15.0);
				torrentMan.Stop ();
				while (torrentMan.State != TorrentState.Stopped && DateTime.Now < timeout) 
					Thread.Sleep (50);
				
				if (torrentMan.State == TorrentState.Stopped)
					TorrentsEngine?.Unregister (torrentMan);
				torrentMan.Dispose ();
			}

			downloadingTorrents.Clear ();
			TorrentsEngine?.Dispose ();
			TorrentsEngine = null;
		}
		
		ClientEngine.MainLoop.Abort ();
		NetworkIO.MainLoop.Abort ();
		DiskManager.IOLoop.Abort ();
	}

	/// <summary>
	/// Creates a fresh DES key and IV and encrypts both with an RSA key loaded from an embedded XML
	/// string, using PKCS#1 v1.5 padding since fOAEP is false. It then encrypts the serialized form
	/// of every currently valid license with that DES key and IV.
	/// </summary>
	static void GenerateLicenseFetchKey (out byte[] challenge,
					     out byte[] password,
					     out List<byte[]> licenses)
	{
		using (DES sa = DES.Create ()) {
			sa.GenerateIV ();
			sa.GenerateKey ();
			using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider ()) {
				rsa.FromXmlString (ResourceStrings.GetString (214201734));
				challenge = rsa.Encrypt (sa.IV, false);
				password = rsa.Encrypt (sa.Key, false);
			}
			LicenseManager lm = new LicenseManager ();
			// Only licenses whose status is Valid are included. Each CreateEncryptor call yields a
			// new encryptor with the same key and IV.
			licenses = lm.GetLicenses ().Where (_ => LicenseExtensions.GetLicenseStatus (_) == LicenseStatus.Valid)
						    .Select (_ => Encryption.EncryptArray (_.Serialized, sa.CreateEncryptor ()))
						    .ToList ();
		}
	}

	/// <summary>
	/// Logs the exception and returns the generic fetch-error message. For a SOAP fault whose Actor
	/// starts with a known prefix, the rest of Actor is read as comma-separated code:challenge
	/// pairs. Every valid local license matching a pair has its file deleted, and then the license
	/// consumers are reinitialised.
	/// </summary>
	static string HandleFetchException (Exception exception)
	{
		ErrorHandling.LogException (exception);
		string result = Translator.GetString (ResourceStrings.GetString (214203113));
		SoapException soapException = exception as SoapException;
		if (soapException != null && soapException.Actor.StartsWith (ResourceStrings.GetString (214201472))) {
			// Drops a fixed number of leading characters, then splits on commas; a remainder of
			// 'A1:X9,B2:Y7' yields the pairs 'A1:X9' and 'B2:Y7'.
			string[] pairs = soapException.Actor.Substring (23)
							    .Split (new char[] { ',' });
			if (pairs.Length == 0)
				return result;
			List<License> list = new LicenseManager ().GetLicenses ().ToList ();
			foreach (string pair in pairs) {
				if (!string.IsNullOrWhiteSpace(pair)) {
					int cindex = pair.IndexOf (':');
					// A pair needs a colon that is not its last character, so 'A1:' and blank
					// entries are skipped. 'A1:X9' gives code 'A1' and challenge 'X9'.
					if (cindex >= 0 && cindex < pair.Length - 1) {
						string code = pair.Substring (0, cindex),
						       challange = pair.Substring (cindex + 1);
						foreach(License license in list.FindAll (match: _ => _.Code == code &&
										           _.ChallengeCode == challange)) {
							if (LicenseExtensions.GetLicenseStatus (license) == LicenseStatus.Valid) {
								try {
									// A failed license-file delete is ignored so the remaining
									// matches and pairs are still processed.
									File.Delete (license.FileName);
								} catch(Exception) {
								}
							}
						}
					}
				}
			}
			BusinessDomain.ReinitLicenseConsumers ();
		}
		return result;
	}

	/// <summary>
	/// True when some valid license has an updates-until date after the running version's date but
	/// before the new release date. That is, the license covered earlier updates but not this one.
	/// Example: a running build from month 3, a license covering until month 6 and a release from
	/// month 8 prompt. A license covering until month 9 does not.
	/// </summary>
	static bool NeedToDisplayDateConfirmation (DateTime newDate)
	{
		DateTime dt = newDate;
		IEnumerable<License> licenses = new LicenseManager ().GetLicenses ();
		bool result = licenses.Any (lic => LicenseExtensions.GetLicenseStatus (lic) == LicenseStatus.Valid &&
						   lic.UpdatesUntil.HasValue &&
						   lic.UpdatesUntil > BusinessDomain.ApplicationVersionDate &&
						   lic.UpdatesUntil < dt);
		return result;
	}

	/// <summary>
	/// Finds the newest downloaded package that is newer than the running version. Only files
	/// matching the platform pattern that have a flag file count, and their names must yield a
	/// four-part version. The flag file's creation time is returned as the download date. Nothing
	/// is deleted here.
	/// </summary>
	public static bool TryGetPendingUpdate (out Version version, out DateTime? date)
	{
		version = null;
		date = null;
		string pattern;
		if (PlatformHelper.Platform == PlatformTypes.Windows)
			pattern = ResourceStrings.GetString (214201534);
		else
			pattern = ResourceStrings.GetString (214201514);

		if (!Directory.Exists (StoragePaths.UpdatesFolder))
			return false;

		foreach (string file in Directory.GetFiles (StoragePaths.UpdatesFolder, pattern)) {
			string flagFile = file + ResourceStrings.GetString (214201850);
			if (!File.Exists (flagFile))
				continue;

			Version fileVersion = GetFileVersion (file);
			if (fileVersion == null || fileVersion <= BusinessDomain.ApplicationVersion)
				continue;

			if (version == null || fileVersion > version) {
				version = fileVersion;
				date = File.GetCreationTime (flagFile);
			}
		}
		return version != null;
	}

	/// <summary>
	/// Reads a four-part version from the digit runs of a file name, scanning right to left. A run
	/// is stored only when a non-digit ends it. For 'setup-1.2.3.45.exe' the runs 45, 3, 2 and 1
	/// give 1.2.3.45. A run at the very start of the name is never stored, a run too large for int
	/// is dropped, and fewer than four runs yield null.
	/// </summary>
	static Version GetFileVersion (string file)
	{
		string fileName = Path.GetFileName (file);
		StringBuilder number = new StringBuilder ();
		List<int> parts = new List<int> ();
		for (int i = fileName.Length - 1; i >= 0 && parts.Count < 4; i--) {
			if (char.IsDigit (fileName [i])) {
				number.Insert (0, fileName [i]);
			} else if (number.Length > 0) {
				int part;
				if (int.TryParse (number.ToString (), out part))
					parts.Insert (0, part);
				number = new StringBuilder ();
			}
		}
		if (parts.Count < 4)
			return null;

		return new Version (parts [0], parts [1], parts [2], parts [3]);
	}

	/// <summary>
	/// Installs the best pending package and quits. It scans the updates folder and deletes
	/// packages that lack a flag file, have no parseable version, or are older than another
	/// candidate, so only the highest version remains. If that one is not newer than the running
	/// version, it is deleted too. Otherwise, after an optional confirmation, it closes all dialogs
	/// and pages, hands the package to the platform installer and quits. Returns true only when
	/// quitting.
	/// </summary>
	public static bool InstallPendingUpdate (bool interactive)
	{
		string updateFile = string.Empty;
		Version updateVersion = null;
		string pattern;
		if (PlatformHelper.Platform == PlatformTypes.Windows)
			pattern = ResourceStrings.GetString (214201534);
		else
			pattern = ResourceStrings.GetString (214201514);

		string [] files = Directory.Exists (StoragePaths.UpdatesFolder) ?
			Directory.GetFiles (StoragePaths.UpdatesFolder, pattern) : new string [0];
		foreach (string file in files) {
			if (!File.Exists (file + ResourceStrings.GetString (214201850))) {
				DeleteFetchedFile (file);
				continue;
			}
			Version fileVersion = GetFileVersion (file);
			if (fileVersion == null) {
				DeleteFetchedFile (file);
			} else if (updateVersion != null) {
				if (fileVersion > updateVersion) {
					// A newer candidate replaces the current one, and the previous package is
					// deleted at once.
					DeleteFetchedFile (updateFile);
					updateVersion = fileVersion;
					updateFile = file;
				} else
					DeleteFetchedFile (file);
			} else {
				updateVersion = fileVersion;
				updateFile = file;
			}
		}

		if (!string.IsNullOrEmpty (updateFile)) {
			if (BusinessDomain.ApplicationVersion >= updateVersion) {
				DeleteFetchedFile (updateFile);
				return false;
			}
			if (interactive) {
				bool cancelled = false;
				ComponentHelper.Invoke (delegate {
					using (MessageYesNoRemember dialog = new MessageYesNoRemember (Translator.GetString (ResourceStrings.GetString (214203384)),
												       string.Empty,
												       string.Format (Translator.GetString (ResourceStrings.GetString (214203373)), updateFile),
												       ResourceStrings.GetString (214202465))) {
						dialog.Buttons = MessageButtons.Yes | MessageButtons.No;
						dialog.SetAutoPress (MessageButtons.Yes, 30, Gtk.ResponseType.Yes);
						// Only a Yes response proceeds; any other answer leaves the package in
						// place for a later start.
						cancelled = (int) dialog.Run () != (int) Gtk.ResponseType.Yes;
					}
				}, false, true);
				if (cancelled)
					return false;
			}

			// Everything open is closed before the installer runs, because the application quits
			// right after.
			ComponentHelper.CloseAllDialogs ();
			PresentationDomain.ForceCloseAllPages (true);
			try {
				switch (PlatformHelper.Platform) {
				case PlatformTypes.Windows:
					RunWindowsInstaller (updateFile);
					break;
				case PlatformTypes.Unix:
					CreateUnixUpdateCallbackBat (updateFile);
					break;
				case PlatformTypes.macOS:
					// A false result means the prompt script gave no answer. The method then warns
					// when interactive, opens the downloads page (or the company site if no
					// downloads page is set), and returns without quitting.
					bool methodSuccess = CreateMacUpdateCallbackBat (updateFile);
					if (!methodSuccess) {
						if (interactive) {
							ComponentHelper.Invoke (delegate {
								MessageError.ShowDialog (Translator.GetString (ResourceStrings.GetString (214203928)),
											 ErrorSeverity.Warning);
							}, false, true);
						}
						ComponentHelper.OpenUrlInBrowser (string.IsNullOrWhiteSpace (DataHelper.DownloadsPage) ?
										  DataHelper.CompanyWebSite : DataHelper.DownloadsPage);
						return false;
					}
					break;
				}
			} catch (Exception exception) {
				ErrorHandling.LogException (exception);
				DeleteFetchedFile (updateFile);
			}

			PresentationDomain.Quit (true);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Deletes a package and its side files: the flag file, and the companion torrent file. A
	/// further side file is checked only when that companion existed. Errors are logged, not
	/// thrown, and a null or blank path does nothing.
	/// </summary>
	static void DeleteFetchedFile (string file)
	{
		if (string.IsNullOrWhiteSpace (file))
			return;

		try {
			File.Delete (file);
			if (File.Exists (file + ResourceStrings.GetString (214201850)))
				File.Delete (file + ResourceStrings.GetString (214201850));
			if (File.Exists (file + ResourceStrings.GetString (214201646))) {
				File.Delete (file + ResourceStrings.GetString (214201646));
				if (File.Exists (file + ResourceStrings.GetString (214202201)))
					File.Delete (file + ResourceStrings.GetString (214202201));
			}
		} catch (Exception exception) {
			ErrorHandling.LogException (exception);
		}
	}

	static void RunWindowsInstaller (string fileToRun)
	{
		// Launches the downloaded package itself with a fixed argument string.
		PlatformHelper.RunApplication (fileToRun, ResourceStrings.GetString (214202188), false, null, null, false);
	}

	/// <summary>
	/// Unix install: extracts the package and takes the application root as three directory levels
	/// above AppFolder, with a backup folder name made by string replacement. It writes a shell
	/// script built from embedded fragments and these paths, plus a launcher for it, runs the
	/// launcher and waits for it. Any exception is logged and rethrown, so InstallPendingUpdate
	/// deletes the package.
	/// </summary>
	static void CreateUnixUpdateCallbackBat (string fileToRun)
	{
		try {
			string extractedFolder = ExtractUpdate (fileToRun);
			string appFolder = Path.GetDirectoryName (Path.GetDirectoryName (Path.GetDirectoryName (StoragePaths.AppFolder)));
			string appName = Path.GetFileName (appFolder);
			string backupFolder = appFolder.Replace (ResourceStrings.GetString (214202234), ResourceStrings.GetString (214202213));
			ErrorHandling.LogError (ResourceStrings.GetString (214202132) + appFolder, ErrorSeverity.None);

			string scriptFile = ResourceStrings.GetString (214202148);
			string script = ResourceStrings.GetString (214202305) + extractedFolder
				+ ResourceStrings.GetString (214201949) + extractedFolder
				+ ResourceStrings.GetString (214201960) + extractedFolder
				+ ResourceStrings.GetString (214201858) + extractedFolder
				+ ResourceStrings.GetString (214190164) + appName
				+ ResourceStrings.GetString (214202037) + extractedFolder
				+ ResourceStrings.GetString (214190164) + appName
				+ ResourceStrings.GetString (214200664) + extractedFolder
				+ ResourceStrings.GetString (214190164) + appName
				+ ResourceStrings.GetString (214200595) + backupFolder
				+ ResourceStrings.GetString (214200621) + appFolder
				+ ResourceStrings.GetString (214200781) + backupFolder
				+ ResourceStrings.GetString (214200823) + extractedFolder
				+ ResourceStrings.GetString (214190164) + appName
				+ ResourceStrings.GetString (214200781) + appFolder
				+ ResourceStrings.GetString (214200371) + extractedFolder
				+ ResourceStrings.GetString (214190164) + appName
				+ ResourceStrings.GetString (214200781) + appFolder
				+ ResourceStrings.GetString (214200560) + appFolder
				+ ResourceStrings.GetString (214201207) + backupFolder
				+ ResourceStrings.GetString (214200781) + appFolder
				+ ResourceStrings.GetString (214201104) + appFolder
				+ ResourceStrings.GetString (214201123) + extractedFolder
				+ ResourceStrings.GetString (214201284) + extractedFolder
				+ ResourceStrings.GetString (214201232) + extractedFolder
				+ ResourceStrings.GetString (214201227) + backupFolder
				+ ResourceStrings.GetString (214200898) + extractedFolder
				+ ResourceStrings.GetString (214200948) + appFolder
				+ ResourceStrings.GetString (214200932) + scriptFile
				+ ResourceStrings.GetString (214200871);
			// After a fragment replacement, carriage returns are converted to line feeds so the
			// script has Unix line endings.
			File.WriteAllText (scriptFile, script.Replace (ResourceStrings.GetString (214201075), ResourceStrings.GetString (214191548)).Replace ('\r', '\n'));
			PlatformHelper.RunApplication (ResourceStrings.GetString (214201084),
						       ResourceStrings.GetString (214201069) + scriptFile + ResourceStrings.GetString (214188092),
						       false, null, null, true);

			string launcherFile = ResourceStrings.GetString (214200984);
			string launcher = ResourceStrings.GetString (214201015) + scriptFile + ResourceStrings.GetString (214199644);
			File.WriteAllText (launcherFile, launcher.Replace (ResourceStrings.GetString (214201075), ResourceStrings.GetString (214191548)).Replace ('\r', '\n'));
			PlatformHelper.RunApplication (ResourceStrings.GetString (214201084),
						       ResourceStrings.GetString (214201069) + launcherFile + ResourceStrings.GetString (214188092),
						       false, null, null, true);

			var proc = new Process {
				StartInfo = new ProcessStartInfo {
					FileName = ResourceStrings.GetString (214199672),
					Arguments = launcherFile,
					UseShellExecute = false,
					CreateNoWindow = true
				}
			};
			proc.Start ();
			// Waits for the launcher to exit before logging completion and returning to the
			// caller, which then quits.
			proc.WaitForExit ();
			ErrorHandling.LogError (ResourceStrings.GetString (214199656), ErrorSeverity.None);
		} catch (Exception exception) {
			ErrorHandling.LogException (exception);
			throw;
		}
	}

	/// <summary>
	/// macOS install: runs a prompt script and uses its trimmed output as an input to the final run
	/// script; empty output returns false with nothing extracted. Otherwise it extracts the
	/// package, writes a copy script holding the escaped app and extracted folders, and starts a
	/// run script. That script receives the response, the copy script, the app folder and the entry
	/// file.
	/// </summary>
	static bool CreateMacUpdateCallbackBat (string fileToRun)
	{
		string promptScript = WriteTempScript (ResourceStrings.GetString (214199600),
						       new string [] { string.Format (Translator.GetString (ResourceStrings.GetString (214199493)), DataHelper.ProductName) });
		StringBuilder output = new StringBuilder ();
		PlatformHelper.RunApplication (ResourceStrings.GetString (214199443), promptScript, false, string.Empty, output, true);
		string response = output.ToString ().Trim ();
		if (string.IsNullOrWhiteSpace (response))
			return false;

		string extractedFolder = ExtractUpdate (fileToRun);
		string copyScript = WriteTempScript (ResourceStrings.GetString (214199452),
						     new string [] { EscapePath (StoragePaths.AppFolder), EscapePath (extractedFolder) });
		string runScript = WriteTempScript (ResourceStrings.GetString (214200213),
						    new string [] { response, EscapePath (copyScript), StoragePaths.AppFolder, StoragePaths.AppEntryFile });
		PlatformHelper.RunApplication (ResourceStrings.GetString (214199443), runScript, false, string.Empty, null, false);
		return true;
	}

	/// <summary>
	/// Writes a template to a new temporary file after removing a marker string and filling {0},
	/// {1} and so on with the arguments through string.Format, so literal braces in a template must
	/// be doubled. Returns the temp file path.
	/// </summary>
	static string WriteTempScript (string template, string [] arguments)
	{
		string tempFile = Path.GetTempFileName ();
		string contents = template.Replace (ResourceStrings.GetString (214199927), string.Empty);
		File.WriteAllText (tempFile, string.Format (contents, (object []) arguments));
		return tempFile;
	}

	static string EscapePath (string path)
	{
		// Applies one string replacement to a path before it is substituted into a script
		// template.
		return path.Replace (ResourceStrings.GetString (214190479), ResourceStrings.GetString (214188293));
	}

	/// <summary>
	/// Extracts the zip package into a temp folder named after the package without its extension
	/// and returns that folder. Any earlier folder of that name is deleted first, so stale files
	/// from a previous extraction do not remain.
	/// </summary>
	static string ExtractUpdate (string updateFile)
	{
		ErrorHandling.LogError (ResourceStrings.GetString (214199935) + updateFile, ErrorSeverity.None);
		string targetFolder = Path.Combine (Path.GetTempPath (), Path.GetFileNameWithoutExtension (updateFile));
		if (Directory.Exists (targetFolder))
			Directory.Delete (targetFolder, true);

		Directory.CreateDirectory (targetFolder);
		ErrorHandling.LogError (ResourceStrings.GetString (214199835) + targetFolder, ErrorSeverity.None);

		string fullTargetFolder = Path.GetFullPath (targetFolder);
		// The prefix ends with a separator, so a sibling such as '/tmp/pkg2' does not pass a
		// prefix test against '/tmp/pkg'.
		string targetPrefix = fullTargetFolder.EndsWith (Path.DirectorySeparatorChar.ToString (), StringComparison.Ordinal) ?
			fullTargetFolder : fullTargetFolder + Path.DirectorySeparatorChar;

		int extractedFiles = 0;
		ZipFile zipFile = new ZipFile (updateFile);
		foreach (ZipEntry entry in zipFile) {
			// Each entry is resolved to an absolute path and must lie under the target folder or
			// be the folder itself. Otherwise extraction stops with InvalidDataException; an entry
			// named '../x' resolves outside and throws.
			string entryPath = Path.GetFullPath (Path.Combine (targetFolder, entry.Name));
			if (!entryPath.StartsWith (targetPrefix, StringComparison.Ordinal) &&
			    !string.Equals (entryPath, fullTargetFolder, StringComparison.Ordinal))
				throw new InvalidDataException ("Archive entry is outside of the extraction folder: " + entry.Name);
			if (entry.IsDirectory) {
				Directory.CreateDirectory (entryPath);
			} else {
				// Each file is copied through a 4 KB buffer. Directory entries are created but not
				// counted in extractedFiles.
				byte [] buffer = new byte [4096];
				Stream input = zipFile.GetInputStream (entry);
				using (FileStream output = File.Create (entryPath))
					StreamUtils.Copy (input, output, buffer);
				extractedFiles++;
			}
		}
		ErrorHandling.LogError (string.Format (ResourceStrings.GetString (214199845), extractedFiles, targetFolder), ErrorSeverity.None);
		return targetFolder;
	}
}
