/*
 * Connects the online sync sign-in flow to GTK dialogs and to GDPR privacy logging. Register
 * installs one instance as the session's adapter manager, and the base flow then calls back into
 * it for login, consent and welcome dialogs. A progress dialog travels through the flow as an
 * opaque object that each progress callback casts back to MessageProgress. LoadGdprSettings and
 * ResetGdprState hook and unhook static UI events according to the loaded privacy settings. The
 * handlers either turn a confirmed partner or user deletion into an anonymised record, or write
 * privacy log entries when sensitive data is shown or exported.
 */
using System;
using System.Linq;

using Gtk;

using Mono.Addins;

using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Sync.Common;
using Warehouse.Sync.Common.GDPR;

sealed class SyncSettingsHandler : AuthenticationFlowBase
{

	#region [ Constructors ]

	public SyncSettingsHandler() { }

	#endregion

	#region [ Methods ]

	/// <summary>
	/// Installs the logout request first, then sets the adapter manager only when none is set, so
	/// an already registered manager is kept and calling this twice does not replace it.
	/// </summary>
	public static void Register()
	{
		LogoutRequest.EnsureInstalled();

		if (ClientSessionHelper.GetAdapterManager() == null)
		{
			ClientSessionHelper.SetAdapterManager(new SyncSettingsHandler());
		}

		LimitationNoticePresenter.Register();
	}

	#region Framework Invocators

	public override bool ConfirmConsent(bool dependsOnIsLoggedIn = true, bool sign = false)
	{
		// When dependsOnIsLoggedIn is true, the loop shows the dialog again each time it closes
		// with Apply, and it ends only through a return. When it is false, one Apply result falls
		// through to return false.
		do
		{
			// If the user is not logged in, then log the user into online Warehouse services.
			if (dependsOnIsLoggedIn && !Authenticate())
			{
				return false;
			}

			BusinessDomain.FeedbackProvider.TrackEvent("Miscellaneous", "Online Warehouse", null);

			using ManageDatabasesDialog userAccountDialog = new ManageDatabasesDialog(sign);
			// Any response other than Apply ends the method with true, whether or not a database
			// was chosen.
			if ((ResponseType)userAccountDialog.Run() != ResponseType.Apply)
			{
				// The user display is refreshed after OnChangingDatabase, so later steps see the
				// newly selected database.
				if (userAccountDialog.HasSelection())
				{
					BusinessDomain.OnChangingDatabase();

					// Refresh the user display.
					PresentationDomain.ChangeUser();
				}

				// Done!
				return true;
			}
		} while (dependsOnIsLoggedIn);

		// Aborted!
		return false;
	}

	public override void ShowWelcome()
	{
		using WelcomeDialog welcomeDialog = new WelcomeDialog();
		welcomeDialog.Run();
	}

	/// <summary>
	/// On cancel both outputs are cleared and false is returned; on OK the typed text is returned
	/// as entered, including an empty string, with dontUseExistingUsers set to true.
	/// </summary>
	public override bool PromptCredentials(out string newUserName, out bool dontUseExistingUsers)
	{
		using MessageEntry messageEntry = new MessageEntry(
			Translator.GetString("New User"),
			null,
			Translator.GetString("Enter a new user name:"),
			"warehouse-verify");
		messageEntry.Buttons = MessageButtons.OkCancel;

		if ((ResponseType)messageEntry.Run() != ResponseType.Ok)
		{
			newUserName = null;
			dontUseExistingUsers = false;
			return false;
		}

		newUserName = messageEntry.Text;
		dontUseExistingUsers = true;
		return true;
	}

	/// <summary>
	/// Same contract as PromptCredentials, with a different prompt text and icon.
	/// </summary>
	public override bool PromptPin(out string newUserName, out bool dontUseExistingUsers)
	{
		using MessageEntry messageEntry = new MessageEntry(
			Translator.GetString("New User"),
			null,
			Translator.GetString("Enter the new user name:"),
			"warehouse-invite");
		messageEntry.Buttons = MessageButtons.OkCancel;

		if ((ResponseType)messageEntry.Run() != ResponseType.Ok)
		{
			newUserName = null;
			dontUseExistingUsers = false;
			return false;
		}

		newUserName = messageEntry.Text;
		dontUseExistingUsers = true;
		return true;
	}

	public override void ResetSession()
	{
		using SyncUserLoginDialog userLoginDialog = new SyncUserLoginDialog();
		userLoginDialog.Run();
	}

	/// <summary>
	/// The returned object is later passed back to the progress callbacks below, which cast it to
	/// MessageProgress, so it must come from here or from GetCurrentContext.
	/// </summary>
	public override object BeginTokenRequest()
	{
		var progress = new MessageProgress("Miscellaneous", Translator.GetString("Synchronizing..."), "warehouse-data-sync", true);
		progress.Show();
		return progress;
	}

	/// <summary>
	/// The handler ignores both of its arguments and only pulses the captured progress dialog.
	/// </summary>
	protected override EventHandler CreateCompletionHandler(object synchronizationProgress)
	{
		var progress = (MessageProgress)synchronizationProgress;
		return (_, _) => progress.PulseCallback();
	}

	public override object GetCurrentContext()
	{
		// NOTE: The splash screen must be hidden in order to successfully display the message progress dialog.
		SplashScreen.HideSplash();

		// Starts with no message or icon name, and the window icon list is set separately to the
		// sync image and the small logo.
		var progress = new MessageProgress("Miscellaneous", null, null, false);
		progress.DialogControl.IconList = new[] {
			FormHelper.LoadLocalImage("warehouse-data-sync").Pixbuf,
			FormHelper.LoadLocalImage("warehouse-small-logo").Pixbuf
		};
		progress.Show();
		return progress;
	}

	/// <summary>
	/// Disposing closes the dialog created by BeginTokenRequest or GetCurrentContext; it must not
	/// be used by any later callback.
	/// </summary>
	public override void ReleaseRequest(object modelVersionDownloadProgress)
	{
		((MessageProgress)modelVersionDownloadProgress).Dispose();
	}

	public override void OnLoggedIn(object synchronizationProgress)
	{
		((MessageProgress)synchronizationProgress).Message = Translator.GetString("Updating local environment...");
	}

	public override void OnLoginFailed(object synchronizationProgress)
	{
		((MessageProgress)synchronizationProgress).PulseCallback();
	}

	/// <summary>
	/// Each call adds another subscription, and OnRequestCancelled removes one, so the calls are
	/// expected to be paired.
	/// </summary>
	public override void OnTokenExpired(object synchronizationProgress)
	{
		((MessageProgress)synchronizationProgress).Response += HandleProgressResponse;
	}

	public override void OnRequestCancelled(object synchronizationProgress)
	{
		((MessageProgress)synchronizationProgress).Response -= HandleProgressResponse;
	}

	/// <summary>
	/// Records the local time of the dialog response as the last sync time; the response value
	/// itself is not inspected.
	/// </summary>
	private void HandleProgressResponse(object sender, EventArgs response)
	{
		SetLastSyncTime(DateTime.Now);
	}

	/// <summary>
	/// Every message goes out at Error severity, whatever its content.
	/// </summary>
	public override void ShowMessage(string message)
	{
		MessageError.ShowDialog(message, ErrorSeverity.Error);
	}

	public override IClientManagingAdapter GetClientManagingAdapter
		(IClientManagingAdapter clientManager)
	{
		// Mutates the given adapter and returns the same instance, replacing its custom handlers
		// with all ISyncCommandHandler add-in extensions at the path from the string resource.
		clientManager.CustomSyncCommandHandlers = AddinManager.GetExtensionObjects<ISyncCommandHandler>(StringResources.GetString(-1678086234)).ToArray();
		return clientManager;
	}

	/// <summary>
	/// All seven handlers are removed first, so repeated loads do not stack subscriptions. If the
	/// base load fails they stay removed; if GdprSettings is null, true is still returned with
	/// nothing hooked.
	/// </summary>
	public override bool LoadGdprSettings()
	{
		// Unhook the old events
		ChooseEditPartner.DeletingInUse -= HandleEditPartnerDeletingInUse;
		ChooseEditUser.DeletingInUse -= HandleBeforeUserDelete;
		WbpReportResult.ReportResultDisplayed -= HandleReportResultDisplayed;
		EditNewPartner.Displayed -= HandlePartnerCreatedAndDisplayed;
		ChooseOperation.Exported -= HandleOperationExported;
		WbpReportResult.ReportResultExported -= HandleReportResultExported;
		FormHelper.DataExported -= HandleDataExportedToFile;

		// Invoke base implementation
		if (!base.LoadGdprSettings())
		{
			return false;
		}

		// If the information is empty, then skip the log event registration
		if (GdprSettings != null)
		{
			// Subscribe to events, which have a desired log level
			if (GdprSettings.AllowPartnerForget)
			{
				ChooseEditPartner.DeletingInUse += HandleEditPartnerDeletingInUse;
			}

			if (GdprSettings.AllowUserForget)
			{
				ChooseEditUser.DeletingInUse += HandleBeforeUserDelete;
			}

			if (GdprSettings.LogPartnerInformationDisplayed)
			{
				WbpReportResult.ReportResultDisplayed += HandleReportResultDisplayed;
				EditNewPartner.Displayed += HandlePartnerCreatedAndDisplayed;
				ChooseOperation.Exported += HandleOperationExported;
			}

			if (GdprSettings.LogPartnerInformationExported)
			{
				WbpReportResult.ReportResultExported += HandleReportResultExported;
				FormHelper.DataExported += HandleDataExportedToFile;
			}
		}

		// Done
		return true;
	}

	/// <summary>
	/// Base state is reset before unhooking, and the same seven handlers as in LoadGdprSettings are
	/// removed.
	/// </summary>
	public override void ResetGdprState()
	{
		base.ResetGdprState();
		ChooseEditPartner.DeletingInUse -= HandleEditPartnerDeletingInUse;
		ChooseEditUser.DeletingInUse -= HandleBeforeUserDelete;
		WbpReportResult.ReportResultDisplayed -= HandleReportResultDisplayed;
		WbpReportResult.ReportResultExported -= HandleReportResultExported;
		FormHelper.DataExported -= HandleDataExportedToFile;
		EditNewPartner.Displayed -= HandlePartnerCreatedAndDisplayed;
		ChooseOperation.Exported -= HandleOperationExported;
	}

	/// <summary>
	/// Responsible to show a message when the database is upgrading.
	/// </summary>
	/// <param name="noDialog">The param needed by the action function to decide which behavior should follow.</param>
	public override void SetBusy(bool noDialog)
	{
		// The lambda captures noDialog, so the display call receives the value given here.
		ComponentHelper.Invoke(() => PresentationDomain.DisplayUpgradingDatabaseProgress(noDialog));
	}
	#endregion

	#region Events

	/// <summary>
	/// Acts only on partners already flagged Deleted. A partner whose seven contact and identity
	/// fields are all blank is left for normal deletion. Otherwise, after a yes answer, an owner
	/// check and a fresh authorisation login, it is replaced rather than removed.
	/// </summary>
	private static void HandleEditPartnerDeletingInUse(object sender, EntityActionEventArgs<Partner> e)
	{
		// Get a reference to the partner, which is going to be deleted
		Partner entity = e.Entity;
		if (!entity.Deleted)
		{
			return;
		}

		// Check if the partner is almost empty
		if (string.IsNullOrWhiteSpace(entity.LiablePerson) &&
			string.IsNullOrWhiteSpace(entity.Bulstat) &&
			string.IsNullOrWhiteSpace(entity.TaxNumber) &&
			string.IsNullOrWhiteSpace(entity.Address) &&
			string.IsNullOrWhiteSpace(entity.City) &&
			string.IsNullOrWhiteSpace(entity.Email) &&
			string.IsNullOrWhiteSpace(entity.Telephone))
		{
			return;
		}

		// Check if the user wants to delete the entity
		var response = Message.ShowDialog(
			Translator.GetString("You are about to delete this business partner:"),
			"warehouse-data-save",
			string.Format(Translator.GetString("Partner: {0}"), entity.Name),
			"warehouse-verify",
			MessageButtons.YesNo);
		if ((ResponseType)response != ResponseType.Yes)
		{
			return;
		}

		// Check if the logged in user is an owner
		if (!BusinessDomain.LoggedInUser.UserLevel.IsOwner)
		{
			MessageError.ShowDialog(Translator.GetString("Only an owner user level can delete a business partner!"), ErrorSeverity.Error);
			return;
		}

		// Ask for user login
		using (var userLoginDialog = UserLoginBase.Create(UserLoginBase.LoginAction.Authorize))
		{
			if ((ResponseType)userLoginDialog.Run() != ResponseType.Ok)
			{
				return;
			}
		}

		// Mutate entity
		entity = new Partner
		{
			Id = entity.Id,
			Name = Translator.GetString("Removed User") + "-" + entity.Id.ToString(System.Globalization.CultureInfo.InvariantCulture),
			Deleted = true
		};
		// The stripped record is saved before the event is marked handled, and the caller receives
		// the new entity through e.Entity.
		entity.CommitChanges();

		e.Entity = entity;
		e.Handled = true;
	}

	/// <summary>
	/// Follows the same steps as the partner handler but has no blank-field shortcut, so every user
	/// flagged Deleted goes through confirmation, the owner check and re-login.
	/// </summary>
	private static void HandleBeforeUserDelete(object sender, EntityActionEventArgs<User> e)
	{
		// Get a reference to the user, which is going to be deleted
		User entity = e.Entity;
		if (!entity.Deleted)
		{
			return;
		}

		// Ask for confirmation
		var response = Message.ShowDialog(
			Translator.GetString("You are about to delete this user:"),
			StringResources.GetString(-1678068852),
			string.Format(Translator.GetString("User: {0}"), entity.Name),
			"warehouse-verify",
			MessageButtons.YesNo);
		if ((ResponseType)response != ResponseType.Yes)
		{
			return;
		}

		// Check if the logged in user is an owner
		if (!BusinessDomain.LoggedInUser.UserLevel.IsOwner)
		{
			MessageError.ShowDialog(Translator.GetString("Only an owner user level can delete a user!"), ErrorSeverity.Error);
			return;
		}

		// Ask for user login
		using (var userLoginDialog = UserLoginBase.Create(UserLoginBase.LoginAction.Authorize))
		{
			if ((ResponseType)userLoginDialog.Run() != ResponseType.Ok)
			{
				return;
			}
		}

		// Mutate entity
		entity = new User
		{
			Id = entity.Id,
			Name = Translator.GetString("Removed User") + "-" + entity.Id.ToString(System.Globalization.CultureInfo.InvariantCulture),
			Deleted = true
		};
		entity.CommitChanges();

		e.Entity = entity;
		e.Handled = true;
	}

	/// <summary>
	/// Only visible columns count. If the visible columns are A and B and only B's field is in the
	/// sensitive set, the log entry names only B; with no visible sensitive column nothing is
	/// logged.
	/// </summary>
	private static void HandleReportResultDisplayed(object sender, EntityActionEventArgs<DataQueryResult> e)
	{
		DataQueryResult result = e.Entity;
		var sensitiveInformationColumns = ClientEncryptionProvider.AllSensitiveInformationColumns;
		if (result.Columns
			.Where(column => !column.IsHidden)
			.All(column => !sensitiveInformationColumns.Contains(column.Field.StrongField)))
		{
			return;
		}

		var sensitiveColumns = result.Columns
			.Where(column => !column.IsHidden && sensitiveInformationColumns.Contains(column.Field.StrongField))
			.ToList();

		ApplicationLogEntry.AddNew(
			string.Format(Translator.GetString("A grid with partner sensitive information is now on your screen showing the following fields - {0}. We strongly suggest to hide this sensitive data from the screen in order to comply with applicable privacy laws and regulations. In addition to this, accessing such information requires your Owner's authorization."),
				string.Join(", ", sensitiveColumns.Select(column => Translator.GetReportFieldColumnName(column.Field)))),
			userId: BusinessDomain.LoggedInUser.Id,
			logDateTime: DateTime.Now,
			sheetSectionName: DataHelper.ProductFullName + ":Privacy Assurance");
	}

	/// <summary>
	/// A null entity is skipped; otherwise one log entry naming the partner is written for the
	/// logged-in user.
	/// </summary>
	private static void HandlePartnerCreatedAndDisplayed(object sender, EntityActionEventArgs<Partner> e)
	{
		var entity = e.Entity;
		if (entity == null)
		{
			return;
		}

		ApplicationLogEntry.AddNew(
			string.Format(Translator.GetString("The information for partner {0} is now on your screen because this user has been created."), entity.Name),
			userId: BusinessDomain.LoggedInUser.Id,
			logDateTime: DateTime.Now,
			sheetSectionName: DataHelper.ProductFullName + ":Privacy Assurance");
	}

	/// <summary>
	/// This is an instance method rather than static, but unsubscribing in LoadGdprSettings and
	/// ResetGdprState still matches it, because both use the same handler instance.
	/// </summary>
	private void HandleOperationExported(object sender, EntityActionEventArgs<Partner> e)
	{
		var entity = e.Entity;
		if (entity == null)
		{
			return;
		}

		ApplicationLogEntry.AddNew(
			string.Format(Translator.GetString("The information for partner {0} will be sent to the Cloud in next synchronization operation. We strongly suggest to review which partner information is included and to delete any sensitive information from the export."), entity.Name),
			userId: BusinessDomain.LoggedInUser.Id,
			logDateTime: DateTime.Now,
			sheetSectionName: DataHelper.ProductFullName + ":Privacy Assurance");
	}

	/// <summary>
	/// Uses the same visible sensitive column test as HandleReportResultDisplayed, but writes the
	/// export warning instead.
	/// </summary>
	private static void HandleReportResultExported(object sender, EntityActionEventArgs<DataQueryResult> e)
	{
		DataQueryResult result = e.Entity;
		var sensitiveInformationColumns = ClientEncryptionProvider.AllSensitiveInformationColumns;
		if (result.Columns
			.Where(column => !column.IsHidden)
			.All(column => !sensitiveInformationColumns.Contains(column.Field.StrongField)))
		{
			return;
		}

		var sensitiveColumns = result.Columns
			.Where(column => !column.IsHidden && sensitiveInformationColumns.Contains(column.Field.StrongField))
			.ToList();

		ApplicationLogEntry.AddNew(
			string.Format(Translator.GetString("The information available in the following grid is going to be exported - the grid includes the following sensitive columns - {0}. We strongly suggest to review which partner information is included and to delete any sensitive information from the export."),
				string.Join(", ", sensitiveColumns.Select(column => Translator.GetReportFieldColumnName(column.Field)))),
			userId: BusinessDomain.LoggedInUser.Id,
			logDateTime: DateTime.Now,
			sheetSectionName: DataHelper.ProductFullName + ":Privacy Assurance");
	}

	/// <summary>
	/// Logs only when the exported type is exactly Partner; exports of other types pass through
	/// without an entry.
	/// </summary>
	private static void HandleDataExportedToFile(object sender, EntityActionEventArgs<Type> e)
	{
		if (e.Entity != typeof(Partner))
		{
			return;
		}

		ApplicationLogEntry.AddNew(
			Translator.GetString("The list of partners is going to be exported to file. We strongly suggest to review which partner information is included and to delete any sensitive information from the export."),
			userId: BusinessDomain.LoggedInUser.Id,
			logDateTime: DateTime.Now,
			sheetSectionName: DataHelper.ProductFullName + ":Privacy Assurance");
	}
	#endregion

	#endregion

}
