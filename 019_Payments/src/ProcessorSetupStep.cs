/*
 * A setup assistant step in the POS setup group that configures the external card payment
 * processor. CreateBody shows help text, an editing panel for the first stored processor (or a new
 * one), and a guide label with a documentation link. When the assistant completes the step,
 * Complete reads the edited processor back from the panel. It saves the processor only if it is
 * enabled and valid.
 */
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Presentation;
using Warehouse.Presentation.SetupAssistant;

sealed class ProcessorSetupStep : StepBase
{

	private PaymentProcessorPanel processorPanel;
	private WrapLabel guideLabel;
	public ProcessorSetupStep() : base()
	{
	}
	public override string Title
	{
		get
		{
			return Translator.GetString(TranslationContext.PaymentCardSecure);
		}
	}
	public override Gdk.Pixbuf Icon
	{
		get
		{
			return FormHelper.LoadLocalImage("card.png").Pixbuf;
		}
	}
	public override int Ordinal
	{
		get
		{
			return 0;
		}
	}
	public override AssistType Group
	{
		get
		{
			return AssistType.PosSetup;
		}
	}
	protected override void CreateBody()
	{
		base.CreateBody(Translator.GetString(TranslationContext.ExternalPaymentHelp));

		// The panel edits the first stored processor. When none is stored, it edits a fresh
		// unsaved instance.
		processorPanel = new PaymentProcessorPanel(PaymentProcessor.GetAll().FirstOrDefault() ?? new PaymentProcessor(), true);
		processorPanel.Show();
		vboBody.PackStart(processorPanel, false, true, 5);

		// The guide text gets a bold italic link, followed by a note that the component is
		// downloaded separately.
		guideLabel = new WrapLabel()
						{
							Markup = string.Format(Translator.GetString(TranslationContext.ExternalPaymentGuide),
																new PangoStyle()
																	{
																		Bold = true,
																		Italic = true,
																		Text = string.Format("<a href=\"{0}\">{1}</a> {2}", Translator.GetString("https://data.vendor.example/Docs/Warehouse/CardSecure/"), Translator.GetString(TranslationContext.PaymentCardSecure), Translator.GetString(TranslationContext.SeparateDownload))
																	})
						};

		guideLabel.Show();
		vboBody.PackStart(guideLabel, true, true, 5);
	}
	/// <summary>
	/// Returning false keeps the step open when an enabled processor fails validation. A disabled
	/// processor is not saved, but the step still finishes.
	/// </summary>
	public override bool Complete(Assistant assistant)
	{
		PaymentProcessor cf = processorPanel.ReadProcessor();
		
		if (cf.Enabled)
		{
			if (!processorPanel.IsValid())
			{
				return false;
			}

			cf.CommitChanges();
		}

		ChangeStatus(StepStatus.Finished);

		return true;
	}
}
