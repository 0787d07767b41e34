/*
 * Supplies the texts, image and dialogs used to offer installing the Vending Software, as a
 * MessagePresenterBase. Register installs an instance as OperationSuggestionProvider's icon
 * provider only when none is set, so repeated calls keep the first one. ShowNotice reuses
 * ConstructTemporaryMessage as the dialog markup and the same image resource as GetImage.
 * ShowOnMainThread hands its error dialog to ComponentHelper.Invoke.
 */
using Gtk;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using MessageButtons = Warehouse.Business.MessageButtons;

internal sealed class LimitationNoticePresenter : MessagePresenterBase
{
	public static void Register ()
	{
		if (OperationSuggestionProvider.GetIconProvider () == null)
			OperationSuggestionProvider.SetIconProvider (new LimitationNoticePresenter ());
	}

	/// <see cref="MessagePresenterBase.ConstructTemporaryMessage"/>
	public override string ConstructTemporaryMessage ()
	{
		// Three bold italic values are passed, but only {0} appears in the untranslated text, so
		// the other two are used only by translations that contain {1} or {2}.
		return string.Format (Translator.GetString ("Install {0}..."),
			new PangoStyle { Text = Translator.GetString ("Vending Software"), Bold = true, Italic = true },
			new PangoStyle { Text = Translator.GetString ("Software"), Bold = true, Italic = true },
			new PangoStyle { Text = "ITS", Bold = true, Italic = true });
	}

	/// <see cref="MessagePresenterBase.GetImage"/>
	public override object GetImage ()
	{
		return FormHelper.LoadLocalImage (StringResources.GetString (-1678076714));
	}

	/// <see cref="MessagePresenterBase.Confirm"/>
	public override bool Confirm (string productName)
	{
		// Returns true only when the Yes answer is chosen in the Yes/No dialog.
		return (int) Message.ShowDialog (Translator.GetString (StringResources.GetString (-1678098399)), string.Empty,
			string.Format (Translator.GetString ("Are you sure you want to install {0} from our server now? This process could take some time. Please, check your internet connection before this operation."), productName),
			StringResources.GetString (-1678077371),
			MessageButtons.YesNo, MessageButtons.Yes, 0, false) == (int) ResponseType.Yes;
	}

	/// <see cref="MessagePresenterBase.ShowNotice"/>
	public override void ShowNotice ()
	{
		Message infoDialog = new Message (Translator.GetString ("Vending Software"), null, string.Empty, null);
		// The dialog is disposed in finally, also when loading the image or setting the markup
		// throws.
		try
		{
			infoDialog.SetMessageImage (FormHelper.LoadLocalImage (StringResources.GetString (-1678076714)));
			infoDialog.SetMessageMarkup (ConstructTemporaryMessage ());
			infoDialog.Buttons = MessageButtons.Ok;
			infoDialog.Run ();
		}
		finally
		{
			infoDialog.Dispose ();
		}
	}

	/// <see cref="MessagePresenterBase.ShowOnMainThread"/>
	public override void ShowOnMainThread ()
	{
		ComponentHelper.Invoke (() => MessageError.ShowDialog (Translator.GetString ("Cant find installation."), ErrorSeverity.Normal), false, false);
	}
}
