/*
 * Watches an input folder for files matching a pattern, parses each one into a ForexTransaction,
 * and passes it to ForexOperationFinalizer. On success the file moves to the output folder; on
 * failure it moves to the error folder with a message file beside it. Configure must run before
 * Start, because Start reads the folders, pattern and upload settings that Configure stored. Start
 * launches a background thread running ProcessFilesLoop, a FileSystemWatcher whose Created events
 * only signal notificationEvent, and the FtpUploadQueue uploader. Stop tears these down again. The
 * loop rescans the whole folder each time it wakes, so files the watcher never reported are still
 * found within about a second.
 */
using System;
using System.IO;
using Warehouse.Business;
using Warehouse.Data;
using Warehouse.Hardware.Obrarix.Tanzania;
using Warehouse.Server;

/// <summary>
/// Registered as a Mono.Addins extension under the server path so the host can discover it.
/// </summary>
[Mono.Addins.Extension("/Warehouse/Business/Server")]
sealed class FileWatcherServer : ServerBase
{
	public override string TypeName { get { return "bureau"; } }
	public override string DisplayTypeName { get { return "Export via OBRARIX"; } }

    /// <summary>
    /// The Uses* flags and *Label captions declare which ServerParameters this server consumes, and
    /// Configure reads the same set.
    /// </summary>
    public override bool UsesInputFolder { get { return true; } }
    public override string InputFolderLabel { get { return "Input"; } }

    public override bool UsesOutputFolder { get { return true; } }
    public override string OutputFolderLabel { get { return "Output"; } }

    public override bool UsesErrorFolder { get { return true; } }
    public override string ErrorFolderLabel { get { return "Error"; } }

    public override bool UsesFilePattern { get { return true; } }
    /// <summary>
    /// Same value as the fallback Configure uses when no pattern is stored.
    /// </summary>
    public override string DefaultFilePattern { get { return "*.xml"; } }
    public override string FilePatternLabel { get { return "File mask"; } }

    public override bool UsesFtpHost { get { return true; } }
    public override string FtpHostLabel { get { return "VFD host"; } }
    public override bool MaskFtpHost { get { return true; } }

    public override bool UsesFtpPort { get { return true; } }
    public override bool MaskFtpPort { get { return true; } }

    public override bool UsesFtpCredentials { get { return true; } }
    public override string FtpUsernameLabel { get { return "VFD username"; } }
    public override string FtpPasswordLabel { get { return "VFD password"; } }

    public override bool UsesFtpPath { get { return true; } }
    public override string FtpPathLabel { get { return "VFD path"; } }
    public override bool MaskFtpPath { get { return true; } }

	public override bool UsesBureauLicenseNumber { get { return true; } }
	public override string BureauLicenseNumberLabel { get { return "VFD license"; } }

	public override string LicenseType { get { return Translator.GetString(Warehouse.Data.DataHelper.ProductName, "STANDARD - BACK OFFICE"); } }

	private System.Threading.Thread backgroundThread;
    private FileSystemWatcher watcher;
    /// <summary>
    /// Starts signalled, so the loop's first WaitOne returns at once and the first scan picks up
    /// files already waiting. AutoResetEvent resets after each wait, so several Created events
    /// between scans collapse into one rescan.
    /// </summary>
    private readonly System.Threading.AutoResetEvent notificationEvent = new System.Threading.AutoResetEvent(true);
    /// <summary>
    /// Volatile because Start and Stop write it on the caller's thread while ProcessFilesLoop reads
    /// it on the background thread.
    /// </summary>
    private volatile bool exit = false;

    private string inputFolder;
    private string outputFolder;
    private string errorFolder;
    private string filePattern;
    private string ftpHost;
    private int ftpPort;
    private string ftpUsername;
    private string ftpPassword;
    private string ftpPath;
	private string bureauLicenseNumber;

	public override void Reinit()
	{
		license = new LicenseManager().FindActiveLicense(false);
	}

    public override void Configure(ServerParametersCollection serverParameters)
    {
        inputFolder = serverParameters.Get<string>(ServerParameters.InputFolder, null);
        outputFolder = serverParameters.Get<string>(ServerParameters.OutputFolder, null);
        errorFolder = serverParameters.Get<string>(ServerParameters.ErrorFolder, null);
        filePattern = serverParameters.Get<string>(ServerParameters.FilePattern, "*.xml");
        ftpHost = serverParameters.Get<string>(ServerParameters.FtpHost, null);
        // Port defaults to 21, the standard FTP control port, when none is stored.
        ftpPort = serverParameters.Get<int>(ServerParameters.FtpPort, 21);
        ftpUsername = serverParameters.Get<string>(ServerParameters.FtpUsername, null);
        ftpPassword = serverParameters.Get<string>(ServerParameters.FtpPassword, null);
        ftpPath = serverParameters.Get<string>(ServerParameters.FtpPath, null);
		bureauLicenseNumber = serverParameters.Get<string>(ServerParameters.BureauLicenseNumber, null);
    }

    public override void Start()
    {
        // A second Start while running does nothing, so the thread and watcher are never
        // duplicated.
        if (IsRunning) return;

        try
        {
            // Failing here only sets LastError and leaves IsRunning false; nothing has been
            // started yet.
            if (string.IsNullOrEmpty(inputFolder) || !Directory.Exists(inputFolder))
            {
                LastError = Translator.GetString("Input folder does not exist.");
                return;
            }

            // A handled file leaves the input folder only by moving to the output or error folder.
            if (string.IsNullOrEmpty(outputFolder) || string.IsNullOrEmpty(errorFolder))
            {
                // When both folders are empty, the output folder is the one reported.
                LastError = Translator.GetString(string.IsNullOrEmpty(outputFolder) ? "OutputFolderIsEmpty" : "ErrorFolderIsEmpty");
                return;
            }

            if (!string.IsNullOrEmpty(outputFolder) && !Directory.Exists(outputFolder))
            {
                // The output and error folders are created on demand, unlike the input folder,
                // which must already exist.
                Directory.CreateDirectory(outputFolder);
            }

            if (!string.IsNullOrEmpty(errorFolder) && !Directory.Exists(errorFolder))
            {
                Directory.CreateDirectory(errorFolder);
            }

            // Reset before the thread starts, because an earlier Stop or failed Start leaves it
            // true and the loop would exit at once.
            exit = false;

            // A background thread does not keep the process alive at shutdown.
            backgroundThread = new System.Threading.Thread(ProcessFilesLoop)
            {
                IsBackground = true,
                Name = "Server processing incoming file"
            };
            backgroundThread.Start();

            // Only Created is subscribed. Files that arrive without raising it are still found by
            // the one-second rescan.
            watcher = new FileSystemWatcher(inputFolder, filePattern)
            {
                EnableRaisingEvents = true,
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.CreationTime
            };
            watcher.Created += FilterFolderWatcher_Created;

            // Initialize the upload queue
            var vfdSerial = RegistrationResponse.Load()?.Serial ?? string.Empty;
            // The ?. and ?? operators give an empty serial when RegistrationResponse.Load returns
            // null or has no serial.
            FtpUploadQueue.StartUploader(ftpHost, ftpPort, ftpUsername, ftpPassword, ftpPath, vfdSerial);

            // Set only after every step above has succeeded; a throw goes to the catch with
            // IsRunning still false.
            IsRunning = true;
            LastError = null;
            ErrorHandling.LogApplicationLogAndError("Server started and waiting for invoices in " + inputFolder);
        }
        catch (Exception ex)
        {
            // Tells a thread that has already started to leave its loop; StopBackgroundThread then
            // wakes it and joins it.
            exit = true;
            StopBackgroundThread();

            LastError = ex.Message;
            ErrorHandling.LogException(ex);
        }
    }

    public override void Stop()
    {
        if (!IsRunning) return;

        try
        {
            // Set first so the loop sees it at its next check while the watcher is being disposed.
            exit = true;

            if (watcher != null)
            {
                // Raising is disabled and the handler removed before Dispose, so no late Created
                // event reaches a server that is stopping.
                watcher.EnableRaisingEvents = false;
                watcher.Created -= FilterFolderWatcher_Created;
                watcher.Dispose();
                watcher = null;
            }

            StopBackgroundThread();

            FtpUploadQueue.StopUploader();

            IsRunning = false;
            ErrorHandling.LogApplicationLogAndError("Server stopped.");
        }
        catch (Exception ex)
        {
            // On failure IsRunning stays true, so Stop can be called again.
            LastError = ex.Message;
            ErrorHandling.LogException(ex);
        }
    }

    private void StopBackgroundThread()
    {
        if (backgroundThread != null)
        {
            // just to stop the WaitOne
            notificationEvent.Set();

            // wait for the background thread to finish
            backgroundThread.Join(TimeSpan.FromSeconds(10));
            // The join is capped at ten seconds. A thread still busy with a file after that leaves
            // at its next exit check, even though the reference is already dropped.
            backgroundThread = null;
        }
    }

    private void ProcessFilesLoop()
    {
        // exit is checked at the top, after each wait and between files, so a stop waits at most
        // for the file in progress.
        while (!exit)
        {
            // waits for the event, but at most one second
            notificationEvent.WaitOne(1000);

            if (exit) break;

            // An error while listing the folder, such as the input folder vanishing, is logged and
            // retried on the next wake instead of ending the thread.
            try
            {
                // process all files
                foreach (string filePath in Directory.GetFiles(inputFolder, filePattern))
                {
                    if (exit) break;

                    // The result is ignored. A file that could not be moved stays in the input
                    // folder and is tried again on the next scan.
                    ProcessFile(filePath);
                }
            }
            catch (Exception ex)
            {
                ErrorHandling.LogException(ex);
            }
        }
    }

    private void FilterFolderWatcher_Created(object sender, FileSystemEventArgs e)
    {
        // process the file in the background thread
        notificationEvent.Set();
    }

    private bool ProcessFile(string filePath)
    {
        int loadRetry;

		ForexTransaction request;

        try
        {
            // check if it still exists
            if (!File.Exists(filePath)) return false;

            ErrorHandling.LogApplicationLogAndError("Process an invoice request " + filePath);

            request = null;
            string requestError = null;
            // Up to four attempts (loadRetry 0 to 3), with a 500 ms pause before each retry. A
            // file that cannot be parsed yet gets 3 × 500 = 1500 ms in total to become readable.
            for (loadRetry = 0; loadRetry <= 3; loadRetry++)
            {
                if (loadRetry > 0)
                {
                    // requestError holds the message from the previous failed attempt.
                    ErrorHandling.LogApplicationLogAndError(string.Format("Try {0} to load '{1}', waiting {2}ms before retry", loadRetry, requestError, 500), ErrorSeverity.Warning);
                    System.Threading.Thread.Sleep(500);
                }

                request = ForexFileParser.ParseFile(filePath, out requestError);
                if (request != null)
                {
                    break;
                }
            }

            if (request == null)
            {
                // After the last failed attempt, the file goes to the error folder with the final
                // parse error, or a generic text if the parser gave none.
                return MoveToErrorFolder(filePath, requestError ?? "Unknown error");
            }

            // process the transaction
			var finalizer = new ForexOperationFinalizer(bureauLicenseNumber);
            // A new finalizer is built per file with the configured license number. A false result
            // sends the file to the error folder with the finalizer's own message.
            return finalizer.ProcessTransaction(request) ? MoveToOutputFolder(filePath) : MoveToErrorFolder(filePath, finalizer.GetLastError());
        }
        catch (Exception ex)
        {
            ErrorHandling.LogException(ex);
            // Exceptions still end with the file moved out of the input folder, so it is not
            // picked up again unless the move itself fails.
            return MoveToErrorFolder(filePath, ex.Message);
        }
    }

    private bool MoveToOutputFolder(string file)
    {
        try
        {
            // Without an output folder the file stays where it is and false is returned.
            if (string.IsNullOrEmpty(outputFolder)) return false;

            string fileName = Path.GetFileName(file);
            // The timestamp prefix keeps repeated file names apart.
            string newFile = Path.Combine(outputFolder, string.Format("{0:yyyy-MM-dd_HH.mm.ss}_{1}", DateTime.Now, fileName));
            // File.Move throws if the target exists, for example when two files with the same name
            // are handled within the same second. The catch logs it and the file stays in the
            // input folder.
            File.Move(file, newFile);
            return true;
        }
        catch (Exception exc)
        {
            ErrorHandling.LogException(exc);
            return false;
        }
    }

    private bool MoveToErrorFolder(string file, string errorMsg)
    {
        try
        {
            // Logged before the folder check, so the error is recorded even when the file cannot
            // be moved.
            ErrorHandling.LogApplicationLogAndError("Server skipped the invoice with error: " + errorMsg, ErrorSeverity.Error);
            if (string.IsNullOrEmpty(errorFolder)) return false;

            string fileName = Path.GetFileName(file);
            string newFile = Path.Combine(errorFolder, string.Format("{0:yyyy-MM-dd_HH.mm.ss}_{1}", DateTime.Now, fileName));
            File.Move(file, newFile);

            string extension = Path.GetExtension(newFile);
            // For stamp_inv.xml the message goes to stamp_inv.errorMsg.xml; a file with no
            // extension gets .txt appended instead. The text holds the error and a millisecond
            // timestamp.
            File.WriteAllText(string.IsNullOrEmpty(extension) ? newFile + ".txt" : Path.ChangeExtension(newFile, ".errorMsg" + extension),
                string.Format("Cannot process the document: {0}\r\nTime: {1:yyyy-MM-dd HH:mm:ss.fff}", errorMsg, DateTime.Now));
            return true;
        }
        catch (Exception exc)
        {
            ErrorHandling.LogException(exc);
            return false;
        }
    }
}
