/*
 * Supplies a status-bar button, registered as an add-in extension, that shows the current
 * synchronization state. The widget is built lazily on first access. GetWidget creates the button
 * with an icon, a label and a spinner, makes a click start a manager operation, and subscribes to
 * SyncManager state changes. Each change calls Refresh(true), which reads the state and its detail
 * object and picks a background colour. It then sets the label, tooltip and spinner inside a
 * delegate passed to ComponentHelper.Invoke. Two flags carry progress information from one refresh
 * to the next.
 */
using System;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Sync.Common;

[global::Mono.Addins.Extension("/Warehouse/Presentation/StatusWidget")]
internal sealed class StatusWidget : Warehouse.Presentation.Widgets.IStatusWidget
{
	private Gtk.Widget _widget;
	private Gtk.Button _btnConnection;
	private Gtk.Label _lblStatus;
	private StatusIndicator _spinner;
	/// <summary>
	/// _isCyclicProgress flips on every progress update that carries a double and is passed to the
	/// spinner each time. _isInProgress is set once the download spinner has been shown, so later
	/// Downloading or Merging events skip the spinner update.
	/// </summary>
	private bool _isCyclicProgress;
	private bool _isInProgress;
	#region Properties
	public int Order
	{
		get { return 10; }
	}
	/// <summary>
	/// Because the widget is cached, GetWidget and its state-change subscription run only once.
	/// Refresh is never triggered by SyncManager until something reads Widget.
	/// </summary>
	public Gtk.Widget Widget { get { return _widget ?? (_widget = GetWidget()); } }
	#endregion
	#region Methods
	private static readonly ColorD _disconnectedColor = new ColorD(0.7058823529411765, 0.7058823529411765, 0.7058823529411765, 1);
	private static readonly ColorD _updatingColor = new ColorD(1, 0.6470588235294118, 0, 1);
	private static readonly ColorD _successColor = new ColorD(0.4235294117647059, 0.8862745098039215, 0.4235294117647059, 1);
	private Gtk.Widget GetWidget()
	{
		var img = FormHelper.LoadLocalImage("img-status");
		_lblStatus = new Gtk.Label();
		_spinner = new StatusIndicator { WidthRequest = 16, HeightRequest = 16 };
		var hb = new Gtk.HBox { Spacing = 3 };
		hb.PackStart(img, false, false, 0);
		hb.PackStart(_lblStatus, false, false, 0);
		hb.PackStart(_spinner, false, false, 0);

		_btnConnection = new Gtk.Button { Relief = Gtk.ReliefStyle.None };
		_btnConnection.Add(hb);
		_btnConnection.ShowAll();
		_btnConnection.Clicked += (sender, args) => ClientSessionHelper.TryManagerOperation(true, false);

		// Subscribing only after the controls exist matters because Refresh uses _lblStatus,
		// _spinner and _btnConnection, which are null before this point.
		SyncManager.AddStateChangedHandler(Instance_MessageReceived);
		return _btnConnection;
	}
	private void Instance_MessageReceived(object sender, EventArgs e)
	{
		Refresh(true);
	}
	public void Refresh(bool silent)
	{
		var sm = SyncManager.GetState();
		var info = SyncManager.GetStateDetail();

		// bg is black for the four settled states and otherwise depends on how recently the
		// database was updated. It is used as the label colour only for some states.
		ColorD bg;
		switch (sm)
		{
			case SyncState.Saving_SynchronizationStatus:
			case SyncState.Finished:
			case SyncState.Starting:
			case SyncState.Started:
				bg = Colors.Black;
				break;
			default:
				bg = GetDatabaseConnectionColor(silent);
				break;
		}

		ComponentHelper.Invoke(() =>
		{
			// With no database connected, nothing is updated and the label keeps its previous
			// text.
			if (!BusinessDomain.IsDatabaseConnected)
				return;
			try
			{
				var text = string.Empty;
				var c = Colors.Black;

				// Reset to 5000 on every call; the progress states raise it to 40000.
				_spinner.SetHideDelay(5000);

				switch (sm)
				{
					case SyncState.Saving_SynchronizationStatus:
					case SyncState.Finished:
					case SyncState.Starting:
					case SyncState.Started:
						text = Translator.GetString("Local data is up-to-date");
						_btnConnection.TooltipText = Translator.GetString("Local data is up-to-date. Click here to change the settings.");
						_spinner.Update(_disconnectedColor, 100, null);
						_isInProgress = false;
						break;
					case SyncState.Initialized:
						text = Translator.GetString("Updating local data");
						_btnConnection.TooltipText = Translator.GetString("Downloading essential data from the cloud to update local data.");
						_spinner.Update(_updatingColor, 100, null);
						_isInProgress = false;
						break;
					case SyncState.Retry:
						text = Translator.GetString("Retrying to update local data");
						_btnConnection.TooltipText = Translator.GetString("Downloading essential data from the cloud to retry updating local data.");
						_spinner.Update(_updatingColor, 100, null);
						_isInProgress = false;
						break;
					case SyncState.Downloading:
					case SyncState.Downloaded:
					case SyncState.Merging:
						// A null detail becomes an empty string. Label text is set only for
						// "Saving" and "Sorting", so other details leave the label unchanged.
						var str = (info ?? string.Empty).ToString();
						if (str == "Saving" || str == "Sorting")
						{
							c = bg;
							text = Translator.GetString("Updating local data");
						}
						_btnConnection.TooltipText = Translator.GetString("Downloading essential data from the cloud to update local data.");
						if (SyncManager.IsRunning())
							_btnConnection.TooltipText += ". " + Translator.GetString("Type: TestData");
						// Once _isInProgress is set, repeated download or merge events stop here
						// and only update the tooltip. The exception is "Sorting", which always
						// continues to the user check.
						if (_isInProgress && str != "Sorting")
							break;
						_spinner.Update(_successColor, 100, null);
						_isInProgress = true;
						// On "Sorting", a saved logged-in user that can no longer be loaded by id
						// triggers a second queued Invoke. It closes all dialogs and pages and
						// switches user if the current user is still saved.
						if (str == "Sorting")
						{
							var user = BusinessDomain.LoggedInUser;
							if (user.IsSaved && User.GetById(user.Id) == null)
								// Deleted or has been cleared
								ComponentHelper.Invoke(() =>
								{
									ComponentHelper.CloseAllDialogs(null);
									PresentationDomain.ForceCloseAllPages(false);
									if (BusinessDomain.LoggedInUser.IsSaved)
										PresentationDomain.ChangeUser();
								}, false, false);
						}
						break;
					case SyncState.DownloadUpdating:
						// A detail that is not a double leaves text empty, so the label and
						// spinner keep their previous values.
						if (info is double)
						{
							text = Translator.GetString("Downloading updates");
							_btnConnection.TooltipText = Translator.GetString("Downloading updates from the cloud to keep local data up-to-date.");
							_spinner.SetHideDelay(40000);
							_spinner.Update(_successColor, (double)info, _isCyclicProgress);
							_isCyclicProgress = !_isCyclicProgress;
						}
						break;
					case SyncState.UploadUpdating:
						if (info is double)
						{
							text = Translator.GetString("Uploading updates");
							_btnConnection.TooltipText = Translator.GetString("Uploading updates to the cloud to keep on-line data up-to-date.");
							_spinner.SetHideDelay(40000);
							_spinner.Update(_updatingColor, (double)info, _isCyclicProgress);
							_isCyclicProgress = !_isCyclicProgress;
						}
						break;
					case SyncState.UploadChanges:
						if (info is double)
						{
							c = bg;
							text = Translator.GetString("Sending changes");
							_btnConnection.TooltipText = string.Empty;
							_spinner.SetHideDelay(40000);
							_spinner.Update(Colors.Blue, (double)info, _isCyclicProgress);
							_isCyclicProgress = !_isCyclicProgress;
							// Only this progress state clears _isInProgress; DownloadUpdating and
							// UploadUpdating leave it as it is.
							_isInProgress = false;
						}
						break;
					case SyncState.WaitingUpdate:
						c = bg;
						text = Translator.GetString("Update waiting");
						_btnConnection.TooltipText = Translator.GetString("Updates are available, waiting for download to start. Click here to change the settings.");
						_spinner.Update(_updatingColor, 100, null);
						_isInProgress = false;
						break;
					case SyncState.Rejected:
						c = Colors.Red;
						text = Translator.GetString("Update rejected");
						_btnConnection.TooltipText = Translator.GetString("Updates are currently being rejected for testing purposes.");
						_spinner.Update(_updatingColor, 100, null);
						_isInProgress = false;
						break;
					case SyncState.UpdateNotAllowed:
						c = Colors.Red;
						text = Translator.GetString("Update not allowed");
						_btnConnection.TooltipText = string.Format(Translator.GetString("{0} has a new version available, but this machine is not configured to receive them."), DataHelper.ProductName);
						_spinner.Update(_updatingColor, 100, null);
						_isInProgress = false;
						break;
					case SyncState.NewVersionAvailable:
						c = bg;
						text = Translator.GetString("Update waiting");
						_btnConnection.TooltipText = string.Format(Translator.GetString("A new version of {0} is available. Click here to change the settings."), DataHelper.ProductName);
						_spinner.Update(_successColor, 100, null);
						_isInProgress = false;
						break;
					case SyncState.Error:
						c = Colors.Red;
						text = Translator.GetString("Some error occurred");
						_spinner.Update(Colors.Red, 100, null);
						_isInProgress = false;
						// A non-string detail falls to the default tooltip. "DatabaseNotFound"
						// also replaces the label text.
						switch (info as string)
						{
							case "NewWarehouseVersionAvailable":
								_btnConnection.TooltipText = Translator.GetString("New version available, click here to Edit > Settings to start update");
								break;
							case "E-NC-RESOLVE":
							case "E-NC-TIMEOUT":
								_btnConnection.TooltipText = Translator.GetString("Cannot connect to the server. Please check the network connection.");
								break;
							case "ServerDatabaseMaxSizeReached":
								_btnConnection.TooltipText = Translator.GetString("The maximum database size on the server has been reached.\nPlease free up some space or increase the size as per-site settings.");
								break;
							case "DatabaseNotFound":
								text = Translator.GetString("Database not found");
								_btnConnection.TooltipText = string.Format(Translator.GetString("Please click here to log out from ZenneTor, close all other {0} instances and delete local backups and logout from ZenneTor again"), DataHelper.ProductName);
								break;
							default:
								_btnConnection.TooltipText = Translator.GetString("Click here to change the settings.");
								break;
						}
						break;
				}

				// Empty text leaves the label's previous markup in place, for example for
				// Downloading with a detail other than "Saving" or "Sorting".
				if (!string.IsNullOrWhiteSpace(text))
					_lblStatus.SetMarkup(new PangoStyle { Text = text, Color = c });
			}
			catch (Exception)
			{
			}
		}, false, false);
	}

	/// <summary>
	/// When silent is false the span is zero, so the result is always green or blue. Otherwise the
	/// age of the last database update decides: under 5 minutes gives green, or blue while sync
	/// runs; over 7 days gives red; over 1 day gives dark orange; anything else gives black. For
	/// example, 3 days gives dark orange and 2 hours gives black.
	/// </summary>
	private static ColorD GetDatabaseConnectionColor(bool silent)
	{
		var span = silent ? (BusinessDomain.Now - BusinessDomain.GetDatabaseLastUpdate()) : TimeSpan.Zero;
		if (span.TotalMinutes < 5)
			return (!SyncManager.IsRunning()) ? Colors.Green : Colors.Blue;
		if (span.TotalDays > 7)
			return Colors.Red;
		if (span.TotalDays > 1)
			return Colors.DarkOrange;
		return Colors.Black;
	}
	#endregion
}
