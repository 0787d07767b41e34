using Gtk;
using Warehouse.Business;

/// <summary>
/// The Feedback program's window: shows the error log and sends it, with the user's name, e-mail
/// and message, to the feedback server.
/// </summary>
public sealed class ErrorReportDialog : FeedbackDialogBase
{
	private Dialog dlgErrorReport;
	private TextView txvErrorLog;
	private Label lblName;
	private Entry txtName;
	private Label lblEmail;
	private Entry txtEmail;
	private Label lblMessage;
	private TextView txvMessage;
	private Label lblStatus;
	private Button btnSend;
	private Button btnClose;

	public ErrorReportDialog()
	{
		Initialize();
	}

	public override Dialog DialogControl => dlgErrorReport;

	protected override bool SaveDialogSettings => false;

	protected override void InitializeForm()
	{
		dlgErrorReport = new Dialog { DefaultWidth = 640, DefaultHeight = 480 };
		txvErrorLog = new TextView { Editable = false };
		txvErrorLog.Buffer.Text = ReadErrorLog();
		var scrLog = new ScrolledWindow { txvErrorLog };
		lblName = new Label { Xalign = 0 };
		txtName = new Entry();
		lblEmail = new Label { Xalign = 0 };
		txtEmail = new Entry();
		lblMessage = new Label { Xalign = 0 };
		txvMessage = new TextView();
		lblStatus = new Label { Xalign = 0 };

		dlgErrorReport.VBox.PackStart(scrLog, true, true, 4);
		foreach (Widget widget in new Widget[] { lblName, txtName, lblEmail, txtEmail, lblMessage })
			dlgErrorReport.VBox.PackStart(widget, false, false, 2);
		dlgErrorReport.VBox.PackStart(new ScrolledWindow { txvMessage }, false, false, 2);
		dlgErrorReport.VBox.PackStart(lblStatus, false, false, 2);

		btnSend = (Button)dlgErrorReport.AddButton(string.Empty, ResponseType.None);
		btnClose = (Button)dlgErrorReport.AddButton(string.Empty, ResponseType.Close);
		btnSend.Clicked += btnSend_Clicked;
		dlgErrorReport.VBox.ShowAll();

		base.InitializeForm();
		InitializeFormStrings();
	}

	protected override void InitializeFormStrings()
	{
		base.InitializeFormStrings();

		dlgErrorReport.Title = Translator.GetString("Error report");
		lblName.Text = Translator.GetString("Your name:");
		lblEmail.Text = Translator.GetString("Your e-mail:");
		lblMessage.Text = Translator.GetString("What were you doing when the error occurred?");
		btnSend.Label = Translator.GetString("Send");
		btnClose.Label = Translator.GetString("Close");
	}

	/// <summary>
	/// Sends the shown log; the dialog closes when the report went out and says so when it did not.
	/// </summary>
	private void btnSend_Clicked(object sender, System.EventArgs e)
	{
		if (SendFeedbackReport(txtEmail.Text, txvMessage.Buffer.Text, txvErrorLog.Buffer.Text, txtName.Text))
			dlgErrorReport.Respond(ResponseType.Ok);
		else
			lblStatus.Text = Translator.GetString("The report could not be sent.");
	}
}
