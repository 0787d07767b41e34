/*
 * Runs one background thread that repeatedly loads active export tasks matching the configured
 * payment id, uploads each task's XML payload over FTP, and writes the outcome back into the
 * task's stored JSON. StartUploader sets the shared static connection settings and starts the
 * thread, WakeUploader cuts its current wait short, and StopUploader ends it. Retry count, last
 * attempt and last error live in the serialized payload, so backoff carries over between passes
 * and restarts.
 */
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;

internal static class FtpUploadQueue
{
	private static string host;
	private static int port;
	private static string username;
	private static string password;
	private static string path;
	private static string paymentId;
	private static Thread worker;
	private static volatile bool stop;
	private static AutoResetEvent signal;
	private static readonly object lockObj = new object();
	/// <summary>
	/// Backoff in seconds, indexed by RetryCount - 1 and capped at the last entry: retry 1 waits 5
	/// s, retry 2 waits 30 s, retry 5 and later wait 3600 s.
	/// </summary>
	private static readonly int[] retrySeconds = { 5, 30, 300, 1800, 3600 };

	public static void StartUploader(string h, int p, string u, string pw, string wrkDir, string pmtId)
	{
		lock (lockObj)
		{
			// A second call while the thread is alive is ignored, so settings never change under a
			// running worker.
			if (worker != null && worker.IsAlive)
				return;

			host = h;
			port = p;
			username = u;
			password = pw;
			// Normalizes the directory to start and end with a slash: null becomes "/", and "out"
			// becomes "/out/".
			path = wrkDir ?? @"/";
			paymentId = pmtId;
			if (!path.StartsWith(@"/")) path = @"/" + path;
			if (!path.EndsWith(@"/")) path += @"/";

			stop = false;
			// Created signaled, so the first wait after the initial pass returns at once.
			signal = new AutoResetEvent(true);
			worker = new Thread(Run) { IsBackground = true };
			worker.Start();
		}
	}

	public static void StopUploader()
	{
		stop = true;
		signal?.Set();
		if (worker != null && worker.IsAlive)
			worker.Join(5000);
		signal?.Dispose();
		signal = null;
	}

	public static void WakeUploader()
	{
		signal?.Set();
	}

	private static void Run()
	{
		while (!stop)
		{
			try
			{
				List<OperationProperty> tasks = OperationProperty.GetAll(
					key: @"tz_forex_export", stringValueContains: paymentId, status: OperationProperty.StatusType.Active
				);
				bool hasPending = false;
				foreach (OperationProperty task in tasks)
				{
					if (stop) break;
					// ProcessTask returns true only after a connection-level failure; the pass
					// then stops and the loop waits up to ten minutes instead of five seconds.
					if (ProcessTask(task))
					{
						hasPending = true;
						break;
					}
				}
				if (hasPending)
				{
					signal?.WaitOne(10 * 60 * 1000);
					continue;
				}
			}
			catch (Exception ex)
			{
				ErrorHandling.LogException(ex, null, ErrorSeverity.Warning);
			}

			signal?.WaitOne(5 * 1000);
		}
	}

	private static bool ProcessTask(OperationProperty task)
	{
		PendingSubmission payload;
		try
		{
			payload = JsonConvert.DeserializeObject<PendingSubmission>(task.StringValue);
			if (payload == null)
				return false;

			if (payload.LastAttempt.HasValue)
			{
				// A renamed task has RetryCount 0, so the index is -1 and it is retried without
				// delay.
				int delayIndex = Math.Min(payload.RetryCount - 1, retrySeconds.Length - 1);
				if (delayIndex >= 0)
				{
					int delay = retrySeconds[delayIndex];
					if (DateTime.Now < payload.LastAttempt.Value.AddSeconds(delay))
						return false;
				}
			}

			bool uploaded = Upload(payload, out bool fileExists, out bool connectionError);
			payload.LastAttempt = DateTime.Now;

			if (uploaded)
			{
				task.Status = OperationProperty.StatusType.Completed;
				ErrorHandling.LogApplicationLogAndError(
					$@"FTP-колбэк удалён задачей по условиям в конечном состоянии. ФайлНов: {payload.FileName}",
					ErrorSeverity.Information
				);
			}
			else if (fileExists)
			{
				// Upload reported a name clash, so the task keeps its content under a name shifted
				// forward in time and starts its retries over.
				string newName = TryFindAlternateFilename(payload.FileName);
				if (newName != null)
				{
					payload.FileName = newName;
					payload.RetryCount = 0;
					payload.LastError = null;
					ErrorHandling.LogApplicationLogAndError(
						$@"FTP-колбэк: файл существует, повтор с: {newName}",
						ErrorSeverity.Information
					);
				}
				else
				{
					task.Status = OperationProperty.StatusType.Deleted;
					ErrorHandling.LogApplicationLogAndError(
						$@"FTP-колбэк: не удалось найти альтернативное имя, задача удалена. ФайлНов: {payload.FileName}",
						ErrorSeverity.Warning
					);
				}
			}
			else
			{
				payload.RetryCount++;
				// The hundredth failed attempt deletes the task.
				if (payload.RetryCount >= 100)
				{
					task.Status = OperationProperty.StatusType.Deleted;
					ErrorHandling.LogApplicationLogAndError(
						$@"FTP-колбэк: максимум 100 попыток, задача удалена. ФайлНов: {payload.FileName}",
						ErrorSeverity.Warning
					);
				}
				else
				{
					int delayIndex = Math.Min(payload.RetryCount - 1, retrySeconds.Length - 1);
					int delar = retrySeconds[delayIndex];
					ErrorHandling.LogApplicationLogAndError(
						$@"FTP-колбэк: повтор {payload.RetryCount} через {delar}с. ФайлНов: {payload.FileName}",
						ErrorSeverity.Warning
					);
				}
			}

			// State is persisted after every attempt, whatever the outcome, so retry counts and
			// renames carry over to later passes.
			task.StringValue = JsonConvert.SerializeObject(payload);
			task.CommitChanges();
			return connectionError;
		}
		catch (Exception ex)
		{
			ErrorHandling.LogException(ex, null, ErrorSeverity.Warning);
			return false;
		}
	}

	private static bool Upload(PendingSubmission payload, out bool fileExists, out bool connectionError)
	{
		fileExists = false;
		connectionError = false;

		try
		{
			FtpWebRequest req = (FtpWebRequest)WebRequest.Create(
				new Uri($@"ftp://{host}:{port}{path}{payload.FileName}"));
			req.Method = WebRequestMethods.Ftp.UploadFile;
			req.Credentials = new NetworkCredential(username, password);
			req.UseBinary = true;
			req.UsePassive = true;
			req.EnableSsl = false;
			req.Timeout = 60 * 1000; // 60 сек

			// The XML is sent as UTF-8 bytes, and ContentLength must match the byte count, not the
			// character count.
			byte[] bytes = Encoding.UTF8.GetBytes(payload.XmlContent);
			req.ContentLength = bytes.Length;

			using (Stream stream = req.GetRequestStream())
				stream.Write(bytes, 0, bytes.Length);

			using (FtpWebResponse response = (FtpWebResponse)req.GetResponse())
			{
				ErrorHandling.LogApplicationLogAndError(
					$@"FTP-колбэк загружен: {response.StatusCode} {response.StatusDescription}",
					ErrorSeverity.Information
				);

				return response.StatusCode.IsIn(FtpStatusCode.ClosingData, FtpStatusCode.FileActionOK);
			}
		}
		catch (WebException wex)
		{
			FtpWebResponse response = wex.Response as FtpWebResponse;
			// FTP reply ActionNotTakenFileUnavailable is what the caller treats as the target name
			// being taken.
			fileExists = response?.StatusCode == FtpStatusCode.ActionNotTakenFileUnavailable;
			// Only connect, DNS and timeout failures make the worker back off for ten minutes;
			// other FTP errors follow the per-task retry schedule.
			connectionError =
				wex.Status == WebExceptionStatus.ConnectFailure ||
				wex.Status == WebExceptionStatus.NameResolutionFailure ||
				wex.Status == WebExceptionStatus.Timeout;
			string statusCode = response?.StatusCode.ToString() ?? @"SYSTEM";
			string description = response?.StatusDescription ?? wex.Message;
			payload.LastError = statusCode + @": " + description;

			ErrorHandling.LogApplicationLogAndError(
				@"Ошибка FTP-колбэка: " + statusCode + @" - " + description,
				ErrorSeverity.Warning
			);
			return false;
		}
		catch (Exception ex)
		{
			payload.LastError = ex.Message;
			// Any exception other than a WebException is also treated as a connection problem.
			connectionError = true;

			ErrorHandling.LogException(ex, null, ErrorSeverity.Warning);
			return false;
		}
	}

	private static string TryFindAlternateFilename(string currentFileName)
	{
		// Accepts only names ending in _yyyyMMdd_HHmmss.xml; anything else yields null and the
		// task is deleted.
		Match m = Regex.Match(currentFileName, @"^(.+)_(\d{8})_(\d{6})\.xml$");
		if (!m.Success)
			return null;

		string prefix = m.Groups[1].Value;
		string datePart = m.Groups[2].Value;
		string timePart = m.Groups[3].Value;
		if (!DateTime.TryParseExact(datePart + timePart, @"yyyyMMddHHmmss",
			System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime original))
			return null;

		// Tries each minute after the embedded timestamp, up to 1440 minutes (one day), and
		// returns the first name that no stored task of any status already contains.
		for (int i = 1; i <= 24 * 60; i++)
		{
			DateTime newTime = original.AddMinutes(i);
			string newFileName = $@"{prefix}_{newTime:yyyyMMdd}_{newTime:HHmmss}.xml";
			bool exists = OperationProperty.GetAll(
				key: @"tz_forex_export", stringValueContains: newFileName
			).Count > 0;
			if (!exists)
				return newFileName;
		}

		return null;
	}
}
