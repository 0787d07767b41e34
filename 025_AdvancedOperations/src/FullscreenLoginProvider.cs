/*
 * Plugs a customizable full-screen login screen into the login extension point. The host reads
 * Order, Type and the preview image to list it, calls SupportsLoginAction before CreateDialog, and
 * calls ShowCustomization to edit its look. That method reads the current values from a
 * FullscreenSettingsAddin, prefills a CustomizationDialog with them, and on Ok writes each edited
 * value back and saves it through the same ConfigurationHolder.
 */
using System;
using Gtk;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Presentation.Dialogs;
using Warehouse.Widgets;
using Warehouse.AdvancedOperations;

[Extension("/Warehouse/Presentation/Dialogs/UserLogin")]
sealed class FullscreenLoginProvider : IUserLogin
{
	public FullscreenLoginProvider ()
	{
	}

	#region Implementación de IUserLogin

	/// <summary>
	/// Ordering value the host uses when placing this provider among the other login providers.
	/// </summary>
	public int Order {
		get {
			return 3000;
		}
	}

	public string Type {
		get {
			return StringResolver.ResolveString (-1291022341);
		}
	}

	public string TypeFriendlyName {
		get {
			return Translator.GetString (StringResolver.ResolveString (-1291022536), StringResolver.ResolveString (-1291026080));
		}
	}

	public bool IsCustomizable {
		get {
			return true;
		}
	}

	/// <summary>
	/// Only the plain Login action is accepted, so the host should not ask this provider for a
	/// dialog for any other action.
	/// </summary>
	public bool SupportsLoginAction (UserLoginBase.LoginAction o)
	{
		return o == UserLoginBase.LoginAction.Login;
	}

	public UserLoginBase CreateDialog (UserLoginBase.LoginAction o)
	{
		// The dialog is built with false as its second argument and the requested action passed
		// through unchanged.
		return new UserLoginDialog (o, false);
	}

	public Image CreatePreview ()
	{
		// Loads the preview image as a resource from the assembly that holds UserLoginDialog, not
		// from this assembly.
		return ComponentHelper.LoadImage (typeof (UserLoginDialog).Assembly, StringResolver.ResolveString (-1291022585));
	}

	public void ShowCustomization (ConfigurationHolder settings, Workstation workstation)
	{
		// Every value shown and saved below lives on this settings object, which is tied to the
		// settings holder passed in.
		FullscreenSettingsAddin cli = FullscreenSettingsAddin.GetAddin (settings);
		CustomizationDialog style = new CustomizationDialog (StringResolver.ResolveString (-1291022585), StringResolver.ResolveString (-1291025865),
			                               cli.LightFullscreenUpperImage, cli.LightFullscreenCentralImage, cli.LightFullscreenLowerImage, cli.LightFullscreenBackgroundImage,
			                               cli.LightFullscreenBackgroundColor, cli.LightFullscreenShowVersion, workstation.Id);
		try {
			// Nothing is copied or saved unless the dialog returns Ok; Cancel or closing the
			// window leaves the stored settings as they were.
			if (style.Run () == ResponseType.Ok)
			{
				cli.LightFullscreenUpperImage = style.UpperImageState ();
				cli.LightFullscreenCentralImage = style.CentralImageState ();
				cli.LightFullscreenLowerImage = style.LowerImageState ();
				cli.LightFullscreenBackgroundImage = style.BackgroundImageState ();
				cli.LightFullscreenBackgroundColor = style.BackgroundColorState ();
				cli.LightFullscreenShowVersion = style.ShowVersion ();

				// Each of the six properties is saved with its own call, keyed by the property
				// expression, so a new customizable field needs both an assignment above and a
				// save here.
				settings.SaveSetting (() => cli.LightFullscreenUpperImage, cli);
				settings.SaveSetting (() => cli.LightFullscreenCentralImage, cli);
				settings.SaveSetting (() => cli.LightFullscreenLowerImage, cli);
				settings.SaveSetting (() => cli.LightFullscreenBackgroundImage, cli);
				settings.SaveSetting (() => cli.LightFullscreenBackgroundColor, cli);
				settings.SaveSetting (() => cli.LightFullscreenShowVersion, cli);
			}
		} finally
		{
			// Runs even if Run or one of the saves throws, so the dialog's native resources are
			// always released.
			style.Dispose ();
		}
	}

	#endregion
}
