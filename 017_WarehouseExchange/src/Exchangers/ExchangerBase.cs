/*
 * Provides the shared base for the exchangers: abstract identity and file properties, overridable
 * defaults for the UI and capability flags, a trial license warning shown at most once, and the
 * post-export step. Subclasses write their output file first and then pass its path to
 * ProcessExportedFiles, which sends any email before opening or deleting the files.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Warehouse.Business;
using Warehouse.Business.Exchange;
using Warehouse.Business.Licensing;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Licensing;

namespace Warehouse.Exchange.Exchangers
{
	abstract class ExchangerBase : IDataExchanger
	{
		/// <summary>
		/// Static, so it is shared by every exchanger and the warning appears once until
		/// SuppressLicenseLimitationWarning resets it to false.
		/// </summary>
		static bool licenseWarningDisplayed;

		protected ExchangerBase ()
		{
		}

		public abstract string ExchangeId { get; }
		public abstract string ExchangeType { get; }
		public abstract string[] FileMasks { get; }
		public abstract string DefaultFileExtension { get; }

		public virtual string DefaultFileName { get { return null; } }
		public virtual bool IsAvailable { get { return true; } }
		public virtual bool UsesFile { get { return true; } }
		public virtual bool UsesFolder { get { return false; } }
		public virtual bool AllowExportedFileOpen { get { return true; } }
		public virtual bool AllowFileFormat { get { return true; } }
		public virtual bool UsesEmail { get { return true; } }
		public virtual bool UsesEmailMessage { get { return true; } }
		public virtual string Separator { get { return null; } }
		public virtual object GetCustomWidget (DataExchangeSet data) { return null; }
		public virtual bool SupportsType (Type type) { return true; }

		protected string TenLinesLicenseLimitationMessage {
			get {
				return string.Format (Translator.GetString ("The trial version only allows exporting {0} up to 10 lines per document."), DataHelper.ProductName) + LicenseHelper.GetLicenseLimitationWarningAddon ();
			}
		}

		/// <summary>
		/// Setting true hides the warning for the rest of the process; setting false lets the next
		/// DisplayLicenseLimitationWarning call show it again.
		/// </summary>
		internal static bool SuppressLicenseLimitationWarning {
			set {
				licenseWarningDisplayed = value;
			}
		}

		internal static void DisplayLicenseLimitationWarning ()
		{
			// A null license consumer makes the comparison false, so the warning is shown unless
			// it was already displayed.
			if (licenseWarningDisplayed || LicenseConsumer.Current?.Status == LicenseConsumerStatus.Valid) {
				return;
			}

			LicenseHelper.ShowLicenseLimitationWarning (Translator.GetString ("The trial version only allows exporting the first 10 lines of the document."));
			
			licenseWarningDisplayed = true;
		}

		protected static void ProcessExportedFiles (ExportSettings settings, params string[] files)
		{
			if (!string.IsNullOrEmpty (settings.Email)) {

				MessageProgress prg = null;
				// processHandle marks that the send finished, progressClosedHandle that the
				// progress dialog is gone so an error dialog may open, and waitForDialogHandle
				// that the outcome is settled and retry has its final value.
				var processHandle = new ManualResetEvent (false);
				var progressClosedHandle = new ManualResetEvent (true);
				var waitForDialogHandle = new AutoResetEvent (false);
				EmailResult result;
				
				bool retry;
				do {
					retry = false;
					try {
						prg = new MessageProgress (Translator.GetString ("Sending e-mail ..."), null, null, false);
						prg.Show ();

						progressClosedHandle.Reset ();
						processHandle.Reset ();

						DataHelper.FireAndForget (delegate {

							result = EmailServer.SendEmail (settings.Email, settings.EmailSubject, settings.EmailBody, settings.EmailBodyIsHtml, files);
							
							processHandle.Set ();

							if (result == EmailResult.Success) {
								waitForDialogHandle.Set ();
								return;
							}

							//Display error message
							progressClosedHandle.WaitOne ();
							// The error dialog runs on the UI thread: Yes opens the settings, a
							// Reject response sets retry so the whole send repeats, and any other
							// answer ends the loop.
							ComponentHelper.Invoke (delegate {
								Gtk.ResponseType rrt;
								switch (result) {
								case EmailResult.InvalidConfiguration:
								case EmailResult.InvalidAddress:
								case EmailResult.ConnectionFailed:
									rrt = Message.ShowDialog (Translator.GetString ("Invalid email configuration present. Do you want to check e-mail configuration?"), null, Translator.GetString ("If you answer \"Yes\" the email configuration will be open for you to check and correct. Answering \"No\" will discard the operation so you can try again later. The files will have been generated and saved."), "printing", MessageButtons.YesNo);
									break;
								default:
									rrt = Message.ShowDialog (Translator.GetString ("Error occurred while trying to send email. The files have been generated and saved. Do you want to retry?"), null, Translator.GetString ("If you select \"Yes\" the email will be generated again. Selecting \"No\" will discard the operation delivery message but the files will have been generated and saved."), "printing", MessageButtons.YesNo | MessageButtons.Cancel);
									break;
								}

								if (rrt == Gtk.ResponseType.Yes) {
									PresentationDomain.ShowSettings ();
								} else if (rrt == Gtk.ResponseType.Reject) {
									retry = true;
								}

								waitForDialogHandle.Set ();
							}, false, false);
						});

						// Pulses the progress bar every 70 ms while the background thread is still
						// sending.
						while (!processHandle.WaitOne (70)) {
							prg.PulseCallback ();
						}
					} finally {
						prg?.Dispose ();
					}

					//Send progress closed message
					progressClosedHandle.Set ();

					// Keeps the UI responsive until the error dialog closes, so retry is read only
					// after the dialog has set it.
					while (!waitForDialogHandle.WaitOne (100)) {
						ComponentHelper.ProcessUIEvents ();
					}

				} while (retry);
			}

			//Open/Delete
			if (settings.OpenFile) {
				foreach (string file in files) {
					try {
						// Each file opens in its associated application with a wait of up to one
						// second; a failure shows a warning and moves on to the next file.
						using (var proc = Process.Start (file)) {
							proc?.WaitForExit (1000);
						}
					} catch (Exception ex) {
						MessageError.ShowDialog(Translator.GetString("Cannot open the saved file."), ErrorSeverity.Warning, ex, MessageButtons.Ok);
					}
				}
			} else {
				// Files neither opened nor kept are temporary output, so they are deleted only
				// after any email has gone out.
				if (!settings.ToFile) {
					foreach (string file in files) {
						File.Delete (file);
					}
				}
			}
		}
	}
}
