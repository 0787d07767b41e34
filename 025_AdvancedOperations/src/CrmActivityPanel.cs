/*
 * Shows the CRM activities of one lot or one partner as a scrollable list of small panels under a
 * bold title. Each Show call first removes the previous content, then loads the activities and
 * builds one panel per activity: the date and type on one line, followed by up to three field
 * values. When loading throws, the exception message is shown in the list instead of the
 * activities.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Gtk;
using Warehouse.AdvancedOperations.Business.CRM;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;

sealed class CrmActivityPanel: VBox
{
	// Widgets ------------------------------------------------

	private Label titleLabel;

	/// <summary>
	/// Holds the per-activity panels, or a single message label. It is emptied at the start of
	/// every Show call.
	/// </summary>
	private VBox activitiesBox;

	private ScrolledWindow scrolledWindow;

	// Initialization -----------------------------------------

	public CrmActivityPanel()
	{
		Spacing = 4;

		// Title

		titleLabel = new Label();
		titleLabel.Markup = StringResolver.ResolveString(-1290997612) + GLib.Markup.EscapeText(Translator.GetString(StringResolver.ResolveString(-1291023122))) +
		             StringResolver.ResolveString(-1290997522);
		titleLabel.Xalign = 0.0f;

		PackStart(titleLabel, false, false, 0);
		titleLabel.Show();

		// Separator

		HSeparator sepSeparator = new HSeparator();

		PackStart(sepSeparator, false, false, 0);
		sepSeparator.Show();

		// Activities

		scrolledWindow = new ScrolledWindow();
		scrolledWindow.ShadowType = ShadowType.In;
		// Horizontal scrolling is turned off, so long field text relies on label wrapping rather
		// than widening the panel.
		scrolledWindow.SetPolicy(PolicyType.Never, PolicyType.Automatic);

		Viewport vpvViewport = new Viewport();
		vpvViewport.ShadowType = ShadowType.None;

		activitiesBox = new VBox(false, 2);
		vpvViewport.Add(activitiesBox);
		activitiesBox.Show();

		vpvViewport.Show();
		scrolledWindow.Add(vpvViewport);
		PackStart(scrolledWindow, true, true, 0);
		scrolledWindow.Show();
	}

	/// <summary>
	/// Any exception from the lookup or from building the panels is caught and shown as a label, so
	/// callers never see it.
	/// </summary>
	public void ShowActivitiesForLot(Int64 lotId)
	{
		ClearActivities();

		try
		{
			List<CrmActivity> activities = CrmActivity.GetByLot(lotId);

			ShowActivities(activities);
		}
		catch (Exception e)
		{
			ShowMessage(e.Message);
		}
	}

	public void ShowActivitiesForPartner(Int64 partnerId)
	{
		ClearActivities();

		try
		{
			List<CrmActivity> activities = CrmActivity.GetByPartner(partnerId);

			ShowActivities(activities);
		}
		catch (Exception e)
		{
			ShowMessage(e.Message);
		}
	}

	private void ClearActivities()
	{
		foreach (Widget child in activitiesBox.Children)
		{
			activitiesBox.Remove(child);
		}
	}

	private void ShowActivities(List<CrmActivity> activities)
	{
		VBox vbxActivityPanel;
		Label lblActivityDate;
		String fieldValue;
		Label lblFields;

		// A null or empty list produces a single "no activities" label instead of panels.
		if (activities == null || activities.Count == 0)
		{
			Label lblNoActivities = new Label(Translator.GetString(StringResolver.ResolveString(-1291023115)));
			lblNoActivities.Xalign = 0.0f;
			activitiesBox.PackStart(lblNoActivities, false, false, 4);
			lblNoActivities.Show();
			return;
		}

		foreach (CrmActivity activity in activities)
		{
			// Activity panel
			vbxActivityPanel = new VBox(false, 1);
			vbxActivityPanel.BorderWidth = 4;

			// Falls back to a translated default name when the activity has no type definition or
			// the definition has no name.
			String activityTypeName = activity.ActivityTypeDefinition?.Name ?? Translator.GetString(StringResolver.ResolveString(-1290997382));
			String activityDateStr = BusinessDomain.GetFormattedDate(activity.Date);

			// Date and type
			lblActivityDate = new Label();
			// The type name is escaped with GLib.Markup.EscapeText, so characters such as < or &
			// in it do not break the Pango markup.
			lblActivityDate.Markup = StringResolver.ResolveString(-1290997612) + activityDateStr + StringResolver.ResolveString(-1291023144) +
			                         GLib.Markup.EscapeText(activityTypeName);
			lblActivityDate.Xalign = 0.0f;
			vbxActivityPanel.PackStart(lblActivityDate, false, false, 0);
			lblActivityDate.Show();

			// Activity fields
			if (activity.ActivityTypeDefinition?.Fields != null)
			{
				var fieldTexts = new List<String>();

				// Only the first three fields by SortOrder are considered, and those with empty
				// values are then skipped, so fewer than three may appear.
				foreach (var fd in activity.ActivityTypeDefinition.Fields.OrderBy(f => f.SortOrder).Take(3))
				{
					// Values are stored under the field id as a string.
					fieldValue = activity.GetFieldValue(fd.Id.ToString());

					if (!String.IsNullOrEmpty(fieldValue))
					{
						// Dropdowns store the option value; resolve it to the display text
						if (fd.FieldType == CrmFieldType.Dropdown)
						{
							fieldValue = fd.ResolveDropdownDisplayText(fieldValue);
						}

						fieldTexts.Add(fd.Label + StringResolver.ResolveString(-1290976466) + fieldValue);
					}
				}

				// A field label is added only when at least one of those fields has a value.
				if (fieldTexts.Count > 0)
				{
					lblFields = new Label(String.Join(StringResolver.ResolveString(-1291023315), fieldTexts));
					lblFields.Xalign = 0.0f;
					lblFields.Wrap = true;
					vbxActivityPanel.PackStart(lblFields, false, false, 0);
					lblFields.Show();
				}
			}

			// Separator
			HSeparator sepSep = new HSeparator();
			vbxActivityPanel.PackStart(sepSep, false, false, 0);
			sepSep.Show();

			activitiesBox.PackStart(vbxActivityPanel, false, false, 0);
			vbxActivityPanel.Show();
		}
	}

	private void ShowMessage(String message)
	{
		Label lblMessage = new Label(message);
		lblMessage.Xalign = 0.0f;
		activitiesBox.PackStart(lblMessage, false, false, 4);
		lblMessage.Show();
	}
}
