/*
 * Adds a setup assistant step, found through the Mono.Addins extension path, whose body shows an
 * introduction text and a large button. Clicking the button first registers SyncSettingsHandler
 * and then calls ClientSessionHelper.TryManagerOperation with both flags true.
 */
using Gtk;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation.SetupAssistant;

[Extension ("/Warehouse/Presentation/SetupAssistant/Step")]
internal sealed class ProductIntroStep : StepBase
{
	public override string Title
	{
		get { return Translator.GetString (StringResources.GetString (-1678074577)); }
	}

	public override int Ordinal
	{
		// A constant reported to the assistant as this step's Ordinal.
		get { return 40; }
	}

	public override AssistType Group
	{
		// The zero value of AssistType.
		get { return default (AssistType); }
	}

	protected override void CreateBody ()
	{
		base.CreateBody (Translator.GetString (StringResources.GetString (-1678091426)));

		WrapLabel introLabel = new WrapLabel
		{
			Markup = new PangoStyle
			{
				Size = PangoStyle.TextSize.Large,
				Text = string.Format (Translator.GetString (StringResources.GetString (-1678091480)),
					DataHelper.ProductName,
					Translator.GetString ("Software"),
					"ITS",
					Translator.GetString (StringResources.GetString (-1678060362)))
			}
		};
		introLabel.Show ();
		vboBody.PackStart (introLabel, false, true, 10);

		Label buttonLabel = new Label
		{
			Markup = new PangoStyle
			{
				Size = PangoStyle.TextSize.Large,
				Text = Translator.GetString (StringResources.GetString (-1678091383))
			}
		};
		// A filling alignment with 20 pixels of side padding and 10 above and below makes the
		// button larger than its label.
		Alignment alignment = new Alignment (0.5f, 0.5f, 1f, 1f) { LeftPadding = 20, RightPadding = 20, TopPadding = 10, BottomPadding = 10 };
		alignment.Add (buttonLabel);

		Button button = new Button ();
		button.Add (alignment);
		button.ShowAll ();
		button.Clicked += (sender, e) =>
		{
			SyncSettingsHandler.Register ();
			ClientSessionHelper.TryManagerOperation (true, true);
		};
		vboBody.PackStart (button, false, true, 10);
	}
}
