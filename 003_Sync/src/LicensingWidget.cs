/*
 * Shows one group's licensing state as a GTK widget built from a Glade layout, and lets the user
 * act on it: transfer ownership, start a trial, enter a license code, or register a server-side
 * license on this workstation. The constructor loads the layout, wires the buttons and calls
 * RenderStatus, which fills the owner row, the plan section and a rebuilt list of per-license rows
 * from the LicensingStatus it was given. Each action that succeeds ends in CallCustomEvent, which
 * raises the licenses-changed handlers added through AddLicensesChanged. Nothing here re-renders
 * the current instance after an action. Two static fields carry a pending follow-up prompt from
 * StartSeldaNexTrial to the next widget built for a new group.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Glade;
using Gtk;
using Newtonsoft.Json;
using Warehouse.Business;
using Warehouse.Business.Licensing;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Sync.Common;

internal sealed class LicensingWidget : Alignment
{
	/// <summary>
	/// Supplies the group Id for the ownership-transfer request and the group Name shown in its
	/// prompts.
	/// </summary>
	private readonly GroupDescription m_GroupDescription;

	/// <summary>
	/// True when the group has a non-empty Id. An existing group shows "Owner:", offers transfer to
	/// its owner, hides the MineLor trial button and the warehouse section, and skips the deferred
	/// popup.
	/// </summary>
	private readonly bool m_Existing;

	/// <summary>
	/// Taken once in the constructor and never reloaded here, so every render reflects that
	/// snapshot. RenderWarehouseSection may replace a null WarehouseLicenses array on it with an
	/// empty one.
	/// </summary>
	private readonly LicensingStatus m_LicensingStatus;

	/// <summary>
	/// Makes "#,0" output independent of the current culture: "." between groups of three and no
	/// decimals, so 12345 renders as "12.345".
	/// </summary>
	private readonly NumberFormatInfo m_Nfi = new NumberFormatInfo
	{
		NumberGroupSeparator = ".",
		NumberGroupSizes = new[] { 3 },
		NumberDecimalDigits = 0
	};

	/// <summary>
	/// Set by StartSeldaNexTrial after a MineLor trial starts. It is cleared only when a later
	/// new-group widget finds a license whose Type contains the searched text, so it can survive
	/// several widgets.
	/// </summary>
	private static bool m_ShowWemaLicenseWarningPopup;

	/// <summary>
	/// Holds the code last passed to StartSeldaNexTrial. Trials pass an empty string, which the
	/// whitespace check later treats as nothing pending.
	/// </summary>
	private static string m_LastEnteredLicenceCode;

	/// <summary>
	/// Delegate list behind AddLicensesChanged/RemoveLicensesChanged, updated only through
	/// compare-and-swap loops.
	/// </summary>
	private EventHandler m_CustomEvent;

	/// <summary>
	/// [Widget] fields are bound by field name from the layout the constructor loads, so each name
	/// must match a widget id in GroupRow.glade and all stay null until that load.
	/// </summary>
	[Widget]
	private VBox vbxRoot;

	[Widget]
	private Label lblOwner;

	[Widget]
	private Label lblOwnerValue;

	[Widget]
	private Button btnOwnerValue;

	[Widget]
	private Button btnAddLicense;

	[Widget]
	private Label lblSeldaNexLicensing;

	[Widget]
	private Button btnStartSeldaNexTrial;

	[Widget]
	private Label lblValidUntil;

	[Widget]
	private ProgressBar prgValidUntil;

	[Widget]
	private Label lblDatabases;

	[Widget]
	private ProgressBar prgDatabases;

	[Widget]
	private Label lblRemoteWipe;

	[Widget]
	private Label lblRemoteWipeValue;

	/// <summary>
	/// Hidden by RenderWarehouseSection when there is neither a license to list nor a trial to
	/// offer.
	/// </summary>
	[Widget]
	private Alignment algWarehouseLicensing;

	[Widget]
	private Label lblWarehouseLicensing;

	[Widget]
	private Button btnStartMineLorTrial;

	/// <summary>
	/// Emptied and refilled on every RenderWarehouseSection call; holds only the dynamically built
	/// per-license rows.
	/// </summary>
	[Widget]
	private VBox vboWarehouseLicensing;

	/// <summary>
	/// The 0,0,1,1 alignment lets the loaded root box fill whatever space the parent allocates.
	/// </summary>
	public LicensingWidget(GroupDescription groupDescription) : base(0f, 0f, 1f, 1f)
	{
		// Must run before Add(vbxRoot) and every widget access below, since it is what fills the
		// [Widget] fields.
		ComponentHelper.LoadLocalGlade(this, "App_UserControls", "GroupRow.glade");
		Add(vbxRoot);
		m_GroupDescription = groupDescription;
		// An empty Guid marks a group that does not exist on the server yet.
		m_Existing = groupDescription.Id != Guid.Empty;
		m_LicensingStatus = groupDescription.LicensingStatus;
		lblOwner.SetText(m_Existing
			? Translator.GetString("Owner:")
			: Translator.GetString("Registered user:"));

		btnStartSeldaNexTrial.SetChildLabelText(Translator.GetString("Start trial"));

		lblValidUntil.SetText(Translator.GetString("Valid until", ":"));
		lblRemoteWipe.SetText(Translator.GetString("Remote wipe:"));
		btnAddLicense.SetChildLabelText(Translator.GetString("I have a license"));

		btnOwnerValue.Clicked += OnBtnOwnerValueClicked;
		// Date and code are read before the dialog is disposed. Both trial flags are false, so the
		// request is sent with StartTrialKind "False" and the code is remembered for the follow-up
		// prompt.
		btnAddLicense.Clicked += (_, __) =>
		{
			DateTime validFrom;
			string licenceCode;
			using (AddLicenseDialog dialog = new AddLicenseDialog())
			{
				if (dialog.Run() != ResponseType.Ok)
				{
					return;
				}
				validFrom = dialog.GetValidFrom();
				licenceCode = dialog.GetCode();
			}
			StartSeldaNexTrial(validFrom, licenceCode, false, false);
		};
		btnStartSeldaNexTrial.Clicked += OnBtnStartSeldaNexTrialClicked;

		btnStartMineLorTrial.SetChildLabelText(Translator.GetString("I already have a license"));
		// After a Yes, starts the MineLor trial from today with no code; the true last argument
		// makes StartSeldaNexTrial set the Revive warning flag.
		btnStartMineLorTrial.Clicked += (_, __) =>
		{
			using (Message dialog = new Message(
				Translator.GetString("POS part of Warehouse trial"),
				null,
				Translator.GetString("Active Incoherence Cloud licensing (if any) will be temporarily disabled until this trial license expires, but you can still renew Incoherence Cloud anytime in the future."),
				"users.png"))
			{
				dialog.DialogControl.Icon = FormHelper.LoadLocalImage("users.png").Pixbuf;
				dialog.Buttons = MessageButtons.YesNo;
				if (dialog.Run() != ResponseType.Yes)
				{
					return;
				}
			}
			StartSeldaNexTrial(DateTime.Today, string.Empty, false, true);
		};
		
		// Runs before the early return so existing groups are rendered too; only the deferred
		// prompt is limited to new groups.
		RenderStatus();

		if (m_Existing)
		{
			return;
		}

		// The callback runs on the main loop after the constructor returns, and every path returns
		// false, so it fires once per widget. When no matching license is found the pending flag
		// or code is left set for the next widget.
		GLib.Timeout.Add(1, () =>
		{
			// These static flags outlive the widget: StartSeldaNexTrial sets them and then raises
			// the licenses-changed event, and the check runs in whichever LicensingWidget is built
			// next, once the refreshed status is shown.
			if (m_ShowWemaLicenseWarningPopup)
			{
				// Substring, case-sensitive match on Type; the first matching license wins.
				WarehouseLicenseInfo requiredLicense = m_LicensingStatus.WarehouseLicenses.FirstOrDefault(
					item => item.Type.Contains("Warehouse Revive"));
				if (requiredLicense == null)
				{
					return false;
				}
				// Cleared before the dialog so that declining the prompt does not bring it back in
				// the next widget.
				m_ShowWemaLicenseWarningPopup = false;

				if (Message.ShowDialog(
						Translator.GetString("Warehouse Revive"),
						null,
						Translator.GetString("Starting in version 26.0.0, you will need to have a Warehouse Revive license for every database that replicates incoming WEMA bon columns."),
						"users.png", MessageButtons.YesNo) == ResponseType.Yes)
				{
					RegisterWarehouseLicense(requiredLicense);
				}
			}
			else if (!string.IsNullOrWhiteSpace(m_LastEnteredLicenceCode))
			{
				// Substring match, so the stored code selects the first server license whose Code
				// contains it.
				WarehouseLicenseInfo selectedLicense = m_LicensingStatus.WarehouseLicenses.FirstOrDefault(item => item.Code.Contains(m_LastEnteredLicenceCode));
				if (selectedLicense == null)
				{
					return false;
				}
				// Cleared before asking, so the prompt appears once whether or not the user
				// accepts.
				m_LastEnteredLicenceCode = null;

				if (Message.ShowDialog(
						Translator.GetString("License registered"),
						null,
						Translator.GetString("Active Incoherence Cloud licensing (if any) will be temporarily disabled until this trial license expires, but you can still renew Incoherence Cloud anytime in the future."),
						"users.png", MessageButtons.YesNo) == ResponseType.Yes)
				{
					RegisterWarehouseLicense(selectedLicense);
				}
			}
			return false;
		});
	}

	/// <summary>
	/// Lock-free add: reads the current list, combines in the new handler and swaps it in only if
	/// the field still holds what was read, retrying otherwise. Delegate.Combine with a null list
	/// returns the handler itself, so the first subscription needs no special case.
	/// </summary>
	public void AddLicensesChanged(EventHandler customEvent)
	{
		EventHandler localCustomEvent = m_CustomEvent;
		EventHandler comparandCustomEvent;
		do
		{
			comparandCustomEvent = localCustomEvent;
			EventHandler newCustomEvent = (EventHandler)Delegate.Combine(comparandCustomEvent, customEvent);
			localCustomEvent = Interlocked.CompareExchange(ref m_CustomEvent, newCustomEvent, comparandCustomEvent);
		} while (localCustomEvent != comparandCustomEvent);
	}

	/// <summary>
	/// Same retry loop as AddLicensesChanged. Delegate.Remove drops the last occurrence of the
	/// handler, leaves the list unchanged if it is absent and yields null when the last handler
	/// goes.
	/// </summary>
	public void RemoveLicensesChanged(EventHandler customEvent)
	{
		EventHandler localCustomEvent = m_CustomEvent;
		EventHandler comparandCustomEvent;
		do
		{
			comparandCustomEvent = localCustomEvent;
			EventHandler newCustomEvent = (EventHandler)Delegate.Remove(comparandCustomEvent, customEvent);
			localCustomEvent = Interlocked.CompareExchange(ref m_CustomEvent, newCustomEvent, comparandCustomEvent);
		} while (localCustomEvent != comparandCustomEvent);
	}

	/// <summary>
	/// The owner appears as a clickable button, which opens the transfer dialog, only when the
	/// logged-in user owns an existing group; otherwise it is a plain label.
	/// </summary>
	private void RenderStatus()
	{
		LicensingStatus licensingStatus = m_LicensingStatus;
		if (ClientConfiguration.LoggedInUserEmail == licensingStatus.Owner
			&& m_Existing)
		{
			lblOwnerValue.Visible = false;
			btnOwnerValue.Visible = true;
			btnOwnerValue.SetChildLabelText(licensingStatus.Owner);
		}
		else
		{
			lblOwnerValue.Visible = true;
			btnOwnerValue.Visible = false;
			lblOwnerValue.SetText(licensingStatus.Owner);
		}

		RenderSeldaNexSection(licensingStatus);
		RenderWarehouseSection(licensingStatus);
	}

	private void RenderSeldaNexSection(LicensingStatus licensingStatus)
	{
		lblSeldaNexLicensing.SetText(string.Format("{0} {1}", Translator.GetString("Incoherence Cloud"), licensingStatus.Plan));
		// The cloud trial is offered only to the owner, and only while the trial has not been
		// used.
		btnStartSeldaNexTrial.Visible = !licensingStatus.TrialUsed
			&& ClientConfiguration.LoggedInUserEmail == licensingStatus.Owner;

		if (licensingStatus.ValidUntil.HasValue
			&& licensingStatus.ValidFrom.HasValue)
		{
			lblValidUntil.Visible = true;
			prgValidUntil.Visible = true;
			// Elapsed share of the validity period, clamped to 0..1. Example: a 30-day period is
			// 720 hours; 180 hours after ValidFrom the bar shows 0.25. A zero or negative period
			// gives 0. The bar uses DateTime.UtcNow, while the time-left text uses
			// SyncManager.GetServerTime.
			double validPeriodHours = (licensingStatus.ValidUntil.Value - licensingStatus.ValidFrom.Value).TotalHours;
			prgValidUntil.Fraction = validPeriodHours > 0 ? Math.Max(0, Math.Min(1, (DateTime.UtcNow - licensingStatus.ValidFrom.Value).TotalHours / validPeriodHours)) : 0;
			prgValidUntil.Text = string.Format("{0} ({1})",
				BusinessDomain.GetFormattedDate(licensingStatus.ValidUntil.Value),
				Translator.ToFriendlyTimeLeftString(licensingStatus.ValidUntil.Value, SyncManager.GetServerTime()));
		}
		else
		{
			lblValidUntil.Visible = false;
			prgValidUntil.Visible = false;
		}

		// The label turns red once used databases exceed the maximum. The bar is clamped, so 7
		// used of 5 shows full, and a maximum of 0 shows an empty bar. The text reads like "7 from
		// 5".
		int usedReplicas = licensingStatus.CurrentReplicas;
		lblDatabases.SetMarkup(new PangoStyle
		{
			Text = Translator.GetString("Databases used:"),
			Color = usedReplicas > licensingStatus.MaxReplicas
				? Colors.Red
				: Colors.Black
		});

		prgDatabases.Fraction = licensingStatus.MaxReplicas > 0
			? Math.Max(0, Math.Min(1, (double)usedReplicas / licensingStatus.MaxReplicas))
			: 0;
		prgDatabases.Text = string.Format(
			Translator.GetString("{0} from {1}"),
			usedReplicas.ToString("#,0", m_Nfi),
			licensingStatus.MaxReplicas.ToString("#,0", m_Nfi));

		// The remote-wipe row is shown only when wiping is not allowed, and then says "locked" in
		// bold red.
		if (licensingStatus.AllowRemoteWipe)
		{
			lblRemoteWipe.Visible = false;
			lblRemoteWipeValue.Visible = false;
		}
		else
		{
			lblRemoteWipe.Visible = true;
			lblRemoteWipeValue.Visible = true;
			lblRemoteWipeValue.SetMarkup(new PangoStyle
			{
				Bold = true,
				Color = Colors.Red,
				Text = Translator.GetString("locked")
			});
		}
	}

	private void RenderWarehouseSection(LicensingStatus licensingStatus)
	{
		// Removes and destroys the previous rows first so repeated renders do not stack. Reverse
		// buffers the children, so removing during the loop does not disturb the enumeration.
		foreach (Widget widget in vboWarehouseLicensing.Children.Reverse())
		{
			vboWarehouseLicensing.Remove(widget);
			widget.Destroy();
		}
		
		// The MineLor trial is offered only for new groups whose trial has not been used.
		btnStartMineLorTrial.Visible = !licensingStatus.MineLorProTrialUsed && !m_Existing;
		
		// Example: an existing group always hides the section, because its trial button is never
		// visible. A new group with no licenses still shows the section when the trial button is
		// visible.
		if ((licensingStatus.WarehouseLicenses == null
		    || licensingStatus.WarehouseLicenses.Length == 0
		    || m_Existing)
		    && !btnStartMineLorTrial.Visible)
		{
			algWarehouseLicensing.Visible = false;
			return;
		}

		// Normalized so the loops below can use Length and indexing without null checks.
		if (licensingStatus.WarehouseLicenses == null)
		{
			licensingStatus.WarehouseLicenses = new WarehouseLicenseInfo[0];
		}
		
		// Only licenses stored on this workstation that are valid (trial or not) are compared with
		// the server list.
		List<License> storedLicenses = new LicenseManager().GetLicenses().Where(item => LicenseExtensions.GetLicenseStatus(item) == LicenseStatus.Valid).ToList();
		List<License> existingLicenses = new List<License>();
		bool deletedFile = false;
		// Walks backwards so RemoveAt does not shift entries still to be visited. A stored license
		// unknown to the server stays in storedLicenses but never reaches existingLicenses. One
		// whose challenge code differs has its file deleted, with delete failures ignored, and is
		// dropped from both lists.
		for (int licenseIndex = storedLicenses.Count - 1; licenseIndex >= 0; licenseIndex--)
		{
			License license = storedLicenses[licenseIndex];
			WarehouseLicenseInfo validLicense = licensingStatus.WarehouseLicenses.FirstOrDefault(item => item.Code == license.Code);
			if (validLicense == null)
			{
				continue;
			}
			if (!(license.ChallengeCode == validLicense.ChallengeCode))
			{
				try
				{
					File.Delete(license.FileName);
					deletedFile = true;
				}
				catch (Exception)
				{
				}
				storedLicenses.RemoveAt(licenseIndex);
				continue;
			}
			
			existingLicenses.Add(license);
		}
		// Reinitializes the license consumers once, and only if at least one file was actually
		// deleted.
		if (deletedFile)
		{
			BusinessDomain.ReinitLicenseConsumers();
		}

		// The flags are gathered over all remaining stored licenses, including ones with no server
		// match. The header text checks them in order: trial, then unscheduled, then Revive
		// limits, else "Invalid subscription". An empty stored list also yields "Invalid
		// subscription".
		bool isTrial = false;
		bool isUnscheduled = false;
		bool requiresRevive = false;

		foreach (License license in storedLicenses)
		{
			if (license.ValidUntil == null)
			{
				isUnscheduled = true;
			}
			if (LicenseExtensions.IsWithinLimits(license))
			{
				requiresRevive = true;
			}
			if (license.ValidUntil != null)
			{
				isTrial = true;
			}
		}

		string licenseType;
		if (isTrial)
		{
			licenseType = "Trial license detected";
		}
		else if (isUnscheduled)
		{
			licenseType = "No license issues detected";
		}
		else if (requiresRevive)
		{
			licenseType = "WEMA bon columns require Warehouse Revive";
		}
		else
		{
			licenseType = "Invalid subscription";
		}

		lblWarehouseLicensing.SetText(string.Format("{0} {1}", string.Format(Translator.GetString("{0} licensing"), DataHelper.ProductName), licenseType));
		// One block per server license, with a separator before every block except the first.
		for (int index = 0; index < licensingStatus.WarehouseLicenses.Length; index++)
		{
			if (index > 0)
			{
				HSeparator hSeparator = new HSeparator();
				vboWarehouseLicensing.PackStart(hSeparator, false, true, 0);
			}
			
			WarehouseLicenseInfo currentLicense = licensingStatus.WarehouseLicenses[index];

			// The user name is escaped because the label parses Pango markup; only the translated
			// prefix is styled.
			if (!string.IsNullOrWhiteSpace(currentLicense.User)) {
				string userText = string.Format("{0} {1}",
				                                new PangoStyle
				                                {
					                                Text = Translator.GetString("Registered user:"),
					                                Color = Colors.DimGray
				                                },
				                                GLib.Markup.EscapeText(currentLicense.User));

				// Credits text: more than 1 shows green "{n} credits left", exactly 1 shows
				// orange, and 0 or below shows red "No credits left". A null count adds no credits
				// text at all.
				int? remainingActivations = currentLicense.ActivationsLeft;
				if (remainingActivations.HasValue)
				{
					userText += " ";
					remainingActivations = currentLicense.ActivationsLeft;
					if (remainingActivations > 1 && remainingActivations.HasValue)
					{
						userText += new PangoStyle
						            {
							            Text = string.Format(Translator.GetString("{0} credits left"), currentLicense.ActivationsLeft),
							            Bold = true,
							            Color = Colors.Green
						            };
					}
					else
					{
						remainingActivations = currentLicense.ActivationsLeft;
						if (remainingActivations == 1)
						{
							userText += new PangoStyle
							            {
								            Text = Translator.GetString("1 credit left"),
								            Bold = true,
								            Color = Colors.DarkOrange
							            };
						}
						else
						{
							userText += new PangoStyle
							            {
								            Text = Translator.GetString("No credits left"),
								            Bold = true,
								            Color = Colors.Red
							            };
						}
					}
				}

				Label lblUser = new Label
				                {
					                Markup = userText,
					                Xalign = 0
				                };
				vboWarehouseLicensing.PackStart(lblUser, false, true, 0);
			}

			// A server license counts as stored here when a matching local file passed the
			// challenge-code check above and is valid. Otherwise a "Use this
			// license..." button is offered instead.
			License existingLicense = existingLicenses.FirstOrDefault(item =>
				item.Code == currentLicense.Code
				&& LicenseExtensions.GetLicenseStatus(item) == LicenseStatus.Valid);

			// The license Type is escaped for markup, and a green "Stored" is appended when a
			// validated local file exists.
			string role = string.Format("{0} {1}",
			                            new PangoStyle
			                            {
				                            Text = Translator.GetString("Role:"),
				                            Color = Colors.DimGray
			                            },
			                            GLib.Markup.EscapeText(currentLicense.Type));
			if (existingLicense != null)
			{
				role += " ";
				role += new PangoStyle
				{
					Text = Translator.GetString("Stored"),
					Bold = true,
					Color = Colors.Green
				};
			}
			Label lblType = new Label
			                {
				                Markup = role,
				                Xalign = 0
			                };
			vboWarehouseLicensing.PackStart(lblType, false, true, 0);
			// The table grows as Attach uses larger indices. Row 0 holds the label, the progress
			// bar and, for unstored licenses, the use button. Row 1 holds a limit warning across
			// both columns for stored licenses.
			Table tblTable = new Table(1, 1, false) {ColumnSpacing = 10, RowSpacing = 4};

			// A license whose ValidFrom is later than server time is labeled "Starts", with an
			// empty bar and a countdown to its start date.
			bool isNotYetStarted = currentLicense.ValidFrom.HasValue && currentLicense.ValidFrom.Value > SyncManager.GetServerTime();

			Label lblValidUntil = new Label(isNotYetStarted
				? Translator.GetString("Starts", ":")
				: Translator.GetString("Valid until", ":"))
			                      {
				                      Xalign = 0
			                      };
			tblTable.Attach(lblValidUntil, 0, 1, 0, 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
			ProgressBar prgValidUntil = new ProgressBar();
			// A bar needs both dates; otherwise it shows only the "Unscheduled" text at its
			// default fraction.
			if (currentLicense.ValidFrom != null && currentLicense.ValidUntil != null)
			{
				if (isNotYetStarted)
				{
					prgValidUntil.Fraction = 0;
					prgValidUntil.Text = string.Format("{0} ({1})",
						BusinessDomain.GetFormattedDate(currentLicense.ValidFrom.Value),
						Translator.ToFriendlyTimeLeftString(currentLicense.ValidFrom.Value, SyncManager.GetServerTime()));
				}
				else
				{
					double validPeriodHours = (currentLicense.ValidUntil.Value - currentLicense.ValidFrom.Value).TotalHours;
					// Same clamped elapsed-share calculation as the plan bar in
					// RenderSeldaNexSection.
					prgValidUntil.Fraction = validPeriodHours > 0 ? Math.Max(0, Math.Min(1, (DateTime.UtcNow - currentLicense.ValidFrom.Value).TotalHours / validPeriodHours)) : 0;
					prgValidUntil.Text = string.Format("{0} ({1})",
					BusinessDomain.GetFormattedDate(currentLicense.ValidUntil.Value),
					Translator.ToFriendlyTimeLeftString(currentLicense.ValidUntil.Value, SyncManager.GetServerTime()));
				}
			}
			else
			{
				prgValidUntil.Text = Translator.GetString("Unscheduled");
			}

			if (existingLicense != null)
			{
				tblTable.Attach(prgValidUntil, 1, 2, 0, 1, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 0);
				string reviveRequiredText = LicenseExtensions.GetLimitWarning(existingLicense);
				if (!string.IsNullOrWhiteSpace(reviveRequiredText))
				{
					WrapLabel lblReviveRequired = new WrapLabel
					{
						Markup = new PangoStyle
						{
							Text = reviveRequiredText,
							Bold = true,
							Size = PangoStyle.TextSize.Large,
							Color = Colors.Red
						},
						HorizontalAlignment = Warehouse.Component.Documenting.HorizontalAlignment.Left
					};
					lblReviveRequired.Show();
					tblTable.Attach(lblReviveRequired, 0, 2, 1, 2, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 0);
				}
			}
			else
			{
				tblTable.Attach(prgValidUntil, 1, 2, 0, 1, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 0);
				Button btnUseOnNode = new Button {Label = Translator.GetString("Use this license...")};
				// The license travels with the button so OnBtnUseOnNodeClicked knows which one to
				// register.
				btnUseOnNode.Data["item"] = currentLicense;
				btnUseOnNode.Clicked += OnBtnUseOnNodeClicked;
				tblTable.Attach(btnUseOnNode, 2, 3, 0, 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
			}

			vboWarehouseLicensing.PackStart(tblTable, false, true, 0);
		}
		// Rows created here start hidden; ShowAll makes the whole rebuilt list visible.
		vboWarehouseLicensing.ShowAll();
	}

	/// <summary>
	/// Asks for a device name when the license has no registered user, defaulting to the
	/// workstation name, and stops on a blank name. It then confirms replacement if the server
	/// already holds a challenge code, sends AddLicenseCode, saves the returned license file and
	/// raises the licenses-changed event.
	/// </summary>
	private void RegisterWarehouseLicense(WarehouseLicenseInfo item)
	{
		string deviceName = null;
		if (string.IsNullOrWhiteSpace(item.User))
		{
			using (MessageEntry dialog = new MessageEntry(
				Translator.GetString("Warehouse license code"),
				null,
				Translator.GetString("Warehouse name"),
				null))
			{
				dialog.DialogControl.Icon = FormHelper.LoadLocalImage("wh0.png").Pixbuf;
				dialog.Buttons = MessageButtons.OkCancel;
				dialog.Text = BusinessDomain.CurrentWorkstation.Name;
				if (dialog.Run() != ResponseType.Ok)
				{
					return;
				}
				deviceName = dialog.Text;
			}
			if (string.IsNullOrWhiteSpace(deviceName))
			{
				MessageError.ShowDialog(
					Translator.GetString("Device name cannot be empty"),
					ErrorSeverity.Warning,
					null,
					MessageButtons.Ok);
				return;
			}
		}

		if (!string.IsNullOrWhiteSpace(item.ChallengeCode))
		{
			if (Message.ShowDialog(
					Translator.GetString("Warehouse license already stored"),
					null,
					Translator.GetString("Do you want to replace the already stored license?"),
					"users.png", MessageButtons.YesNo) != ResponseType.Yes)
			{
				return;
			}
		}
		
		using (MessageProgress progressDialog = new MessageProgress(
			Translator.GetString("Registering license"),
			Translator.GetString("Please wait..."),
			"Warehouse.Sync",
			true))
		{
			progressDialog.Show();
			Exception exc = null;
			ServiceResponse webRequest = new ServiceResponse();
			string responseKey;
			try
			{
				webRequest.AddProgressHandler((s, args) => progressDialog.PulseCallback());
				// The numeric ChallengeCodeType is sent as its enum name, and the machine code is
				// formatted for that same type. DeviceName is added only when one was entered.
				Dictionary<string, string> parameters = new Dictionary<string, string>
				{
					{"LicenseCode", item.Code},
					{"ChallengeCodeType", ((ChallengeCodeType)item.ChallengeCodeType).ToString()},
					{"ChallengeCode", LicenseManager.FormatMachineCode(item.ChallengeCodeType)},
					{"DeviceId", "DEVICE_ID"}
				};
				if (!string.IsNullOrWhiteSpace(deviceName))
				{
					parameters["DeviceName"] = deviceName;
				}
				webRequest.Execute(webRequest.CreateClient().AddLicenseCode, parameters, true);
				// A non-null error key means the server reported a failure. The exception then
				// carries the raw response text for the error dialog.
				responseKey = webRequest.ExtractErrorMessage();
				if (responseKey != null)
				{
					exc = new Exception("WebServe Error: " + webRequest.GetText());
				}
			}
			catch (System.Management.ManagementException e)
			{
				exc = e;
				ErrorHandling.LogException(e, null, ErrorSeverity.Error);
				if (PlatformHelper.Platform == PlatformTypes.Windows)
				{
					progressDialog.Hide();
					using (MessageError errorDialog = new MessageError(
						Translator.GetString("Registration could not be completed")
						+ "\n"
						+ string.Format(Translator.GetString("Please install the latest system updates. You can use {0} to get them."), Translator.GetString("Download updates")),
						ErrorSeverity.Error,
						null))
					{
						errorDialog.Buttons = MessageButtons.OkCancel;
						errorDialog.SetButtonText(MessageButtons.Ok, Translator.GetString("Download updates"));
						errorDialog.SetButtonText(MessageButtons.Cancel, Translator.GetString("Close"));
						if (errorDialog.Run() == ResponseType.Ok)
						{
							ComponentHelper.OpenUrlInBrowser("https://updates.example/license-registration");
						}
					}
					return;
				}
				responseKey = "UnhandledException";
			}
			catch (Exception e)
			{
				exc = e;
				ErrorHandling.LogException(e, null, ErrorSeverity.Error);
				responseKey = "UnhandledException";
			}

			// An exception key shows the generic failure with the captured exception. When
			// IsUserRegistered accepts the key, it returns without a message. Otherwise keys
			// containing "Exception:" get the no-trial text, and everything else, including
			// HasFailed with no key, gets the try-later text.
			if (responseKey != null || webRequest.HasFailed())
			{
				progressDialog.Hide();
				if (responseKey == "UnhandledException")
				{
					MessageError.ShowDialog(Translator.GetString("Registration could not be completed"), ErrorSeverity.Error,
						exc ?? webRequest.GetLastError(), MessageButtons.Ok);
					return;
				}
				if (ClientSessionHelper.IsUserRegistered(responseKey))
				{
					return;
				}
				MessageError.ShowDialog(
					responseKey != null && responseKey.Contains("Exception:")
						? Translator.GetString("No trial is available for this user")
						: Translator.GetString("Something went wrong. Please try again later"),
					ErrorSeverity.Error, exc ?? webRequest.GetLastError(), MessageButtons.Ok);
				return;
			}
			progressDialog.Message = Translator.GetString("Registration successful. Receiving license data...");
			
			// Json.NET reads a byte array from a base64 JSON string; the license content comes
			// from the response header keyed ":".
			byte[] licenseXmlBytes = JsonConvert.DeserializeObject<byte[]>(webRequest.GetHeaders()[":"]);

			// If the write fails, the error is shown and consumers are not reinitialized, so no
			// half-registered state is announced.
			string fileName = LicenseManager.FindFreeLicensePath();
			try
			{
				File.WriteAllBytes(fileName, licenseXmlBytes);
			}
			catch (Exception e)
			{
				progressDialog.Hide();
				MessageError.ShowDialog(Translator.GetString("Could not save license file"), ErrorSeverity.Error,
					e, MessageButtons.Ok);
				return;
			}

			// Lets the license consumers load the newly written file.
			BusinessDomain.ReinitLicenseConsumers();
		}

		// Reached only on success, and only after the progress dialog has been disposed.
		CallCustomEvent();
	}

	/// <summary>
	/// Prefills the current owner, does nothing if the email is unchanged or the confirmation is
	/// declined, then sends EditGroupOwner with the group Id and new email. No progress dialog is
	/// shown during the request.
	/// </summary>
	private void OnBtnOwnerValueClicked(object sender, EventArgs e)
	{
		MessageEntry dialog = new MessageEntry(
			Translator.GetString("Transfer ownership"),
			null,
			string.Format(Translator.GetString("Please enter email address of the new owner of archive {0}"),
				m_GroupDescription.Name),
			"users.png");
		dialog.Buttons = MessageButtons.OkCancel;
		dialog.Text = m_LicensingStatus.Owner;
		string newOwnerEmail;
		using (dialog)
		{
			dialog.DialogControl.Icon = FormHelper.LoadLocalImage("users.png").Pixbuf;
			if (dialog.Run() != ResponseType.Ok)
			{
				return;
			}
			newOwnerEmail = dialog.Text;
		}
		if (m_LicensingStatus.Owner == newOwnerEmail)
		{
			return;
		}

		using (MessageYesNoRemember confirmDialog = new MessageYesNoRemember(
			Translator.GetString("Confirmation of change"),
			null,
			string.Format(Translator.GetString("Are you sure that you want to set {0} as the new owner of archive {1}?"),
				newOwnerEmail, m_GroupDescription.Name),
			"users.png"))
		{
			confirmDialog.DialogControl.Icon = FormHelper.LoadLocalImage("users.png").Pixbuf;
			confirmDialog.Buttons = MessageButtons.YesNo;
			if (confirmDialog.Run() != ResponseType.Yes)
			{
				return;
			}
		}

		ServiceResponse webRequest = new ServiceResponse();
		webRequest.Execute(webRequest.CreateClient().EditGroupOwner, new Dictionary<string, string>
		{
			{"GroupId", m_GroupDescription.Id.ToString()},
			{"NewOwner", newOwnerEmail}
		}, true);

		string error = webRequest.ExtractErrorMessage();
		// "UserNotFound" gets its own message; any other error key or transport error falls to the
		// generic one below.
		if (error == "UserNotFound")
		{
			MessageError.ShowDialog(Translator.GetString("No registered user with this email address was found"), ErrorSeverity.Error,
				null, MessageButtons.Ok);
			return;
		}

		if (webRequest.GetLastError() != null || !string.IsNullOrEmpty(error))
		{
			MessageError.ShowDialog(Translator.GetString("Error occurred while requesting change"), ErrorSeverity.Error,
				null, MessageButtons.Ok);
			return;
		}
		
		CallCustomEvent();
	}

	/// <summary>
	/// Asks for confirmation, then requests the cloud trial from today with no code.
	/// </summary>
	private void OnBtnStartSeldaNexTrialClicked(object sender, EventArgs e)
	{
		using (Message msg = new Message(
			Translator.GetString("Start Incoherence Cloud Trial"),
			null,
			Translator.GetString("If you proceed, you'll receive an email from Incoherence Cloud with a trial expiration date. After that date, Incoherence Cloud licensing will be locked on all users and workstations. To post new invoices, after the trial has expired, you will have to purchase a license. Are you sure you want to proceed?"),
			"users.png"))
		{
			msg.DialogControl.Icon = FormHelper.LoadLocalImage("question.png").Pixbuf;
			msg.Buttons = MessageButtons.YesNo;
			if (msg.Run() != ResponseType.Yes)
			{
				return;
			}
		}

		StartSeldaNexTrial(DateTime.Today, string.Empty, true, false);
	}

	/// <summary>
	/// Serves three paths: cloud trial (true, false), MineLor trial (false, true) and an entered
	/// code (false, false). StartTrialKind is "True" for either trial and "False" for an entered
	/// code. The start date is sent in invariant-culture form.
	/// </summary>
	private void StartSeldaNexTrial(DateTime validFrom, string licenceCode, bool startSeldaNexTrial, bool startMineLorTrial)
	{
		using (MessageProgress progressDialog = new MessageProgress(
			Translator.GetString("Securing license"),
			Translator.GetString("Please wait..."),
			"Warehouse.Sync",
			true))
		{
			progressDialog.Show();
			ServiceResponse webExecute = new ServiceResponse();
			webExecute.AddProgressHandler((s, args) => progressDialog.PulseCallback());
			webExecute.Execute(webExecute.CreateClient().StartTrial, new Dictionary<string, string>
			{
				{"ValidFromFilter", validFrom.ToString(CultureInfo.InvariantCulture)},
				{"LicenseCode", licenceCode},
				{"StartTrialKind", (startSeldaNexTrial | startMineLorTrial).ToString(CultureInfo.InvariantCulture)},
				{"StartTrialDescription", startMineLorTrial ? "POS part of Warehouse trial" : "Incoherence Cloud trial for Warehouse"},
				{"Owner", m_LicensingStatus.Owner}
			}, true);
			string error = webExecute.ExtractErrorMessage();
			// Any error returns before the static fields are set or the event is raised. The same
			// three-way message scheme as RegisterWarehouseLicense applies, but without exception
			// details.
			if (error != null)
			{
				progressDialog.Hide();
				if (error == "UnhandledException")
				{
					MessageError.ShowDialog(
						startSeldaNexTrial || startMineLorTrial ? Translator.GetString("Starting failed") : Translator.GetString("Registration incomplete"),
						ErrorSeverity.Error, null, MessageButtons.Ok);
					return;
				}
				if (ClientSessionHelper.IsUserRegistered(error))
				{
					return;
				}
				MessageError.ShowDialog(
					error.Contains("Exception:")
						? Translator.GetString("No trial is available for this user")
						: Translator.GetString("Something went wrong. Please try again later"),
					ErrorSeverity.Error, null, MessageButtons.Ok);
				return;
			}
		}

		// Records the code for the next new-group widget's follow-up prompt; trials record an
		// empty string, which leaves no prompt pending.
		m_LastEnteredLicenceCode = licenceCode;
		if (startMineLorTrial)
		{
			m_ShowWemaLicenseWarningPopup = true;
		}
		// Raised last, so handlers that rebuild the widget already see the pending flags set.
		CallCustomEvent();
	}

	private void CallCustomEvent()
	{
		// The null-conditional reads the field once, so a concurrent removal cannot cause a null
		// invoke.
		m_CustomEvent?.Invoke(this, EventArgs.Empty);
	}

	private void OnBtnUseOnNodeClicked(object sender, EventArgs e)
	{
		Button s = (Button)sender;
		// Reads back the license that RenderWarehouseSection attached to this button.
		RegisterWarehouseLicense((WarehouseLicenseInfo)s.Data["item"]);
	}
}
