/*
 * Shows the sync connection state in the status bar as a text label plus a coloured spinner inside
 * a flat button. The widget is built lazily on first access. Building it registers a listener on
 * DatabaseSyncManager that calls Refresh, and Refresh hands RefreshUI to ComponentHelper.Invoke.
 * RefreshUI maps the current ConnectionMode to text, colour and spinner state. Clicking the button
 * prompts license activation.
 */
using System;
using Gtk;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Presentation.Widgets;
using Warehouse.Sync.Common;
using Warehouse.Sync.Common.MetroMars;

[Extension("/Warehouse/Presentation/StatusWidget")]
internal sealed class SyncStatusWidget : IStatusWidget
{
	private Widget _widget;

	private Button _button;
	private Label _label;
	private StatusIndicator _spinner;

	public int Order => 20;

	/// <summary>
	/// GetWidget runs only on first access, so the status listener is registered once.
	/// </summary>
	public Widget Widget => _widget ?? (_widget = GetWidget());

	private Widget GetWidget()
	{
		_label = new Label();

		_spinner = new StatusIndicator { WidthRequest = 16, HeightRequest = 16 };

		HBox hBox = new HBox { Spacing = 3 };
		hBox.PackStart(_label, expand: false, fill: false, padding: 0);
		hBox.PackStart(_spinner, expand: false, fill: false, padding: 0);
		hBox.ShowAll();

		_button = new Button { Relief = ReliefStyle.None };
		_button.Add(hBox);
		_button.Clicked += (_, __) => AppAccessManager.PromptLicenseActivation();

		DatabaseSyncManager.AddStatusListener((_, __) => Refresh(true));

		return _button;
	}

	/// <summary>
	/// Colour components are in the 0 to 1 range, with alpha 1.
	/// </summary>
	private static readonly ColorD _warningSpinnerColor = new ColorD(1, 0.6470588235294118, 0, 1);
	private static readonly ColorD _onlineSpinnerColor = new ColorD(0.4235294117647059, 0.8862745098039215, 0.4235294117647059, 1);

	public void Refresh(bool newData)
	{
		// newData is ignored; each refresh redraws from the state read at that moment.
		ComponentHelper.Invoke(RefreshUI, false, false);
	}

	private void RefreshUI()
	{
		if (!BusinessDomain.IsDatabaseConnected)
			return;

		try
		{
			string text = string.Empty;
			var color = Colors.Black;

			// Each refresh resets the spinner's hide delay and shows the button, and the
			// NotConfigured case hides it again.
			_spinner.SetHideDelay(5 * 1000);
			_button.Visible = true;

			switch (DatabaseSyncManager.GetState())
			{
				case ConnectionMode.NotConfigured:
					_button.Visible = false;
					break;
				case ConnectionMode.Checking:
					text = Translator.GetString("METROMARS_CHECKING");
					_spinner.Update(_warningSpinnerColor, 100, null);
					break;
				case ConnectionMode.Fetching:
					text = Translator.GetString("METROMARS_FETCHING");
					_spinner.Update(_warningSpinnerColor, 100, null);
					break;
				case ConnectionMode.Online:
					text = Translator.GetString("METROMARS_ONLINE");
					color = Colors.Green;
					_spinner.Update(_onlineSpinnerColor, 100, null);
					break;
				case ConnectionMode.Offline:
					text = Translator.GetString("METROMARS_OFFLINE");
					color = Colors.Red;
					_spinner.Update(Colors.Red, 100, null);
					break;
				case ConnectionMode.Error:
					text = Translator.GetString("METROMARS_ERROR");
					color = Colors.Red;
					_spinner.Update(Colors.Red, 100, null);
					break;
				default:
					break;
			}

			// The label is only updated when text was set, so NotConfigured and unknown states
			// keep the previous label.
			if (!string.IsNullOrWhiteSpace(text))
				_label.SetMarkup(new PangoStyle { Text = text, Color = color });
		}
		catch (Exception)
		{
		}
	}
}
