/*
 * Shows a group's services as rows of a Gtk table, each with name, status, description and
 * optional licensing text. For groups with access at most Limited, each row is a button that opens
 * the management page, plus a toggle. The toggle asks for confirmation, sends the new state to the
 * server and rebuilds the rows.
 */
using System;
using System.Linq;
using Gtk;
using Warehouse.Data;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Sync.Common;
using System.Collections.Generic;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

sealed partial class ServiceGroupTable : Gtk.Table
{
	GroupDescription Group;
	readonly Dialog dialog;
	/// <summary>
	/// Working copy of the group's services that the rows are built from; it keeps its previous
	/// contents when the group has none.
	/// </summary>
	List<ServiceDescription> services = new List<ServiceDescription>();
	/// <summary>
	/// While set, UpdateWidget returns without rebuilding, so rows are not destroyed while a toggle
	/// handler is still running.
	/// </summary>
	bool suspendUpdate;

	#region Constructor

	public ServiceGroupTable(GroupDescription group, Dialog ownerDialog) : base(1, 3, false)
	{
		dialog = ownerDialog;
		SetGroup(group);
	}

	#endregion

	#region Public Properties

	public void SetGroup(GroupDescription group)
	{
		Group = group;
		if(Group.Services != null)
			services = Group.Services.ToList();
		UpdateWidget();
	}

	#endregion

	#region Private Methods

	void UpdateWidget()
	{
		if(suspendUpdate)
			return;

		for(var i = Children.Length - 1; i >= 0; i--)
		{
			var child = Children[i];
			if((child as Button) is Button button)
			{
				button.Clicked -= OpenWeb;
				button.Clicked -= ServiceEnableDisable;
			}
			Remove(child);
			child.Destroy();
		}

		// Resetting to one row means the first panel goes to row 1, and each attach beyond the
		// current row count grows the table; for example, the third service lands in row 3.
		NRows = 1;
		foreach(var service in services)
			AddServicePanel(service);
	}

	void AddServicePanel(ServiceDescription desc)
	{
		var icon = FormHelper.LoadLocalImage($"{imageExchangers}.28.service");
		var alignment = new Alignment(.5f, .5f, 1, 1){WidthRequest = 40, HeightRequest = 40};
		alignment.Add(icon);
		var head = new Table(2, 2, false){RowSpacing = 1, ColumnSpacing = 2};
		// The icon spans rows 0 to 3 of column 0; column 1 holds name and status, then
		// description, then licensing.
		head.Attach(alignment, 0, 1, 0, 3, AttachOptions.Fill, AttachOptions.Fill, 0, 0);

		var label = new Label {Markup = string.Format(formatBold, new PangoStyle {Text = desc.Name + (desc.IsBeta ? beta : string.Empty), Bold = true})};
		var status = new Label();
		status.SetMarkup(new PangoStyle {Text = desc.IsEnabled ? Translator.GetString("is enabled") : Translator.GetString("not enabled"), Color = desc.IsEnabled ? Colors.Green : Colors.Red});

		var box = new HBox();
		box.PackStart(label, false, true, 0);
		box.PackStart(status, false, true, 0);
		head.Attach(box, 1, 2, 0, 1, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 0);

		var description = new WrapLabel{Markup = new PangoStyle {Text = desc.Description, Italic = true}};
		head.Attach(description, 1, 2, 1, 2, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 0);

		if(desc.Licensing != null)
		{
			var licensing = new Label {Xalign = 0, Ellipsize = Pango.EllipsizeMode.End };
			licensing.SetMarkup(new PangoStyle {Text = desc.Licensing, Italic = true, Color = Colors.DarkBlue});
			label = licensing;
			head.Attach(label, 1, 2, 2, 3, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 0);
		}

		var row = NRows;
		// Groups above Limited access get a plain row. Other groups get a clickable row, enabled
		// only for enabled services, plus an enable or disable toggle in column 1.
		if(Group.Access > LicenseLevel.Limited)
		{
			head.TooltipText = desc.Description;
			head.ShowAll();
			Attach(head, 0, 1, row, row + 1, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 6);
		}
		else
		{
			var button = new Button(head){Relief = ReliefStyle.None};
			// The description is stored on the widget so the click handlers can find which service
			// was pressed.
			button.Data[dataName] = desc;
			button.Clicked += OpenWeb;
			button.TooltipText = desc.Description;
			button.Sensitive = desc.IsEnabled;
			button.ShowAll();
			Attach(button, 0, 1, row, row + 1, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 1);

			var toggle = new Button {Label = desc.IsEnabled ? Translator.GetString("Disabled") : Translator.GetString("Enabled")};
			toggle.Data[dataName] = desc;
			toggle.Clicked += ServiceEnableDisable;
			toggle.Show();
			Attach(toggle, 1, 2, row, row + 1, AttachOptions.Fill, AttachOptions.Fill, 0, 1);
		}
	}

	void ServiceEnableDisable(object sender, EventArgs e)
	{
		if(!(sender is Button button))
			return;

		try
		{
		// Declining either confirmation returns through finally, which resets the flag without
		// rebuilding the rows.
		suspendUpdate = true;
		var service = (ServiceDescription) button.Data[dataName];
		var name = service.Name;
		if(service.IsEnabled)
		{
			using(var message = new Message(Translator.GetString("Disable service"), null, string.Format(Translator.GetString("Do you really want to Disable the Service '{0}'"), name), resolveClass) {Buttons = MessageButtons.Cancel | MessageButtons.Yes})
			{
				message.DialogControl.Icon = FormHelper.LoadImage($"{imageMessage}.27.question").Pixbuf;
				if(message.Run() != ResponseType.Yes)
					return;
			}
			service.IsEnabled = false;
			BusinessDomain.FeedbackProvider.TrackEvent(Category, "Disability service", name);
		}
		else
		{
			using(var message = new Message(Translator.GetString("Enable service"), null, string.Format(Translator.GetString("Do you really want to Enable the Service '{0}'"), name), resolveClass) {Buttons = MessageButtons.Cancel | MessageButtons.Yes})
			{
				message.DialogControl.Icon = FormHelper.LoadLocalImage($"{imageExchangers}.48.service").Pixbuf;
				if(message.Run() != ResponseType.Yes)
					return;
			}
			service.IsEnabled = true;
			BusinessDomain.FeedbackProvider.TrackEvent(Category, "Enability service", name);
		}

		var response = new ServiceResponse();
		// The server receives the group id, the service type and the new enabled state, all as
		// strings.
		response.Execute(response.CreateClient().ChangeServiceState, new Dictionary<string, string> { {"groupid", Group.Id.ToString()},  { "type", service.Type.ToString() }, { "enable", service.IsEnabled.ToString() } }, true);
		var error = response.ExtractErrorMessage();
		// On failure an error dialog is shown, and the method returns without rebuilding the rows.
		if(response.HasFailed() || error != null)
		{
			MessageError.ShowDialog(Translator.GetString("Service active error!"), ErrorSeverity.Low, null, MessageButtons.OK);
			return;
		}

		// The group's own list is updated by service type, and the service is appended when the
		// group has no entry of that type.
		var rs = Group.Services.FirstOrDefault(x => x.Type == service.Type);
		if(rs == null)
			Group.Services = Group.Services.Union(new[] {service}).ToArray();
		else
			rs.IsEnabled = service.IsEnabled;
		}
		finally
		{
			suspendUpdate = false;
		}
		// Runs after finally has cleared suspendUpdate, so the rebuild is not skipped.
		UpdateWidget();
	}

	void OpenWeb(object sender, EventArgs e)
	{
		if(!(sender is Button button))
			return;

		// The management page opens only if the current computer's replica id belongs to the
		// group; a blank ManagementUrl does nothing.
		if(!Group.Replicas.Any(x=>x.Id == SyncManager.GetReplicaId2()))
		{
			MessageError.ShowDialog(Translator.GetString("You need to set up at least one store on the current computer to work with service!"), ErrorSeverity.Low, null, MessageButtons.OK);
			return;
		}
		var desc = (ServiceDescription) button.Data[dataName];
		if(!string.IsNullOrWhiteSpace(desc.ManagementUrl))
			ComponentHelper.OpenUrlInBrowser(desc.ManagementUrl);
	}

	#endregion
}
